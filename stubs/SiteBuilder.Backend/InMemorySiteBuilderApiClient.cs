// Stand-in for the site-builder backend: does the backend's work on the shared in-memory store.
using System.IO.Compression;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using MelnoLia.SiteBuilder.Models;
using MelnoLia.SiteBuilder.Services;

namespace SiteBuilder.Backend;

/// <summary>The API client the host registers with AddSiteBuilder; every call works on <see cref="SiteBuilderStore"/>.</summary>
public sealed class InMemorySiteBuilderApiClient(SiteBuilderStore store) : ISiteBuilderApiClient
{
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    /// <summary>What the CSS sanitiser strips: @import rules, url() pointing off the site, expression().</summary>
    private static readonly Regex[] CssViolations =
    [
        new(@"@import[^;]*;?", RegexOptions.IgnoreCase),
        new(@"url\(\s*['""]?\s*(?:[a-z][a-z0-9+.-]*:)?//[^)]*\)", RegexOptions.IgnoreCase),
        new(@"expression\s*\((?:[^()]|\([^()]*\))*\)", RegexOptions.IgnoreCase),
    ];

    private T Locked<T>(Func<T> work)
    {
        lock (store.Sync) return work();
    }

    private Task<T> Run<T>(Func<T> work) => Task.FromResult(Locked(work));

    private Task Run(Action work) => Run(() => { work(); return true; });

    // ── catalog ──────────────────────────────────────────────────────────

    public Task<List<SiteTypeDefinition>> GetSiteTypesAsync(CancellationToken ct = default) => Task.FromResult(store.Data.SiteTypes.ToList());

    public Task<List<BuiltinThemeDefinition>> GetBuiltinThemesAsync(CancellationToken ct = default) => Task.FromResult(store.Data.Themes.ToList());

    public Task<List<PageTemplateDefinition>> GetPageTemplatesAsync(CancellationToken ct = default) => Task.FromResult(store.Data.Templates.ToList());

    public Task<List<LayoutDefinition>> GetLayoutsAsync(CancellationToken ct = default) => Task.FromResult(store.Data.Layouts.ToList());

    // ── themes ───────────────────────────────────────────────────────────

    /// <summary>Null when the site has no theme yet.</summary>
    public Task<SiteThemeDto> GetSiteThemeAsync(Guid siteId, CancellationToken ct = default) =>
        Run(() => store.Themes.GetValueOrDefault(siteId)!);

    public Task<SiteThemeDto> CreateSiteThemeAsync(CreateSiteThemeRequest req, CancellationToken ct = default) =>
        Run(() => AddTheme(req.SiteId, req.ThemeCode, req.ThemeVariablesJson));

    public Task<SiteThemeDto> UpdateSiteThemeAsync(Guid themeId, UpdateSiteThemeRequest req, CancellationToken ct = default) =>
        Run(() => SetTheme(ThemeById(themeId) with { ThemeCode = req.ThemeCode, ThemeVariablesJson = req.ThemeVariablesJson }));

    public Task DeleteSiteThemeAsync(Guid themeId, CancellationToken ct = default) =>
        Run(() => { store.Themes.Remove(ThemeById(themeId).SiteId); store.CustomCss.Remove(themeId); });

    public async Task<CssSanitizeResult> UploadCustomCssAsync(Guid themeId, Stream cssStream, CancellationToken ct = default)
    {
        var css = await new StreamReader(cssStream).ReadToEndAsync(ct);
        return Locked(() =>
        {
            var (clean, stripped) = StoreCss(ThemeById(themeId), css);
            return new CssSanitizeResult(true, clean, stripped);
        });
    }

