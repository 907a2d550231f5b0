/*
 * Drives the SiteBuilderCanvas page against the backend API. Each test creates a site and renders
 * the canvas for it, then acts through the markup or by calling the canvas's iframe callbacks
 * directly, since those normally arrive from script. It then reads the stored state back through
 * Api to prove the change was persisted and not only drawn. The tests expect a fresh site to hold
 * a single Home page. Its first region is the hero region with one widget, and its second is the
 * main region, which starts with a text widget followed by a call-to-action widget. Preview
 * refreshes and window opens are checked through the JS calls bUnit records.
 */
using System.Text.Json;
using MelnoLia.SiteBuilder.Models;
using MelnoLia.SiteBuilder.Pages;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Radzen;

namespace MelnoLia.SiteBuilder.Tests;

public class CanvasTests : BackendTestContext
{
    /// <summary>
    /// The canvas loads pages, preview and site details for SiteId as it renders, so any data a
    /// test needs in the first load must exist before this call.
    /// </summary>
    private IRenderedComponent<SiteBuilderCanvas> RenderCanvas(Guid siteId) =>
        Render<SiteBuilderCanvas>(p => p.Add(c => c.SiteId, siteId));

    /// <summary>
    /// Reads the stored instances from the API rather than the rendered canvas, so assertions check
    /// persistence. Blocking on Result keeps it usable inside synchronous lambdas such as
    /// Eventually and WaitForAssertion.
    /// </summary>
    private List<CanvasWidgetInstance> Widgets(Guid regionId) => Api.GetCanvasWidgetInstancesAsync(regionId).Result;

    private (Guid Hero, Guid Main) Regions(Guid siteId)
    {
        // Takes the site's first page, which is Home on a fresh site, and picks regions by
        // position: index 0 is treated as hero and index 1 as main.
        var page = Api.GetPageForCanvasAsync(Api.GetPagesForCanvasAsync(siteId).Result[0].Id).Result;
        return (page.Regions[0].Id, page.Regions[1].Id);
    }

    [Fact]
    public void Canvas_loads_pages_site_name_and_the_rendered_preview()
    {
        var siteId = CreateSite();
        var cut = RenderCanvas(siteId);

        // A fresh site lists exactly one page in the dropdown.
        Assert.Equal(["Home"], cut.FindAll("[data-testid=sb-page-dropdown] option").Select(o => o.TextContent));
        Assert.Contains("Acme", cut.Find("[data-testid=sb-toolbar]").TextContent);
        Assert.Equal("Site properties & theme", cut.Find("[data-testid=sb-site-props-toggle]").GetAttribute("title"));
        var (hero, main) = Regions(siteId);
        // The preview HTML reaches the iframe through the setSrcdoc JS call after loading
        // finishes. The check retries until the latest call's HTML carries the main region marker
        // and a data-sb-instance marker for every widget in both regions.
        Eventually(() =>
        {
            var html = (string)JSInterop.Invocations["setSrcdoc"].Last().Arguments[0]!;
            Assert.Contains($"data-sb-region=\"{main}\"", html);
            Assert.All(Widgets(hero).Concat(Widgets(main)), w => Assert.Contains($"data-sb-instance=\"{w.Id}\"", html));
        });

        // The preview button opens /preview/{siteId}/{slug} through the JS open call, and the
        // seeded page's slug is home.
        cut.Find("[data-testid=sb-preview]").Click();
        Assert.Equal($"/preview/{siteId}/home", JSInterop.Invocations["open"].Single().Arguments[0]);
    }

