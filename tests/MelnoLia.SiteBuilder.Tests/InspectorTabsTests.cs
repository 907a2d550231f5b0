/*
 * Renders WidgetInspectorTabs alone for the built-in hero widget and records what its three
 * callbacks report. The content tab writes config JSON, the style tab reports the width and the
 * style JSON, and the settings tab writes into that same style JSON. Each captured variable holds
 * only the latest report, so the assertions parse the most recent value.
 */
using System.Text.Json;
using MelnoLia.AMS.Services;
using MelnoLia.SiteBuilder.Components;
using Microsoft.Extensions.DependencyInjection;
using Radzen.Blazor;

namespace MelnoLia.SiteBuilder.Tests;

public class InspectorTabsTests : SiteBuilderTestContext
{
    [Fact]
    public void Tabs_route_content_width_style_and_settings_edits()
    {
        // The hero widget is taken from the module registry, the source the canvas uses.
        var hero = Services.GetRequiredService<ModuleRegistry>().GetAllWidgets().First(w => w.Id == "builtin.hero");
        string? config = null, style = null;
        int? width = null;
        // The starting style uses a number for fontWeight and the string "true" for isHidden.
        // After the next edit these come back as an empty fontWeight and an isHidden of false.
        var cut = Render<WidgetInspectorTabs>(p => p.Add(c => c.Widget, hero).Add(c => c.GridW, 6)
            .Add(c => c.StyleJson, "{\"color\":\"#111827\",\"fontWeight\":600,\"isHidden\":\"true\"}")
            .Add(c => c.ConfigChanged, j => config = j).Add(c => c.StyleChanged, j => style = j)
            .Add(c => c.WidthChanged, w => width = w));

        // The first content input edits the hero's Title.
        cut.Find("[data-testid=sb-tab-content-panel] input").Change("New");
        Assert.Equal("New", JsonDocument.Parse(config!).RootElement.GetProperty("Title").GetString());

        cut.Find("[data-testid=sb-tab-style]").Click();
        // A GridW of 6 marks width-6 active. Clicking width-4 reports 4 through WidthChanged.
        Assert.Contains("active", cut.Find("[data-testid=width-6]").ClassName);
        cut.Find("[data-testid=width-4]").Click();
        Assert.Equal(4, width);

        // The stored colour marks its matching preset active.
        Assert.Contains("active", cut.Find(".sb-color-preset[title='#111827']").ClassName);
        cut.Find("input[data-testid=style-margin-top]").Change("1rem");
        // One margin edit reports the whole style object: the new marginTop, the kept colour, and
        // the normalised fontWeight and isHidden.
        var s = JsonDocument.Parse(style!).RootElement;
        Assert.Equal("1rem", s.GetProperty("marginTop").GetString());
        Assert.Equal("#111827", s.GetProperty("color").GetString());
        Assert.Equal("", s.GetProperty("fontWeight").GetString());
        Assert.False(s.GetProperty("isHidden").GetBoolean());

        cut.Find(".sb-color-preset[title='#00BBFF']").Click();
        Assert.Equal("#00BBFF", JsonDocument.Parse(style!).RootElement.GetProperty("color").GetString());
        // Clearing the colour reports an empty string rather than removing the key.
        cut.Find(".sb-color-clear").Click();
        Assert.Equal("", JsonDocument.Parse(style!).RootElement.GetProperty("color").GetString());

        cut.Find("[data-testid=sb-tab-settings]").Click();
        // The RadzenSwitch is driven through its ValueChanged callback because it has no plain
        // input to change.
        cut.InvokeAsync(() => cut.FindComponent<RadzenSwitch>().Instance.ValueChanged.InvokeAsync(true));
        cut.Find("input[data-testid=style-custom-class]").Change("featured");
        var settings = JsonDocument.Parse(style!).RootElement;
        Assert.True(settings.GetProperty("isHidden").GetBoolean());
        Assert.Equal("featured", settings.GetProperty("customCssClass").GetString());
        // The marginTop set on the style tab is still there, so edits from both tabs add up in one
        // style JSON.
        Assert.Equal("1rem", settings.GetProperty("marginTop").GetString());
    }
}
