namespace MelnoLia.SiteBuilder.Models;

/// <summary>
/// Defines a site archetype with its default configuration.
/// Used by the SiteBuilder wizard to pre-configure a project.
/// </summary>
public sealed record SiteTypeDefinition(
    /// <summary>Unique identifier (e.g. "RESTAURANT", "SAAS").</summary>
    string Code,
    /// <summary>Human-readable display name.</summary>
    string Label,
    /// <summary>Material icon name (e.g. "storefront").</summary>
    string Icon,
    /// <summary>Short description shown in the wizard.</summary>
    string Description,
    /// <summary>Code of the theme to suggest (e.g. "med_pro").</summary>
    string SuggestedTheme,
    /// <summary>AMS module codes to suggest.</summary>
    List<string> SuggestedModules,
    /// <summary>Slugs of standard pages to generate.</summary>
    List<string> DefaultPages
);