    public Task<byte[]> ExportThemePackAsync(Guid siteId, CancellationToken ct = default) => Run(() =>
    {
        var theme = store.Themes.GetValueOrDefault(siteId) ?? throw new KeyNotFoundException("The site has no theme to export.");
        var css = store.CustomCss.GetValueOrDefault(theme.Id);
        var assets = store.ThemeAssets.GetValueOrDefault(theme.Id) ?? new();
        var manifest = new ThemePackManifest(
            ThemePack.CurrentSchema,
            store.Data.Themes.FirstOrDefault(t => t.Code == theme.ThemeCode)?.Label ?? theme.ThemeCode,
            theme.ThemeCode, null, css is null ? "1" : "2", ParseVariables(theme.ThemeVariablesJson),
            css is not null, assets, DateTime.UtcNow, siteId);

        using var buffer = new MemoryStream();
        using (var zip = new ZipArchive(buffer, ZipArchiveMode.Create, leaveOpen: true))
        {
            WriteEntry(zip, ThemePack.ManifestEntry, JsonSerializer.SerializeToUtf8Bytes(manifest, Json));
            if (css is not null)
                WriteEntry(zip, ThemePack.CustomCssEntry, Encoding.UTF8.GetBytes(css));
            foreach (var asset in assets)
                WriteEntry(zip, asset.PackPath, store.AssetBlobs[asset.Sha256]);
        }
        return buffer.ToArray();
    });

    /// <summary>Throws <see cref="InvalidDataException"/> when the stream is no zip or has no readable theme.json.</summary>
    public async Task<ThemePackImportResult> ImportThemePackAsync(Guid siteId, Stream packStream, CancellationToken ct = default)
    {
        using var zip = await ZipArchive.CreateAsync(packStream, ZipArchiveMode.Read, leaveOpen: true, entryNameEncoding: null, ct);
        var manifestEntry = zip.GetEntry(ThemePack.ManifestEntry)
            ?? throw new InvalidDataException($"The pack has no {ThemePack.ManifestEntry}.");
        ThemePackManifest manifest;
        try
        {
            manifest = JsonSerializer.Deserialize<ThemePackManifest>(ReadEntry(manifestEntry), Json) is { ThemeCode.Length: > 0 } m
                ? m : throw new InvalidDataException($"{ThemePack.ManifestEntry} names no theme code.");
        }
        catch (JsonException ex)
        {
            throw new InvalidDataException($"{ThemePack.ManifestEntry} is not a theme manifest: {ex.Message}");
        }

        var warnings = new List<string>();
        if (manifest.Schema > ThemePack.CurrentSchema)
            warnings.Add($"The pack uses schema {manifest.Schema}; this site reads schema {ThemePack.CurrentSchema}.");
        var cssEntry = zip.GetEntry(ThemePack.CustomCssEntry);
        var css = cssEntry is null ? null : Encoding.UTF8.GetString(ReadEntry(cssEntry));
        if (manifest.HasCustomCss && css is null)
            warnings.Add($"The manifest promises custom CSS but the pack has no {ThemePack.CustomCssEntry}.");

        var files = new List<(ThemePackAssetRef Ref, byte[] Bytes)>();
        foreach (var entry in zip.Entries.Where(e => e.Name.Length > 0))
        {
            if (entry.FullName is ThemePack.ManifestEntry or ThemePack.CustomCssEntry) continue;
            if (!entry.FullName.StartsWith(ThemePack.AssetsPrefix, StringComparison.Ordinal))
            {
                warnings.Add($"Ignored '{entry.FullName}': not part of a theme pack.");
                continue;
            }
            var bytes = ReadEntry(entry);
            var sha = Convert.ToHexStringLower(SHA256.HashData(bytes));
            var listed = manifest.Assets?.FirstOrDefault(a => a.PackPath == entry.FullName);
            if (listed is not null && !string.Equals(listed.Sha256, sha, StringComparison.OrdinalIgnoreCase))
            {
                warnings.Add($"Skipped '{entry.FullName}': its content does not match the manifest's hash.");
                continue;
            }
            files.Add((new ThemePackAssetRef(entry.FullName, sha, listed?.ContentType ?? "application/octet-stream", listed?.OriginalFilename ?? entry.Name), bytes));
        }
        foreach (var missing in (manifest.Assets ?? new()).Where(a => files.All(f => f.Ref.PackPath != a.PackPath) && zip.GetEntry(a.PackPath) is null))
            warnings.Add($"'{missing.PackPath}' is listed in the manifest but not in the pack.");

        return Locked(() =>
        {
            var variables = JsonSerializer.Serialize(manifest.Variables ?? new());
            var theme = store.Themes.TryGetValue(siteId, out var existing)
                ? SetTheme(existing with { ThemeCode = manifest.ThemeCode, ThemeVariablesJson = variables })
                : AddTheme(siteId, manifest.ThemeCode, variables);

            List<string> violations = new();
            if (css is not null)
                (_, violations) = StoreCss(theme, css);

            int imported = 0, reused = 0;
            foreach (var (assetRef, bytes) in files)
            {
                if (store.AssetBlobs.TryAdd(assetRef.Sha256, bytes)) imported++;
                else reused++;
            }
            store.ThemeAssets[theme.Id] = files.Select(f => f.Ref).ToList();
            return new ThemePackImportResult(theme.Id, siteId, manifest.ThemeCode, css is not null, violations, imported, reused, warnings);
        });
    }

