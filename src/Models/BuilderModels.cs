namespace MelnoLia.SiteBuilder.Models;

/// <summary>Layout region definition from SiteLayout JSON.</summary>
public sealed record LayoutRegionDef(string Name, string CssClass, int ColSpan);

/// <summary>Wizard site creation request.</summary>
public sealed record WizardCreateSiteRequest(
    string SiteName,
    string? Handle,
    string SiteTypeCode,
    string ThemeCode,
    string ThemeVariablesJson,
    string FirstPageTitle,
    string FirstPageSlug,
    string LayoutCode,
    string TemplateCode);

/// <summary>Result of CSS sanitization.</summary>
public sealed record CssSanitizeResult(
    bool Success,
    string SanitizedCss,
    List<string>? StrippedViolations);
