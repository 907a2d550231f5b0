/*
 * Tests PageSettingsPanel on its own. It gets a fixed CanvasPageDetail, plus delegates that
 * capture the UpdateCanvasPageRequest it saves and stand in for the thumbnail picker.
 */
using MelnoLia.SiteBuilder.Components;
using MelnoLia.SiteBuilder.Models;

namespace MelnoLia.SiteBuilder.Tests;

public class PageSettingsPanelTests : SiteBuilderTestContext
{
    /// <summary>
    /// The page has no regions, a two-col-50 layout and an existing SEO title and thumbnail URL, so
    /// the tests can show which stored values are replaced and which are kept.
    /// </summary>
    private static CanvasPageDetail Page() =>
        new(Guid.NewGuid(), "About", "about", "two-col-50", [], SeoTitle: "Old SEO", ThumbnailUrl: "/old.png");

    [Fact]
    public void Save_sends_trimmed_values_and_shows_saved()
    {
        UpdateCanvasPageRequest? saved = null;
        var page = Page();
        var cut = Render<PageSettingsPanel>(p => p.Add(c => c.Page, page).Add(c => c.OnSave, r => saved = r));

        Assert.Equal("two-col-50", cut.Find("[data-testid=ps-layout]").TextContent);
        // Without a PickThumbnailAsync delegate the thumbnail section is hidden, even though the
        // page has a thumbnail URL.
        Assert.Empty(cut.FindAll("[data-testid=ps-thumbnail-section]"));
        cut.Find("input[data-testid=ps-title]").Change("  About us ");
        cut.Find("input[data-testid=ps-slug]").Change(" about-us ");
        // A whitespace-only SEO title is saved as null. The other fields are saved trimmed.
        cut.Find("input[data-testid=ps-seo-title]").Change("   ");
        cut.Find("textarea[data-testid=ps-seo-desc]").Change(" Who we are ");
        // The parent renders again with the same page: the unsaved edits stay.
        cut.Render(p => p.Add(c => c.Page, page));
        cut.Find("[data-testid=ps-save]").Click();

        // The thumbnail URL nobody touched, /old.png, is passed through unchanged.
        Assert.Equal(new UpdateCanvasPageRequest("About us", "about-us", null, "Who we are", null, null, "/old.png"), saved);
        Assert.Contains("Settings saved", cut.Markup);
    }

    [Fact]
    public void Thumbnail_is_chosen_changed_and_removed_through_the_picker()
    {
        var asset = Guid.NewGuid();
        // It starts as Guid.Empty rather than null, so the null check below proves the picker was
        // called with no current asset, not that it was never called.
        Guid? askedWith = Guid.Empty;
        UpdateCanvasPageRequest? saved = null;
        var cut = Render<PageSettingsPanel>(p => p.Add(c => c.Page, Page() with { ThumbnailUrl = null })
            .Add(c => c.OnSave, r => saved = r)
            .Add(c => c.PickThumbnailAsync, id => { askedWith = id; return Task.FromResult<ThumbnailPickResult?>(new(asset, "/new.png")); }));

        cut.Find("[data-testid=ps-thumbnail-pick]").Click();
        // With no thumbnail yet, the picker gets null.
        Assert.Null(askedWith);
        Assert.Equal("/new.png", cut.Find("[data-testid=ps-thumbnail-section] img").GetAttribute("src"));
        cut.Find("[data-testid=ps-thumbnail-change]").Click();
        // Change passes the current asset id to the picker.
        Assert.Equal(asset, askedWith);
        cut.Find("[data-testid=ps-save]").Click();
        Assert.Equal((asset, "/new.png"), (saved!.ThumbnailAssetId, saved.ThumbnailUrl));

        // Remove clears the thumbnail, brings the Pick button back, and saves both the asset id
        // and the URL as null.
        cut.Find("[data-testid=ps-thumbnail-remove]").Click();
        Assert.NotNull(cut.Find("[data-testid=ps-thumbnail-pick]"));
        cut.Find("[data-testid=ps-save]").Click();
        Assert.Equal((null, null), (saved!.ThumbnailAssetId, saved.ThumbnailUrl));
    }
}
