/*
 * Tests the two widget cards, WidgetInstanceCard and WidgetPreviewCard. It checks how they resolve
 * a widget's title, icon and badge from its type reference, including an unregistered type, and
 * that both delete only after confirmation through a shared helper.
 */
using MelnoLia.SiteBuilder.Components;
using MelnoLia.SiteBuilder.Components.Widgets;
using MelnoLia.SiteBuilder.Models;
using Microsoft.AspNetCore.Components;

namespace MelnoLia.SiteBuilder.Tests;

public class WidgetCardTests : SiteBuilderTestContext
{
    /// <summary>
    /// Builds an instance with an empty config object for a given type reference.
    /// </summary>
    private static CanvasWidgetInstance Instance(string typeRef) =>
        new(Guid.NewGuid(), Guid.NewGuid(), typeRef, "{}", 0);

    /// <summary>Remove, then Cancel, raises nothing; Remove, then confirm, raises OnDelete and leaves the card idle.</summary>
    private static void DeleteAsksToConfirm(IRenderedComponent<IComponent> cut, string testIdPrefix,
        CanvasWidgetInstance instance, Func<CanvasWidgetInstance?> deleted)
    {
        // The Func reads the captured local each time it is called, so it sees what OnDelete
        // assigned after each click.
        cut.Find($"[data-testid={testIdPrefix}-delete]").Click();
        cut.Find("button[title=Cancel]").Click();
        Assert.Null(deleted());
        cut.Find($"[data-testid={testIdPrefix}-delete]").Click();
        cut.Find($"[data-testid={testIdPrefix}-delete-confirm]").Click();
        Assert.Same(instance, deleted());
        // After the confirmed delete, the card is back to its idle state with the delete button
        // showing.
        Assert.NotNull(cut.Find($"[data-testid={testIdPrefix}-delete]"));
    }

    [Fact]
    public void Instance_card_configures_and_deletes_only_after_confirm()
    {
        // A component type's full name resolves to the registered Hero widget, giving its title,
        // short type name and icon.
        var instance = Instance(typeof(HeroWidget).FullName!);
        CanvasWidgetInstance? configured = null, deleted = null;
        var cut = Render<WidgetInstanceCard>(p => p.Add(c => c.Instance, instance)
            .Add(c => c.OnConfigure, i => configured = i).Add(c => c.OnDelete, i => deleted = i));

        Assert.Equal("Hero", cut.Find("[data-testid=widget-card-title]").TextContent);
        Assert.Equal("HeroWidget", cut.Find("[data-testid=widget-card-type]").TextContent);
        Assert.Equal("view_carousel", cut.Find(".sb-widget-card-icon span").TextContent);
        cut.Find("[data-testid=widget-card-config]").Click();
        Assert.Same(instance, configured);

        DeleteAsksToConfirm(cut, "widget-card", instance, () => deleted);
    }

    [Fact]
    public void Unregistered_type_falls_back_to_its_short_name()
    {
        var cut = Render<WidgetInstanceCard>(p => p.Add(c => c.Instance, Instance("Acme.Widgets.Map")));
        // An unregistered type shows the part after its last dot as its title, with the generic
        // widgets icon.
        Assert.Equal("Map", cut.Find("[data-testid=widget-card-title]").TextContent);
        Assert.Equal("widgets", cut.Find(".sb-widget-card-icon span").TextContent);

        var preview = Render<WidgetPreviewCard>(p => p.Add(c => c.Instance, Instance("Acme.Widgets.Map")));
        // The preview card shows no placeholder badge for an unregistered type.
        Assert.Empty(preview.FindAll(".sb-preview-placeholder-badge"));
    }

    [Fact]
    public void Preview_card_shows_selection_badge_and_confirmed_delete()
    {
        // The preview card also resolves a registry id such as builtin.text.
        var instance = Instance("builtin.text");
        CanvasWidgetInstance? configured = null, deleted = null;
        var cut = Render<WidgetPreviewCard>(p => p.Add(c => c.Instance, instance).Add(c => c.IsConfiguring, true)
            .Add(c => c.OnConfigure, i => configured = i).Add(c => c.OnDelete, i => deleted = i));

        // IsConfiguring marks the card selected and its configure button active.
        Assert.Contains("sb-preview-card--selected", cut.Find(".sb-preview-card").ClassName);
        Assert.Contains("active", cut.Find("[data-testid=preview-card-config]").ClassName);
        Assert.Equal("Text", cut.Find(".sb-preview-placeholder-title").TextContent);
        Assert.Equal("text", cut.Find(".sb-preview-placeholder-badge").TextContent);
        cut.Find("[data-testid=preview-card-config]").Click();
        Assert.Same(instance, configured);

        DeleteAsksToConfirm(cut, "preview-card", instance, () => deleted);
    }
}
