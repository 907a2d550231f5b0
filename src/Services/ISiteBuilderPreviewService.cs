/*
 * Declares a single call returning canvas information for one site.
 */
using MelnoLia.SiteBuilder.Models;

namespace MelnoLia.SiteBuilder.Services;

public interface ISiteBuilderPreviewService
{
    Task<SiteCanvasInfo> GetSiteCanvasInfoAsync(Guid siteId, CancellationToken ct = default);
}