    [Fact]
    public async Task Pages_are_added_renamed_published_and_deleted()
    {
        var siteId = CreateSite();
        var cut = RenderCanvas(siteId);
        // Delete starts disabled while Home is the only page.
        Assert.True(cut.Find("[data-testid=sb-delete-page-toggle]").HasAttribute("disabled"));

        cut.Find("[data-testid=sb-add-page-toggle]").Click();
        // The slug preview is derived from the title as it is typed. "Contact Us!" is lowercased,
        // the space becomes a hyphen and the "!" is dropped, giving /contact-us.
        cut.Find("[data-testid=sb-add-page-title]").Input("Contact Us!");
        Assert.Equal("/contact-us", cut.Find(".sb-add-page-slug").TextContent);
        cut.Find("[data-testid=sb-add-page-layout]").Change("three-col");
        cut.Find("[data-testid=sb-add-page-confirm]").Click();
        // New pages follow Home in the list, so the added page is at index 1.
        var added = (await Api.GetPagesForCanvasAsync(siteId))[1];
        Assert.Equal(("Contact Us!", "contact-us", "three-col"), (added.Title, added.Slug, added.LayoutCode));
        // The chosen three-col layout gives the new page three regions.
        Assert.Equal(3, (await Api.GetPageForCanvasAsync(added.Id)).Regions.Count);
        Assert.Equal(2, cut.FindAll("[data-testid=sb-page-dropdown] option").Count);

        cut.Find("[data-testid=sb-rename-page-toggle]").Click();
        cut.Find("[data-testid=sb-rename-page-title]").Input("Get in touch");
        cut.Find("[data-testid=sb-rename-page-confirm]").Click();
        // Renaming also regenerates the slug: "Get in touch" becomes get-in-touch.
        Assert.Equal(("Get in touch", "get-in-touch"), ((await Api.GetPageForCanvasAsync(added.Id)).Title, (await Api.GetPageForCanvasAsync(added.Id)).Slug));

        // The publish toggle flips the status between Draft and Published. The status pill and the
        // stored page both follow it.
        cut.Find("[data-testid=sb-publish-toggle]").Click();
        Assert.Contains("Published", cut.Find(".sb-status-pill").TextContent);
        Assert.Equal("Published", (await Api.GetPageForCanvasAsync(added.Id)).Status);
        cut.Find("[data-testid=sb-publish-toggle]").Click();
        Assert.Equal("Draft", (await Api.GetPageForCanvasAsync(added.Id)).Status);

        // Deleting the current page leaves only Home, and the canvas switches to it, so the page
        // settings show Home's hero-content layout.
        cut.Find("[data-testid=sb-delete-page-toggle]").Click();
        cut.Find("[data-testid=sb-delete-page-confirm]").Click();
        Assert.Equal(["Home"], (await Api.GetPagesForCanvasAsync(siteId)).Select(p => p.Title));
        Assert.Equal("hero-content", cut.Find("[data-testid=ps-layout]").TextContent);
    }

    [Fact]
    public async Task Page_settings_are_saved_from_the_inspector_with_a_thumbnail()
    {
        var siteId = CreateSite();
        var cut = RenderCanvas(siteId);
        // The page is created after the canvas rendered. Setting the dropdown to its id still
        // loads it into the page settings.
        var second = await Api.CreateCanvasPageAsync(new(siteId, "Second", "second"));
        cut.Find("[data-testid=sb-page-dropdown]").Change(second.Id.ToString());
        Assert.Equal("Second", cut.Find("input[data-testid=ps-title]").GetAttribute("value"));

        // With the thumbnail picker service in place, picking stores an SVG data URL as the
        // thumbnail.
        cut.Find("[data-testid=ps-thumbnail-pick]").Click();
        // The padding spaces are trimmed when the settings are saved.
        cut.Find("input[data-testid=ps-seo-title]").Change(" Find us ");
        cut.Find("[data-testid=ps-save]").Click();

        var page = await Api.GetPageForCanvasAsync(second.Id);
        Assert.Equal("Find us", page.SeoTitle);
        Assert.StartsWith("data:image/svg+xml,", page.ThumbnailUrl);
    }

    [Fact]
    public async Task Switching_to_a_page_deleted_elsewhere_shows_the_failure()
    {
        var siteId = CreateSite();
        // The order matters here. The page exists when the canvas renders, so the dropdown offers
        // it, but it is deleted before it is chosen, so loading it fails.
        var gone = await Api.CreateCanvasPageAsync(new(siteId, "Gone", "gone"));
        var cut = RenderCanvas(siteId);
        await Api.DeleteCanvasPageAsync(gone.Id);

        cut.Find("[data-testid=sb-page-dropdown]").Change(gone.Id.ToString());
        // A failed load must not leave the loading indicator behind. The failure surfaces as a
        // Radzen notification instead.
        Assert.Empty(cut.FindAll("[data-testid=sb-loading]"));
        Assert.Contains(Services.GetRequiredService<NotificationService>().Messages, m => m.Summary == "Page load failed");
    }

