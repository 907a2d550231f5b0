/*
 * Builds the example host for the site builder library. It registers Radzen and interactive server
 * components, one shared in-memory store behind the API client, the preview and thumbnail
 * services, and a sign-in scheme used for every request. After the middleware it maps a preview
 * endpoint that serves a page's rendered html by site and slug, then maps the app's components
 * together with those of the library's assembly.
 */
using MelnoLia.AMS.Interfaces;
using MelnoLia.AMS.Services;
using MelnoLia.SiteBuilder;
using MelnoLia.SiteBuilder.Modules;
using MelnoLia.SiteBuilder.Pages;
using MelnoLia.SiteBuilder.Services;
using Microsoft.AspNetCore.Authentication;
using Radzen;
using SiteBuilder.Backend;
using SiteBuilder.Example.Components;

var builder = WebApplication.CreateBuilder(args);
// Serves the library's and Radzen's wwwroot from their packages when run from source.
builder.WebHost.UseStaticWebAssets();

builder.Services.AddRazorComponents().AddInteractiveServerComponents();
builder.Services.AddRadzenComponents();
builder.Services.AddSingleton<IAppModule, BuiltinWidgetsModule>();
builder.Services.AddSingleton<ModuleRegistry>();
builder.Services.AddSingleton<SiteBuilderStore>();
builder.Services.AddSiteBuilder<InMemorySiteBuilderApiClient>()
    .AddSiteBuilderPreviewService<PreviewService>()
    .AddSiteBuilderThumbnailPicker<ThumbnailPickerService>();
// Because this scheme is also the default, UseAuthentication runs LocalSignInHandler on each
// request.
builder.Services.AddAuthentication(LocalSignInHandler.SchemeName)
    .AddScheme<AuthenticationSchemeOptions, LocalSignInHandler>(LocalSignInHandler.SchemeName, null);
builder.Services.AddAuthorization();
builder.Services.AddCascadingAuthenticationState();

var app = builder.Build();

app.UseAuthentication();
app.UseAuthorization();
app.UseAntiforgery();
app.MapStaticAssets();

// The preview endpoint that PreviewService.PreviewBaseUrl points at: a site's page html by slug.
app.MapGet(PreviewService.PreviewPath + "/{siteId:guid}/{slug?}", async (Guid siteId, string? slug, ISiteBuilderApiClient api) =>
{
    // With no slug the site's first page is served, and a given slug must match exactly; a site
    // with no matching page gives 404.
    var page = (await api.GetPagesForCanvasAsync(siteId)).FirstOrDefault(p => slug is null || p.Slug == slug);
    return page is null
        ? Results.NotFound()
        : Results.Content(await api.GetCanvasRenderHtmlAsync(page.Id), "text/html");
});

app.MapRazorComponents<App>()
    .AddInteractiveServerRenderMode()
    .AddAdditionalAssemblies(typeof(SiteBuilderCanvas).Assembly);

app.Run();
