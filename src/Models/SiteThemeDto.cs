namespace MelnoLia.SiteBuilder.Models;

/// <summary>Per-site theme record: theme code, theme variables and custom CSS.</summary>
/// <param name="Id">Theme record identifier.</param>
/// <param name="SiteId">Site this theme belongs to.</param>
/// <param name="ThemeCode">Theme code from <see cref="Services.ISiteBuilderApiClient.GetBuiltinThemesAsync" />.</param>
/// <param name="ThemeVariablesJson">Optional JSON token overrides.</param>
/// <param name="CustomCssStoragePath">Storage path of the custom CSS.</param>
/// <param name="CustomCssHash">Content hash for integrity checks.</param>
/// <param name="CustomCssVerified">Whether the custom CSS has passed verification.</param>
public sealed record SiteThemeDto(
    Guid Id,
    Guid SiteId,
    string ThemeCode,
    string? ThemeVariablesJson,
    string? CustomCssStoragePath,
    string? CustomCssHash,
    bool CustomCssVerified);

/// <summary>
/// Requests carry only the theme code and variables, so the custom CSS path, hash and verification
/// state cannot be set through them.
/// </summary>
public sealed record CreateSiteThemeRequest(Guid SiteId, string ThemeCode, string? ThemeVariablesJson);
/// <summary>
/// Carries no SiteId, so the theme to update must be identified outside this record.
/// </summary>
public sealed record UpdateSiteThemeRequest(string ThemeCode, string? ThemeVariablesJson);
