/*
 * Drives SiteCreationWizard through its four steps against the backend test context: site details,
 * theme, first page and review. It then reads back through Api what was stored. The second test
 * covers cancel, skipping the theme step, and a create that fails on a duplicate handle.
 */
using MelnoLia.SiteBuilder.Components;
using Microsoft.Extensions.DependencyInjection;
using SiteBuilder.Backend;

namespace MelnoLia.SiteBuilder.Tests;

public class WizardTests : BackendTestContext
{
    [Fact]
    public async Task Wizard_creates_the_site_with_its_first_page_and_template_widgets()
    {
        // OnComplete supplies the new site's id; it stays null if creation does not finish.
        Guid? created = null;
        var cut = Render<SiteCreationWizard>(p => p.Add(c => c.OnComplete, id => created = id));

        Assert.Equal(4, cut.FindAll(".rz-steps li").Count);
        // The step-one Next button starts disabled until the required details are filled in.
        Assert.True(cut.Find("[data-testid=wizard-next-1]").HasAttribute("disabled"));
        cut.Find("input[data-testid=wizard-site-name]").Change("My Shop");
        // Input and then Change fire both DOM events. The review later shows "/my-shop", so "  My
        // Shop!" is normalised: trimmed, lowercased, spaces to hyphens, "!" dropped.
        cut.Find("input[data-testid=wizard-handle]").Input("  My Shop!");
        cut.Find("input[data-testid=wizard-handle]").Change("  My Shop!");
        cut.Find("[data-type-code=PORTFOLIO]").Click();
        cut.Find("[data-testid=wizard-next-1]").Click();

        cut.Find("[data-theme-code=light-clean]").Click();
        cut.Find("[data-testid=wizard-next-2]").Click();

        cut.Find("input[data-testid=wizard-page-title]").Change("Welcome");
        // The layout card is picked by its visible text. "Hero + Content" is stored as layout code
        // hero-content.
        cut.FindAll("[data-testid=layout-card]").Single(c => c.TextContent.Contains("Hero + Content")).Click();
        cut.Find("[data-template-code=landing]").Click();
        // Clearing the slug must disable step three's Next; a valid slug re-enables it.
        cut.Find("input[data-testid=wizard-page-slug]").Change("");
        Assert.True(cut.Find("[data-testid=wizard-next-3]").HasAttribute("disabled"));
        cut.Find("input[data-testid=wizard-page-slug]").Change("welcome");
        cut.Find("[data-testid=wizard-next-3]").Click();

        Assert.Contains("/my-shop", cut.Find(".sb-review-card").TextContent);
        Assert.Contains("Light Clean", cut.Find(".sb-review-card").TextContent);
        cut.Find("[data-testid=wizard-create]").Click();

        Assert.NotNull(created);
        var page = Assert.Single(await Api.GetPagesForCanvasAsync(created!.Value));
        // The wizard creates the first page with status Draft.
        Assert.Equal(("Welcome", "welcome", "hero-content", "Draft"), (page.Title, page.Slug, page.LayoutCode, page.Status));
        var detail = await Api.GetPageForCanvasAsync(page.Id);
        // Widgets are fetched for every region in parallel. Task.WhenAll keeps the region order,
        // so index 0 is the first region.
        var widgets = await Task.WhenAll(detail.Regions.Select(r => Api.GetCanvasWidgetInstancesAsync(r.Id)));
        Assert.Equal(["builtin.hero"], widgets[0].Select(w => w.WidgetTypeRef));
        // The landing template puts a hero in the first region, and text followed by a CTA in the
        // second.
        Assert.Equal(["builtin.text", "builtin.cta"], widgets[1].Select(w => w.WidgetTypeRef));
        Assert.Equal("light-clean", (await Api.GetSiteThemeAsync(created.Value)).ThemeCode);
    }

    [Fact]
    public async Task Skip_theme_cancel_and_a_failed_create()
    {
        // A site is seeded with the handle "taken" so that the later create fails.
        CreateSite(handle: "taken");
        var skipped = false;
        Guid? created = null;
        var cut = Render<SiteCreationWizard>(p => p.Add(c => c.OnSkip, () => skipped = true).Add(c => c.OnComplete, id => created = id));

        // Cancel reports through OnSkip. The wizard stays rendered, so the rest of the test keeps
        // using the same instance.
        cut.Find("[data-testid=wizard-cancel]").Click();
        Assert.True(skipped);

        cut.Find("input[data-testid=wizard-site-name]").Change("Second");
        cut.Find("input[data-testid=wizard-handle]").Input("taken");
        cut.Find("[data-testid=wizard-next-1]").Click();
        cut.Find("[data-theme-code=light-clean]").Click();
        // Skipping drops the light-clean choice just clicked. The review then shows the default
        // theme, Dark Professional.
        cut.Find("[data-testid=wizard-skip-theme]").Click();
        // Step three is passed without editing any page fields.
        cut.Find("[data-testid=wizard-next-3]").Click();
        Assert.Contains("Dark Professional", cut.Find(".sb-review-card").TextContent);
        cut.Find("[data-testid=wizard-create]").Click();

        Assert.Null(created);
        // The backend error is shown with a "Failed to create site:" prefix, and OnComplete is not
        // called.
        Assert.Equal("Failed to create site: The handle 'taken' is already taken.", cut.Find("[data-testid=wizard-error]").TextContent);
        // After the failure the create button is enabled again, so the user can retry.
        Assert.False(cut.Find("[data-testid=wizard-create]").HasAttribute("disabled"));
        // Only the seeded site exists, so the failed create left nothing in the store.
        Assert.Single(Services.GetRequiredService<SiteBuilderStore>().Sites);
    }
}
