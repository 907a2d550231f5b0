// Stand-in for the host's module framework: the models a module hands to the registry.
namespace MelnoLia.AMS.Models;

/// <summary>A widget a module offers: its palette metadata, its component and its parameters with their defaults.</summary>
public class ModuleWidget
{
    public string Id { get; set; } = string.Empty;
    public string Title { get; set; } = string.Empty;
    public string? Description { get; set; }
    public string? Category { get; set; }
    public string? Icon { get; set; }
    public Type? ComponentType { get; set; }
    public Dictionary<string, object?> Parameters { get; set; } = new();
    public string? RequiredRoles { get; set; }
    public bool Enabled { get; set; } = true;
}

/// <summary>An HTTP end point a module exposes; the site builder's module has none.</summary>
public class ModuleEndPoint;

/// <summary>What the host hands a module when it starts.</summary>
public class ModuleContext;
