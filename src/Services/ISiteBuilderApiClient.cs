/*
 * Declares the asynchronous calls the site builder makes for catalogs, site themes, theme packs,
 * wizard site creation and the visual canvas's pages and widget instances. Every member accepts an
 * optional cancellation token. Canvas calls work by id: pages are listed per site, widget
 * instances are fetched and reordered per region, and rendered HTML is requested per page.
 */
using MelnoLia.SiteBuilder.Models;

namespace MelnoLia.SiteBuilder.Services;

public interface ISiteBuilderApiClient
{
    // catalog — site types & builtin themes
    Task<List<SiteTypeDefinition>> GetSiteTypesAsync(CancellationToken ct = default);

    Task<List<BuiltinThemeDefinition>> GetBuiltinThemesAsync(CancellationToken ct = default);

    // catalog — page templates (plantillas de página de la biblioteca)
    Task<List<PageTemplateDefinition>> GetPageTemplatesAsync(CancellationToken ct = default);

    // catalog — layouts (estructura física de página)
    Task<List<LayoutDefinition>> GetLayoutsAsync(CancellationToken ct = default);

    // themes
    Task<SiteThemeDto> GetSiteThemeAsync(Guid siteId, CancellationToken ct = default);

    /// <summary>
    /// Creation takes no theme id. Update and delete address an existing theme by its own id, while
    /// the get call above looks the theme up by site id.
    /// </summary>
    Task<SiteThemeDto> CreateSiteThemeAsync(CreateSiteThemeRequest req, CancellationToken ct = default);

    Task<SiteThemeDto> UpdateSiteThemeAsync(Guid themeId, UpdateSiteThemeRequest req, CancellationToken ct = default);

    Task DeleteSiteThemeAsync(Guid themeId, CancellationToken ct = default);

    /// <summary>
    /// Upload is keyed by theme id, unlike export and import, which take the site id. The CSS
    /// arrives as a stream and the reply reports sanitising, not the updated theme.
    /// </summary>
    Task<CssSanitizeResult> UploadCustomCssAsync(Guid themeId, Stream cssStream, CancellationToken ct = default);

    /// <summary>
    /// The whole pack comes back as one byte array, so it is held in memory at once.
    /// </summary>
    Task<byte[]> ExportThemePackAsync(Guid siteId, CancellationToken ct = default);

    /// <summary>
    /// Import reads the pack from a stream and reports its outcome as a ThemePackImportResult
    /// rather than returning the theme.
    /// </summary>
    Task<ThemePackImportResult> ImportThemePackAsync(Guid siteId, Stream packStream, CancellationToken ct = default);

    // sites helpers
    Task<Guid> CreateSiteFromWizardAsync(WizardCreateSiteRequest req, CancellationToken ct = default);

    Task MarkOnboardingDoneAsync(Guid siteId, CancellationToken ct = default);

    // canvas visual — page tree & regions
    Task<List<CanvasPageSummary>> GetPagesForCanvasAsync(Guid siteId, CancellationToken ct = default);

    Task<CanvasPageDetail> GetPageForCanvasAsync(Guid pageId, CancellationToken ct = default);

    // canvas visual — widget instances
    Task<List<CanvasWidgetInstance>> GetCanvasWidgetInstancesAsync(Guid regionId, CancellationToken ct = default);

    /// <summary>
    /// When the caller passes no breakpoint, it is "desktop". The HTML covers the whole page as one
    /// string.
    /// </summary>
    Task<string> GetCanvasRenderHtmlAsync(Guid pageId, string breakpoint = "desktop", CancellationToken ct = default);

    /// <summary>
    /// Add and update both return the resulting instance. Update and delete address it by its own
    /// id.
    /// </summary>
    Task<CanvasWidgetInstance> AddCanvasWidgetInstanceAsync(CreateCanvasWidgetInstanceRequest req, CancellationToken ct = default);

    Task<CanvasWidgetInstance> UpdateCanvasWidgetInstanceAsync(Guid id, UpdateCanvasWidgetInstanceRequest req, CancellationToken ct = default);

    Task DeleteCanvasWidgetInstanceAsync(Guid id, CancellationToken ct = default);

    /// <summary>
    /// Each id's position in orderedIds is its new order within the region.
    /// </summary>
    Task ReorderCanvasWidgetInstancesAsync(Guid regionId, List<Guid> orderedIds, CancellationToken ct = default);

    // canvas visual — page CRUD
    Task UpdateCanvasPageAsync(Guid pageId, UpdateCanvasPageRequest req, CancellationToken ct = default);

    /// <summary>
    /// Returns the same summary type that GetPagesForCanvasAsync lists.
    /// </summary>
    Task<CanvasPageSummary> CreateCanvasPageAsync(CreateCanvasPageRequest req, CancellationToken ct = default);

    Task DeleteCanvasPageAsync(Guid pageId, CancellationToken ct = default);

    // canvas visual — publish / unpublish
    Task PublishCanvasPageAsync(Guid pageId, CancellationToken ct = default);

    /// <summary>
    /// Publish and unpublish take only the page id and return no data.
    /// </summary>
    Task UnpublishCanvasPageAsync(Guid pageId, CancellationToken ct = default);
}
