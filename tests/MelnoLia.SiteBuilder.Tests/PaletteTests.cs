/*
 * Tests the built-in widget module through the module registry, and the WidgetPalette component
 * built from that registry. The palette is checked for grouping, grid and list views, group
 * collapse, search, panel collapse, and the value it passes up when a widget is dragged.
 */
using MelnoLia.AMS.Services;
using MelnoLia.SiteBuilder.Components;
using MelnoLia.SiteBuilder.Components.Widgets;
using Microsoft.Extensions.DependencyInjection;

namespace MelnoLia.SiteBuilder.Tests;

public class PaletteTests : SiteBuilderTestContext
{
    [Fact]
    public void Builtin_module_gives_the_registry_its_six_widgets()
    {
        var widgets = Services.GetRequiredService<ModuleRegistry>().GetAllWidgets();
        // The registry lists the six built-in widgets in this order.
        Assert.Equal(["builtin.hero", "builtin.text", "builtin.image", "builtin.cta", "builtin.html", "builtin.spacer"],
            widgets.Select(w => w.Id));
        // Each registry entry carries the component type that renders it.
        Assert.Equal(typeof(SpacerWidget), widgets.Single(w => w.Title == "Spacer").ComponentType);
    }

    [Fact]
    public void Palette_groups_filters_toggles_and_hands_up_the_dragged_type()
    {
        string? dragged = null;
        var cut = Render<WidgetPalette>(p => p.Add(c => c.OnWidgetDragStart, t => dragged = t));

        // Groups appear in alphabetical order, and the Content group holds two widgets in the
        // default grid view.
        Assert.Equal(["palette-group-Advanced", "palette-group-Content", "palette-group-Layout", "palette-group-Marketing", "palette-group-Media"],
            cut.FindAll(".sb-palette-group").Select(g => g.GetAttribute("data-testid")));
        Assert.Equal(2, cut.Find("[data-testid=palette-group-Content]").QuerySelectorAll(".sb-palette-grid-item").Length);

        cut.Find("[data-testid='palette-widget-builtin.hero']").DragStart();
        // The dragged value is the component type's full name, not the widget id builtin.hero.
        Assert.Equal(typeof(HeroWidget).FullName, dragged);

        // The view toggle switches from grid items to list rows, showing all six widgets.
        cut.Find("[data-testid=palette-view-toggle]").Click();
        Assert.Empty(cut.FindAll(".sb-palette-grid-item"));
        Assert.Equal(6, cut.FindAll(".sb-palette-widget").Count);

        // Clicking a group header collapses that group, and clicking it again shows its two
        // widgets.
        cut.Find("[data-testid=palette-group-Content] .sb-palette-group-header").Click();
        Assert.Empty(cut.Find("[data-testid=palette-group-Content]").QuerySelectorAll(".sb-palette-widget"));
        cut.Find("[data-testid=palette-group-Content] .sb-palette-group-header").Click();
        Assert.Equal(2, cut.Find("[data-testid=palette-group-Content]").QuerySelectorAll(".sb-palette-widget").Length);

        // Searching for media leaves only the image widget. A search with no match shows a message
        // that quotes the query.
        cut.Find("[data-testid=palette-search]").Input("media");
        Assert.Equal("palette-widget-builtin.image", cut.Find(".sb-palette-widget").GetAttribute("data-testid"));
        cut.Find("[data-testid=palette-search]").Input("zzz");
        Assert.Contains("No widgets match \"zzz\"", cut.Find("[data-testid=palette-body]").TextContent);

        // Collapsing the palette shrinks it to a rail, and clicking the rail expands it again.
        cut.Find("[data-testid=palette-collapse]").Click();
        Assert.Contains("collapsed", cut.Find("[data-testid=sb-palette]").ClassName);
        cut.Find("[data-testid=palette-rail]").Click();
        Assert.DoesNotContain("collapsed", cut.Find("[data-testid=sb-palette]").ClassName);
    }
}
