/*
 * Tests PageTemplatePicker with a valid initial layout, an unknown initial template, and handlers
 * that record the confirmed pair of codes and the cancel.
 */
using MelnoLia.SiteBuilder.Components;

namespace MelnoLia.SiteBuilder.Tests;

public class PageTemplatePickerTests : BackendTestContext
{
    [Fact]
    public void Picker_preselects_and_confirms_the_chosen_codes()
    {
        (string Layout, string Template)? confirmed = null;
        var cancelled = false;
        var cut = Render<PageTemplatePicker>(p => p.Add(c => c.InitialLayout, "three-col").Add(c => c.InitialTemplate, "missing")
            .Add(c => c.OnConfirm, v => confirmed = v).Add(c => c.OnCancel, () => cancelled = true));

        Assert.Contains("selected", cut.Find("[data-layout-code=three-col]").ClassName);
        // The unknown template code "missing" falls back to blank, while the valid layout
        // three-col stays selected.
        Assert.Contains("selected", cut.Find("[data-template-code=blank]").ClassName);
        cut.Find("[data-testid=ptp-confirm]").Click();
        Assert.Equal(("three-col", "blank"), confirmed);

        // Clicking cards changes the selection, and confirm reports the new pair.
        cut.Find("[data-layout-code=two-col-50]").Click();
        cut.Find("[data-template-code=about]").Click();
        cut.Find("[data-testid=ptp-confirm]").Click();
        Assert.Equal(("two-col-50", "about"), confirmed);

        cut.Find("[data-testid=ptp-cancel]").Click();
        Assert.True(cancelled);
    }
}
