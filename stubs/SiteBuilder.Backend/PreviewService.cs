// Stand-in for the host's site-info service: site name from the store, the example host's preview
// endpoint, and the unpaid tenant tier.
using MelnoLia.SiteBuilder.Models;
using MelnoLia.SiteBuilder.Services;

namespace SiteBuilder.Backend;

public sealed class PreviewService(SiteBuilderStore store) : ISiteBuilderPreviewService
{
    /// <summary>Where the host serves a site's pages: <c>{PreviewPath}/{siteId}/{slug}</c>.</summary>
    public const string PreviewPath = "/preview";

    /// <summary>Always tier 1: the stand-in has no billing, so no tenant here has paid for more.</summary>
    public Task<SiteCanvasInfo> GetSiteCanvasInfoAsync(Guid siteId, CancellationToken ct = default)
    {
        lock (store.Sync)
        {
            var site = store.Sites.FirstOrDefault(s => s.Id == siteId) ?? throw new KeyNotFoundException($"Unknown site {siteId}.");
            return Task.FromResult(new SiteCanvasInfo(site.Name, $"{PreviewPath}/{siteId}", TenantTier: 1));
        }
    }
}
