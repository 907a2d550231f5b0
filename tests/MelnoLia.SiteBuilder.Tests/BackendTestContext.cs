using MelnoLia.SiteBuilder.Models;
using MelnoLia.SiteBuilder.Services;
using Microsoft.Extensions.DependencyInjection;
using SiteBuilder.Backend;

namespace MelnoLia.SiteBuilder.Tests;

/// <summary>The test context with the in-memory backend and the host's stand-ins registered as the example host registers them.</summary>
public abstract class BackendTestContext : SiteBuilderTestContext
{
    protected BackendTestContext()
    {
        Services.AddSingleton<SiteBuilderStore>();
        Services.AddSiteBuilder<InMemorySiteBuilderApiClient>()
            .AddSiteBuilderPreviewService<PreviewService>()
            .AddSiteBuilderThumbnailPicker<ThumbnailPickerService>();
    }

    protected ISiteBuilderApiClient Api => Services.GetRequiredService<ISiteBuilderApiClient>();

    protected Guid CreateSite(string handle = "acme", string template = "landing", string layout = "hero-content") =>
        Api.CreateSiteFromWizardAsync(new WizardCreateSiteRequest("Acme", handle, "BUSINESS", "dark-professional", "{}",
            "Home", "home", layout, template)).Result;

    /// <summary>Retries an assertion on work the component finishes without rendering again (the debounced preview refresh).</summary>
    protected static void Eventually(Action assertion)
    {
        for (var deadline = DateTime.UtcNow.AddSeconds(5); ; Thread.Sleep(50))
        {
            try { assertion(); return; }
            catch (Exception) when (DateTime.UtcNow < deadline) { }
        }
    }
}