    // ── sites ────────────────────────────────────────────────────────────

    public Task<Guid> CreateSiteFromWizardAsync(WizardCreateSiteRequest req, CancellationToken ct = default) => Run(() =>
    {
        if (string.IsNullOrWhiteSpace(req.SiteName))
            throw new ArgumentException("A site needs a name.");
        if (!string.IsNullOrEmpty(req.Handle) && store.Sites.Any(s => s.Handle == req.Handle))
            throw new InvalidOperationException($"The handle '{req.Handle}' is already taken.");
        var layout = Layout(req.LayoutCode);
        var template = store.Data.Templates.FirstOrDefault(t => t.Code == req.TemplateCode)
            ?? throw new KeyNotFoundException($"Unknown template '{req.TemplateCode}'.");

        var site = new SiteBuilderStore.Site(Guid.NewGuid(), req.SiteName.Trim(), req.Handle, req.SiteTypeCode);
        store.Sites.Add(site);
        AddTheme(site.Id, req.ThemeCode, req.ThemeVariablesJson);
        var page = AddPage(site.Id, req.FirstPageTitle, req.FirstPageSlug, layout);
        foreach (var seed in template.Regions)
        {
            var region = page.Regions.FirstOrDefault(r => r.Name == seed.Name);
            if (region is null) continue;
            AddWidget(new CreateCanvasWidgetInstanceRequest(region.Id, seed.WidgetTypeRef, "{}", RegionWidgets(region.Id).Count));
        }
        return site.Id;
    });

    public Task MarkOnboardingDoneAsync(Guid siteId, CancellationToken ct = default) => Run(() =>
    {
        var i = store.Sites.FindIndex(s => s.Id == siteId);
        if (i < 0) throw new KeyNotFoundException($"Unknown site {siteId}.");
        store.Sites[i] = store.Sites[i] with { OnboardingDone = true };
    });

    // ── pages ────────────────────────────────────────────────────────────

    public Task<List<CanvasPageSummary>> GetPagesForCanvasAsync(Guid siteId, CancellationToken ct = default) =>
        Run(() => store.Pages.Where(p => p.SiteId == siteId).Select(p => Summary(p.Page)).ToList());

    public Task<CanvasPageDetail> GetPageForCanvasAsync(Guid pageId, CancellationToken ct = default) => Run(() => Page(pageId));

    public Task UpdateCanvasPageAsync(Guid pageId, UpdateCanvasPageRequest req, CancellationToken ct = default) =>
        Run(() => SetPage(Page(pageId) with
        {
            Title = req.Title, Slug = req.Slug, SeoTitle = req.SeoTitle, SeoDescription = req.SeoDescription,
            OgImage = req.OgImage, ThumbnailAssetId = req.ThumbnailAssetId, ThumbnailUrl = req.ThumbnailUrl
        }));

