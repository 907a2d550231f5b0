/*
 * Declares an empty public class whose protected Execute method does nothing.
 */
namespace MelnoLia.SiteBuilder
{
    public class _Imports
    {
        protected void Execute() {}
    }
}