    [Fact]
    public async Task Dropped_widget_is_selected_and_its_edits_saved()
    {
        var siteId = CreateSite();
        var (_, main) = Regions(siteId);
        var cut = RenderCanvas(siteId);

        // DragStart on a palette item records the dragged widget type. The drop itself comes from
        // the iframe, so the test calls OnIframeDrop directly.
        cut.Find("[data-testid='palette-widget-builtin.spacer']").DragStart();
        await cut.InvokeAsync(() => cut.Instance.OnIframeDrop(main.ToString()));
        // The second drop adds nothing because the first drop consumes the dragged type. Main goes
        // from 2 widgets to 3 and stays there, and exactly one spacer exists.
        await cut.InvokeAsync(() => cut.Instance.OnIframeDrop(main.ToString()));
        var spacer = Widgets(main).Single(w => w.WidgetTypeRef.EndsWith("SpacerWidget"));
        // The spacer is created with its default config.
        Assert.Equal("{\"Height\":\"md\",\"ShowDivider\":false}", spacer.ConfigJson);
        Assert.Equal(3, Widgets(main).Count);

        var text = Widgets(main)[0];
        // Selecting from the iframe opens the inspector for that widget, here the text widget at
        // index 0.
        await cut.InvokeAsync(() => cut.Instance.OnIframeSelect(text.Id.ToString()));
        Assert.Contains("Text", cut.Find(".sb-inspector-header").TextContent);
        // An inline edit made in the iframe is saved at once and also shows up in the inspector's
        // first content input.
        await cut.InvokeAsync(() => cut.Instance.OnIframeEdit(text.Id.ToString(), "Heading", "Hello"));
        Assert.Equal("Hello", JsonDocument.Parse(Widgets(main)[0].ConfigJson).RootElement.GetProperty("Heading").GetString());
        Assert.Equal("Hello", cut.Find("[data-testid=sb-tab-content-panel] input").GetAttribute("value"));

        cut.Find("[data-testid=sb-tab-content-panel] input").Change("Typed");
        // Another widget selected before the debounced save is sent: the edit is still saved.
        await cut.InvokeAsync(() => cut.Instance.OnIframeSelect(Widgets(main)[1].Id.ToString()));
        // Content edits are saved after a delay, so the assertion polls for up to three seconds
        // instead of reading once.
        cut.WaitForAssertion(() => Assert.Contains("\"Heading\":\"Typed\"", Widgets(main)[0].ConfigJson), TimeSpan.FromSeconds(3));
        await cut.InvokeAsync(() => cut.Instance.OnIframeSelect(text.Id.ToString()));
        cut.Find("[data-testid=sb-tab-style]").Click();
        // Width changes are saved immediately, so GridW is read without waiting.
        cut.Find("[data-testid=width-6]").Click();
        Assert.Equal(6, Widgets(main)[0].GridW);
        cut.Find("input[data-testid=style-padding-top]").Change("2rem");
        // Clearing the selection returns the inspector to page settings, yet the pending padding
        // save still lands.
        await cut.InvokeAsync(() => cut.Instance.OnIframeClearSelect());
        Assert.NotNull(cut.Find("[data-testid=sb-page-settings]"));
        cut.WaitForAssertion(() => Assert.Contains("\"paddingTop\":\"2rem\"", Widgets(main)[0].StyleJson), TimeSpan.FromSeconds(3));
    }

    [Fact]
    public async Task Widgets_move_reorder_and_sit_beside_each_other()
    {
        var siteId = CreateSite();
        var (hero, main) = Regions(siteId);
        var cut = RenderCanvas(siteId);
        var (text, cta) = (Widgets(main)[0].Id, Widgets(main)[1].Id);

        // Moves cta into main before text, not beside it, so the order becomes [cta, text].
        await cut.InvokeAsync(() => cut.Instance.OnWidgetMoved(cta.ToString(), main.ToString(), text.ToString(), false, null));
        Assert.Equal([cta, text], Widgets(main).Select(w => w.Id));

        // Placing text beside cta splits the row, and both widgets get GridW 6.
        await cut.InvokeAsync(() => cut.Instance.OnWidgetMoved(text.ToString(), main.ToString(), null, true, cta.ToString()));
        Assert.Equal([6, 6], Widgets(main).Select(w => w.GridW));

        // An explicit reorder with positions 0 and 1 puts text first again.
        await cut.InvokeAsync(() => cut.Instance.OnRegionReordered(main, [new(text.ToString(), 0), new(cta.ToString(), 1)]));
        Assert.Equal([text, cta], Widgets(main).Select(w => w.Id));

        // One undo reverts only the last step, the reorder, so the order is back to [cta, text].
        // The hero region is untouched and still has one widget.
        await cut.InvokeAsync(() => cut.Instance.UndoAsync());
        Assert.Equal([cta, text], Widgets(main).Select(w => w.Id));
        Assert.Single(Widgets(hero));
    }