    public Task<CanvasPageSummary> CreateCanvasPageAsync(CreateCanvasPageRequest req, CancellationToken ct = default) => Run(() =>
    {
        if (store.Sites.All(s => s.Id != req.SiteId))
            throw new KeyNotFoundException($"Unknown site {req.SiteId}.");
        return Summary(AddPage(req.SiteId, req.Title, req.Slug, Layout(req.LayoutCode)));
    });

    public Task DeleteCanvasPageAsync(Guid pageId, CancellationToken ct = default) => Run(() =>
    {
        var regions = Page(pageId).Regions.Select(r => r.Id).ToHashSet();
        store.Pages.RemoveAll(p => p.Page.Id == pageId);
        foreach (var widget in store.Widgets.Values.Where(w => regions.Contains(w.RegionId)).ToList())
            store.Widgets.Remove(widget.Id);
    });

    public Task PublishCanvasPageAsync(Guid pageId, CancellationToken ct = default) => Run(() => SetPage(Page(pageId) with { Status = "Published" }));

    public Task UnpublishCanvasPageAsync(Guid pageId, CancellationToken ct = default) => Run(() => SetPage(Page(pageId) with { Status = "Draft" }));

    // ── widget instances ─────────────────────────────────────────────────

    public Task<List<CanvasWidgetInstance>> GetCanvasWidgetInstancesAsync(Guid regionId, CancellationToken ct = default) =>
        Run(() => RegionWidgets(regionId));

    public Task<CanvasWidgetInstance> AddCanvasWidgetInstanceAsync(CreateCanvasWidgetInstanceRequest req, CancellationToken ct = default) =>
        Run(() => AddWidget(req));

    public Task<CanvasWidgetInstance> UpdateCanvasWidgetInstanceAsync(Guid id, UpdateCanvasWidgetInstanceRequest req, CancellationToken ct = default) =>
        Run(() => store.Widgets[id] = Widget(id) with
        {
            WidgetTypeRef = req.WidgetTypeRef, ConfigJson = req.ConfigJson, TabIndex = req.TabIndex,
            StyleJson = req.StyleJson, GridX = req.GridX, GridW = req.GridW, GridH = req.GridH
        });

    public Task DeleteCanvasWidgetInstanceAsync(Guid id, CancellationToken ct = default) =>
        Run(() => { if (!store.Widgets.Remove(id)) throw new KeyNotFoundException($"Unknown widget instance {id}."); });

    public Task ReorderCanvasWidgetInstancesAsync(Guid regionId, List<Guid> orderedIds, CancellationToken ct = default) => Run(() =>
    {
        for (var i = 0; i < orderedIds.Count; i++)
        {
            var widget = Widget(orderedIds[i]);
            if (widget.RegionId != regionId)
                throw new InvalidOperationException($"Widget instance {widget.Id} is not in region {regionId}.");
            store.Widgets[widget.Id] = widget with { TabIndex = i };
        }
    });

    // ── render ───────────────────────────────────────────────────────────

