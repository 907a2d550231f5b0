/*
 * Constants for theme pack files: schema number, file extension, and entry names for manifest, CSS
 * and assets.
 */
namespace MelnoLia.SiteBuilder.Models;

public static class ThemePack
{
    public const int CurrentSchema = 1;
    public const string FileExtension = ".silvertheme";
    public const string ManifestEntry = "theme.json";
    public const string CustomCssEntry = "custom.css";
    public const string AssetsPrefix = "assets/";
}
