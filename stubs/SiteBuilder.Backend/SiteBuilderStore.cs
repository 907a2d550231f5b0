// Stand-in for the site-builder backend's database: one in-memory store shared by every scope.
using System.Text.Json;
using MelnoLia.SiteBuilder.Models;

namespace SiteBuilder.Backend;

/// <summary>
/// Holds the catalog read from catalog.json and every site, theme, page and widget instance.
/// Register it as a singleton; callers take <see cref="Sync"/> around each read or write.
/// </summary>
public sealed class SiteBuilderStore
{
    public sealed record Site(Guid Id, string Name, string? Handle, string TypeCode, bool OnboardingDone = false);

    public sealed record Catalog(
        List<LayoutDefinition> Layouts,
        List<PageTemplateDefinition> Templates,
        List<BuiltinThemeDefinition> Themes,
        List<SiteTypeDefinition> SiteTypes);

    public SiteBuilderStore()
    {
        using var stream = typeof(SiteBuilderStore).Assembly.GetManifestResourceStream("catalog.json")!;
        Data = JsonSerializer.Deserialize<Catalog>(stream, new JsonSerializerOptions(JsonSerializerDefaults.Web))!;
    }

    public object Sync { get; } = new();
    public Catalog Data { get; }
    public List<Site> Sites { get; } = new();
    /// <summary>One theme per site, keyed by site id.</summary>
    public Dictionary<Guid, SiteThemeDto> Themes { get; } = new();
    public Dictionary<Guid, string> CustomCss { get; } = new();
    public Dictionary<Guid, List<ThemePackAssetRef>> ThemeAssets { get; } = new();
    /// <summary>Asset contents keyed by their SHA-256 hex hash.</summary>
    public Dictionary<string, byte[]> AssetBlobs { get; } = new();
    /// <summary>Pages in creation order, each with the site it belongs to.</summary>
    public List<(Guid SiteId, CanvasPageDetail Page)> Pages { get; } = new();
    public Dictionary<Guid, CanvasWidgetInstance> Widgets { get; } = new();
}