    /// <summary>
    /// Stand-in for the page renderer: the theme's variables and custom CSS, each region side by
    /// side by its column span, and each widget with its width, inline style, type name and
    /// editable string fields, marked with the data-sb-* attributes the canvas script reads.
    /// </summary>
    public Task<string> GetCanvasRenderHtmlAsync(Guid pageId, string breakpoint = "desktop", CancellationToken ct = default) => Run(() =>
    {
        var (siteId, page) = store.Pages.First(p => p.Page.Id == pageId);
        var theme = store.Themes.GetValueOrDefault(siteId);
        var layout = store.Data.Layouts.FirstOrDefault(l => l.Code == page.LayoutCode);
        var html = new StringBuilder();
        html.Append("<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>").Append(Encode(page.Title)).Append("</title><style>:root{");
        foreach (var (name, value) in ParseVariables(theme?.ThemeVariablesJson))
            html.Append(name).Append(':').Append(value).Append(';');
        html.Append("}body{margin:0;font-family:system-ui,sans-serif;background:var(--ss-bg-overlay,#fff);color:var(--ss-text-primary,#111)}")
            .Append(".sb-regions{display:flex;flex-wrap:wrap}.sb-region{box-sizing:border-box;min-height:4rem;padding:.5rem;display:flex;flex-wrap:wrap;align-content:flex-start}")
            .Append(".sb-widget{box-sizing:border-box;padding:.75rem}.sb-widget-type{font-size:.7rem;opacity:.6}</style>");
        if (theme is not null && store.CustomCss.TryGetValue(theme.Id, out var css))
            html.Append("<style>").Append(css.Replace("</", "<\\/")).Append("</style>");
        html.Append("</head><body data-breakpoint=\"").Append(Encode(breakpoint)).Append("\"><main class=\"sb-regions\">");
        foreach (var region in page.Regions.OrderBy(r => r.TabIndex))
        {
            var def = layout?.Regions.FirstOrDefault(r => r.Name == region.Name);
            html.Append("<section class=\"sb-region ").Append(Encode(def?.CssClass ?? "")).Append("\" data-sb-region=\"").Append(region.Id)
                .Append("\" style=\"flex:0 0 calc(100% * ").Append(def?.ColSpan ?? 12).Append(" / 12)\">");
            foreach (var widget in RegionWidgets(region.Id))
                AppendWidget(html, widget);
            html.Append("</section>");
        }
        return html.Append("</main></body></html>").ToString();
    });

    private static void AppendWidget(StringBuilder html, CanvasWidgetInstance widget)
    {
        var style = new StringBuilder($"flex:0 0 calc(100% * {widget.GridW} / 12);");
        var cssClass = "sb-widget";
        foreach (var prop in JsonObjectProperties(widget.StyleJson))
        {
            if (prop.Value.ValueKind == JsonValueKind.True && prop.Name == "isHidden")
                style.Append("opacity:.35;");
            else if (prop.Value.ValueKind == JsonValueKind.String && prop.Value.GetString() is { Length: > 0 } value)
            {
                if (prop.Name == "customCssClass") cssClass += " " + value;
                else style.Append(Regex.Replace(prop.Name, "([A-Z])", "-$1").ToLowerInvariant()).Append(':').Append(value).Append(';');
            }
        }
        html.Append("<div class=\"").Append(Encode(cssClass)).Append("\" data-sb-instance=\"").Append(widget.Id)
            .Append("\" style=\"").Append(Encode(style.ToString())).Append("\"><div class=\"sb-widget-type\">")
            .Append(Encode(widget.WidgetTypeRef.Split('.')[^1])).Append("</div>");
        foreach (var prop in JsonObjectProperties(widget.ConfigJson).Where(p => p.Value.ValueKind == JsonValueKind.String))
            html.Append("<div data-sb-field=\"").Append(Encode(prop.Name)).Append("\">").Append(Encode(prop.Value.GetString()!)).Append("</div>");
        html.Append("</div>");
    }

    // ── helpers (called under the store's lock) ─────────────────────────

    private SiteThemeDto ThemeById(Guid themeId) =>
        store.Themes.Values.FirstOrDefault(t => t.Id == themeId) ?? throw new KeyNotFoundException($"Unknown theme {themeId}.");

    private SiteThemeDto SetTheme(SiteThemeDto theme) => store.Themes[theme.SiteId] = theme;

    /// <summary>A new theme with no custom CSS, replacing any the site had.</summary>
    private SiteThemeDto AddTheme(Guid siteId, string themeCode, string? variablesJson) =>
        SetTheme(new SiteThemeDto(Guid.NewGuid(), siteId, themeCode, variablesJson, null, null, false));

