namespace MelnoLia.SiteBuilder.Models;

/// <summary>
/// Defines a built-in theme with its default variable values.
/// </summary>
public sealed record BuiltinThemeDefinition(
    /// <summary>Unique code (e.g. "med_default").</summary>
    string Code,
    /// <summary>Human-readable display name.</summary>
    string Label,
    /// <summary>Short description.</summary>
    string Description,
    /// <summary>CSS background of the theme's swatch in the wizard.</summary>
    string Preview,
    /// <summary>CSS variable overrides for this theme.</summary>
    Dictionary<string, string> Variables
);
