/*
 * Checks that WidgetConfigEditor builds one labelled Radzen input per default parameter, with the
 * input kind chosen from the default value's runtime type. Saved ConfigJson values are laid over
 * the defaults and converted to those types, and every edit emits the whole config as JSON. Bad
 * JSON falls back to the defaults, and a widget without parameters gets a note instead of inputs.
 */
using System.Text.Json;
using MelnoLia.AMS.Models;
using MelnoLia.SiteBuilder.Components;
using Radzen.Blazor;

namespace MelnoLia.SiteBuilder.Tests;

public class WidgetConfigEditorTests : SiteBuilderTestContext
{
    /// <summary>
    /// The default values' types drive the inputs: strings give text fields, bool a switch, int and
    /// double typed numerics, and a string array a dropdown whose first entry is the default.
    /// </summary>
    private static ModuleWidget Widget() => new()
    {
        Id = "test.all",
        Title = "All kinds",
        Parameters = new()
        {
            ["Title"] = "Default title",
            ["Body"] = "Default body",
            ["ShowIcon"] = false,
            ["MaxItems"] = 3,
            ["Ratio"] = 1.5,
            ["Align"] = new[] { "left", "right" },
        }
    };

    [Fact]
    public void Editor_types_fields_from_defaults_and_emits_whole_config_on_edit()
    {
        var emitted = new List<string>();
        var cut = Render<WidgetConfigEditor>(p => p.Add(c => c.Widget, Widget())
            .Add(c => c.ConfigJson, "{\"Title\":\"Saved\",\"Extra\":\"kept\"}")
            .Add(c => c.ConfigChanged, json => emitted.Add(json)));

        // Labels follow parameter order, and PascalCase keys are split into words, so ShowIcon
        // reads "Show Icon".
        Assert.Equal(["Title", "Body", "Show Icon", "Max Items", "Ratio", "Align"],
            cut.FindComponents<RadzenLabel>().Select(l => l.Instance.Text));
        // Title comes from the saved JSON, while Body has no saved value and shows its default.
        Assert.Equal("Saved", cut.FindComponent<RadzenTextBox>().Instance.Value);
        Assert.Equal("Default body", cut.FindComponent<RadzenTextArea>().Instance.Value);
        Assert.False(cut.FindComponent<RadzenSwitch>().Instance.Value);
        Assert.Equal(3, cut.FindComponent<RadzenNumeric<int>>().Instance.Value);
        Assert.Equal(1.5, cut.FindComponent<RadzenNumeric<double>>().Instance.Value);
        Assert.Equal("left", cut.FindComponent<RadzenDropDown<string>>().Instance.Value);

        // Each edit invokes the input's ValueChanged inside InvokeAsync so that it runs on the
        // renderer's dispatcher, as a real user edit would.
        cut.InvokeAsync(() => cut.FindComponent<RadzenSwitch>().Instance.ValueChanged.InvokeAsync(true));
        cut.InvokeAsync(() => cut.FindComponent<RadzenNumeric<int>>().Instance.ValueChanged.InvokeAsync(7));
        cut.InvokeAsync(() => cut.FindComponent<RadzenDropDown<string>>().Instance.ValueChanged.InvokeAsync("right"));

        // Three edits give three emissions. The last one holds all three changes, so each emission
        // is cumulative.
        Assert.Equal(3, emitted.Count);
        var last = JsonDocument.Parse(emitted[^1]).RootElement;
        Assert.Equal("Saved", last.GetProperty("Title").GetString());
        // "Extra" is not a widget parameter, yet it survives the round trip, so unknown saved keys
        // are kept.
        Assert.Equal("kept", last.GetProperty("Extra").GetString());
        Assert.True(last.GetProperty("ShowIcon").GetBoolean());
        Assert.Equal(7, last.GetProperty("MaxItems").GetInt32());
        Assert.Equal("right", last.GetProperty("Align").GetString());
    }

    [Fact]
    public void Saved_values_are_converted_to_the_default_type()
    {
        var cut = Render<WidgetConfigEditor>(p => p.Add(c => c.Widget, Widget())
            .Add(c => c.ConfigJson, "{\"MaxItems\":3.6,\"Ratio\":\"abc\",\"ShowIcon\":\"true\"}"));

        // A saved 3.6 for an int field becomes 4, which is rounded rather than truncated.
        Assert.Equal(4, cut.FindComponent<RadzenNumeric<int>>().Instance.Value);
        // "abc" cannot become a double, so Ratio falls to 0.0 rather than to its 1.5 default. The
        // string "true" is accepted as a bool.
        Assert.Equal(0.0, cut.FindComponent<RadzenNumeric<double>>().Instance.Value);
        Assert.True(cut.FindComponent<RadzenSwitch>().Instance.Value);
    }

    [Fact]
    public void Invalid_json_falls_back_to_defaults_and_no_parameters_shows_a_note()
    {
        // Unparseable ConfigJson is ignored, and Title shows its default.
        var cut = Render<WidgetConfigEditor>(p => p.Add(c => c.Widget, Widget()).Add(c => c.ConfigJson, "not json"));
        Assert.Equal("Default title", cut.FindComponent<RadzenTextBox>().Instance.Value);

        // No Parameters were set here, so the editor shows its note instead of inputs.
        var empty = Render<WidgetConfigEditor>(p => p.Add(c => c.Widget, new ModuleWidget { Id = "none" }));
        Assert.Contains("no configurable parameters", empty.Markup);
    }
}
