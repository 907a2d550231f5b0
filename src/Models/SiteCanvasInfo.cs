namespace MelnoLia.SiteBuilder.Models;

/// <summary>
/// Bundles the site-level info that needs to flow through the AMS splash-info
/// pin panel into the WebUI Site Canvas. The AMS splashinfo blob stores this
/// as JSON; the WebUI Site Canvas component reads it via the tenant settings
/// resolver to build preview URLs and the preview-chrome banner.
///
/// Kept as its own type so future site-level metadata can be added without
/// changing every pin path that references it.
/// </summary>
/// <param name="SiteName">Site display name (Site.SiteName).</param>
/// <param name="PreviewBaseUrl">Resolved preview base URL for the parent tenant — empty if no preview URL is configured, in which case the WebUI falls back to inline srcdoc.</param>
/// <param name="TenantTier">Tenant tier 1..4 — drives which customize sections the WebUI will accept edits to.</param>
public sealed record SiteCanvasInfo(
    string SiteName,
    string PreviewBaseUrl,
    int TenantTier = 1);
