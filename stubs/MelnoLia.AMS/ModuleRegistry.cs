// Stand-in for the host's module framework: the registry of the modules the host registered.
using MelnoLia.AMS.Interfaces;
using MelnoLia.AMS.Models;

namespace MelnoLia.AMS.Services;

/// <summary>Holds the registered modules and lists the widgets they offer.</summary>
public class ModuleRegistry(IEnumerable<IAppModule> modules)
{
    private readonly List<IAppModule> _modules = modules.ToList();

    /// <summary>The widgets of every enabled module, in registration order.</summary>
    public List<ModuleWidget> GetAllWidgets() =>
        _modules.Where(m => m.Enabled).SelectMany(m => m.Widgets).ToList();
}