    [Fact]
    public async Task Copy_paste_delete_undo_and_redo()
    {
        var siteId = CreateSite();
        var (_, main) = Regions(siteId);
        var cta = Widgets(main)[1];
        // Gives cta its own config and style before rendering, so the paste can be shown to copy
        // both.
        await Api.UpdateCanvasWidgetInstanceAsync(cta.Id, new(cta.WidgetTypeRef, "{\"Title\":\"Join\"}", 1, "{\"color\":\"red\"}"));
        var cut = RenderCanvas(siteId);

        await cut.InvokeAsync(() => cut.Instance.OnIframeSelect(cta.Id.ToString()));
        cut.Find("[data-testid=sb-copy]").Click();
        // The paste lands at the end of the same region, index 2.
        await cut.InvokeAsync(() => cut.Instance.PasteWidgetAsync());
        var pasted = Widgets(main)[2];
        Assert.Equal(("{\"Title\":\"Join\"}", "{\"color\":\"red\"}"), (pasted.ConfigJson, pasted.StyleJson));

        await cut.InvokeAsync(() => cut.Instance.DeleteSelectedWidget());
        // The cta stays selected after the paste, so it is the one deleted, leaving the first
        // widget and the pasted copy. The inspector falls back to page settings.
        Assert.Equal([Widgets(main)[0].Id, pasted.Id], Widgets(main).Select(w => w.Id));
        Assert.NotNull(cut.Find("[data-testid=sb-page-settings]"));

        // Redo stays disabled until something has been undone.
        Assert.True(cut.Find("[data-testid=sb-redo]").HasAttribute("disabled"));
        await cut.InvokeAsync(() => cut.Instance.UndoAsync());
        // The undo restores the deleted widget, bringing main back to 3.
        Assert.Equal(3, Widgets(main).Count);
        Assert.Equal("{\"Title\":\"Join\"}", Widgets(main)[2].ConfigJson);
        Assert.False(cut.Find("[data-testid=sb-redo]").HasAttribute("disabled"));
        await cut.InvokeAsync(() => cut.Instance.RedoAsync());
        Assert.Equal(2, Widgets(main).Count);
        // Counting main: 2 becomes 3 after the paste, 2 after the delete, 3 after undo and 2 after
        // redo. The two undos then give 3 and finally 2, undoing the delete and then the paste, so
        // exactly one widget with the Join config remains.
        await cut.InvokeAsync(() => cut.Instance.UndoAsync());
        await cut.InvokeAsync(() => cut.Instance.UndoAsync());
        Assert.Single(Widgets(main), w => w.ConfigJson == "{\"Title\":\"Join\"}");
    }

    [Fact]
    public void View_toggles_set_the_classes_the_stylesheet_reads()
    {
        var cut = RenderCanvas(CreateSite());
        // The device chrome starts as desktop. Mobile also adds the chrome bar, and the selected
        // device button is marked active.
        Assert.Contains("desktop", cut.Find("[data-testid=sb-device-chrome]").ClassName);
        cut.Find("[data-testid=device-btn-mobile]").Click();
        Assert.Contains("mobile", cut.Find("[data-testid=sb-device-chrome]").ClassName);
        Assert.NotNull(cut.Find(".sb-device-chrome-bar"));
        cut.Find("[data-testid=device-btn-tablet]").Click();
        Assert.Contains("tablet", cut.Find("[data-testid=sb-device-chrome]").ClassName);
        Assert.Contains("active", cut.Find("[data-testid=device-btn-tablet]").ClassName);

        // The inspector toggle adds and removes the collapsed class on the config panel.
        cut.Find("[data-testid=sb-inspector-toggle]").Click();
        Assert.Contains("collapsed", cut.Find("[data-testid=sb-config-panel]").ClassName);
        cut.Find("[data-testid=sb-inspector-toggle]").Click();
        Assert.DoesNotContain("collapsed", cut.Find("[data-testid=sb-config-panel]").ClassName);

        cut.Find("[data-testid=sb-site-props-toggle]").Click();
        Eventually(() => Assert.NotEmpty(JSInterop.Invocations["setSrcdoc"]));
        // Counts the preview refreshes after the panel opens, so the next assertion proves that
        // saving the theme variables triggers another setSrcdoc.
        var refreshes = JSInterop.Invocations["setSrcdoc"].Count;
        cut.Find("[data-testid=ste-save-vars]").Click();
        Eventually(() => Assert.True(JSInterop.Invocations["setSrcdoc"].Count > refreshes));
        // Clicking the backdrop closes the site properties panel.
        cut.Find("[data-testid=sb-siteprops-backdrop]").Click();
        Assert.Empty(cut.FindAll("[data-testid=sb-siteprops-panel]"));

        cut.Find("button[title='Back to sites']").Click();
        // Back to sites navigates to the sites admin list.
        Assert.EndsWith("/cms/admin/sites", Services.GetRequiredService<NavigationManager>().Uri);
    }
}