    /// <summary>Sanitises the CSS, stores it with its SHA-256 hex hash and marks the theme verified.</summary>
    private (string Css, List<string> Stripped) StoreCss(SiteThemeDto theme, string css)
    {
        var stripped = new List<string>();
        foreach (var rule in CssViolations)
            css = rule.Replace(css, m => { stripped.Add(m.Value.Trim()); return string.Empty; });
        store.CustomCss[theme.Id] = css;
        SetTheme(theme with
        {
            CustomCssStoragePath = $"themes/{theme.Id}/{ThemePack.CustomCssEntry}",
            CustomCssHash = Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(css))),
            CustomCssVerified = true
        });
        return (css, stripped);
    }

    private LayoutDefinition Layout(string code) =>
        store.Data.Layouts.FirstOrDefault(l => l.Code == code) ?? throw new KeyNotFoundException($"Unknown layout '{code}'.");

    private CanvasPageDetail AddPage(Guid siteId, string title, string slug, LayoutDefinition layout)
    {
        var regions = layout.Regions.Select((r, i) => new CanvasRegion(Guid.NewGuid(), r.Name, i, null, null)).ToList();
        var page = new CanvasPageDetail(Guid.NewGuid(), title, slug, layout.Code, regions, Status: "Draft");
        store.Pages.Add((siteId, page));
        return page;
    }

    private CanvasPageDetail Page(Guid pageId) =>
        store.Pages.FirstOrDefault(p => p.Page.Id == pageId).Page ?? throw new KeyNotFoundException($"Unknown page {pageId}.");

    private void SetPage(CanvasPageDetail page)
    {
        var i = store.Pages.FindIndex(p => p.Page.Id == page.Id);
        store.Pages[i] = (store.Pages[i].SiteId, page);
    }

    private static CanvasPageSummary Summary(CanvasPageDetail p) => new(p.Id, p.Title, p.Slug, p.LayoutCode, p.ThumbnailUrl, p.Status);

    private CanvasWidgetInstance Widget(Guid id) =>
        store.Widgets.GetValueOrDefault(id) ?? throw new KeyNotFoundException($"Unknown widget instance {id}.");

    private List<CanvasWidgetInstance> RegionWidgets(Guid regionId) =>
        store.Widgets.Values.Where(w => w.RegionId == regionId).OrderBy(w => w.TabIndex).ToList();

    private CanvasWidgetInstance AddWidget(CreateCanvasWidgetInstanceRequest req)
    {
        if (!store.Pages.Any(p => p.Page.Regions.Any(r => r.Id == req.RegionId)))
            throw new KeyNotFoundException($"Unknown region {req.RegionId}.");
        var widget = new CanvasWidgetInstance(Guid.NewGuid(), req.RegionId, req.WidgetTypeRef, req.ConfigJson, req.TabIndex,
            req.StyleJson, req.GridX, req.GridW, req.GridH);
        return store.Widgets[widget.Id] = widget;
    }

    private static Dictionary<string, string> ParseVariables(string? json) =>
        JsonObjectProperties(json).Where(p => p.Value.ValueKind == JsonValueKind.String)
            .ToDictionary(p => p.Name, p => p.Value.GetString()!);

    private static List<JsonProperty> JsonObjectProperties(string? json)
    {
        try
        {
            using var doc = JsonDocument.Parse(string.IsNullOrWhiteSpace(json) ? "{}" : json);
            return doc.RootElement.ValueKind == JsonValueKind.Object
                ? doc.RootElement.Clone().EnumerateObject().ToList()
                : new();
        }
        catch (JsonException) { return new(); }
    }

    private static string Encode(string value) => WebUtility.HtmlEncode(value);

    private static void WriteEntry(ZipArchive zip, string name, byte[] bytes)
    {
        using var entry = zip.CreateEntry(name).Open();
        entry.Write(bytes);
    }

    private static byte[] ReadEntry(ZipArchiveEntry entry)
    {
        using var source = entry.Open();
        using var buffer = new MemoryStream();
        source.CopyTo(buffer);
        return buffer.ToArray();
    }
}
