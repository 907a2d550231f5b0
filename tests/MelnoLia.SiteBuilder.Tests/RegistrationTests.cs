/*
 * Checks that the services registered for the site builder resolve everything its components
 * inject, and that the canvas still renders when the two optional services are removed.
 */
using System.Reflection;
using MelnoLia.SiteBuilder.Pages;
using MelnoLia.SiteBuilder.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using SiteBuilder.Backend;

namespace MelnoLia.SiteBuilder.Tests;

public class RegistrationTests : BackendTestContext
{
    [Fact]
    public void Registered_services_give_every_component_what_it_injects()
    {
        // Reflects over every component type in the canvas assembly and collects the type of each
        // [Inject] property, non-public ones included, once per type.
        var injected = typeof(SiteBuilderCanvas).Assembly.GetTypes()
            .Where(t => typeof(ComponentBase).IsAssignableFrom(t))
            .SelectMany(t => t.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            .Where(p => p.IsDefined(typeof(InjectAttribute)))
            .Select(p => p.PropertyType).Distinct().ToList();

        Assert.Contains(typeof(ISiteBuilderApiClient), injected);
        // Each collected type must resolve from the container, or the component using it would
        // fail at render.
        Assert.All(injected, type => Assert.NotNull(Services.GetService(type)));
        // The preview and thumbnail-picker interfaces resolve to these concrete services.
        Assert.IsType<PreviewService>(Services.GetService<ISiteBuilderPreviewService>());
        Assert.IsType<ThumbnailPickerService>(Services.GetService<ISiteThumbnailPickerService>());
    }

    [Fact]
    public void Canvas_works_without_the_two_optional_services()
    {
        // The optional services are removed before the canvas is rendered, so it sees them as
        // absent from the start.
        Services.RemoveAll<ISiteBuilderPreviewService>();
        Services.RemoveAll<ISiteThumbnailPickerService>();
        var siteId = CreateSite();

        var cut = Render<SiteBuilderCanvas>(p => p.Add(c => c.SiteId, siteId));
        // With both gone, the page settings still render, but the thumbnail section, the preview
        // button and the site name in the toolbar are absent. The theme editor shows its variables
        // tab but no CSS tab.
        Assert.NotNull(cut.Find("[data-testid=sb-page-settings]"));
        Assert.Empty(cut.FindAll("[data-testid=ps-thumbnail-section]"));
        Assert.Empty(cut.FindAll("[data-testid=sb-preview]"));
        Assert.DoesNotContain("Acme", cut.Find("[data-testid=sb-toolbar]").TextContent);
        cut.Find("[data-testid=sb-site-props-toggle]").Click();
        Assert.NotNull(cut.Find("[data-testid=tab-variables]"));
        Assert.Empty(cut.FindAll("[data-testid=tab-css]"));
    }
}
