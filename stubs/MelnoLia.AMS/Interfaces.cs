// Stand-in for the host's module framework: the module contracts the site builder's module implements.
using MelnoLia.AMS.Models;

namespace MelnoLia.AMS.Interfaces;

/// <summary>A module as the registry reads it: whether it is on, and the widgets it offers.</summary>
public interface IAppModule
{
    string Name { get; }
    bool Enabled { get; }
    List<ModuleWidget> Widgets { get; }
}

/// <summary>A module's search hook; the site builder's module has none.</summary>
public interface IModuleSearchProvider;

/// <summary>A module's self-test hook; the site builder's module has none.</summary>
public interface IModuleTest;
