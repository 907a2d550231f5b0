/*
 * Holds the inspector's editable style state: each parameter update parses StyleJson into an
 * immutable StyleModel, and every edit goes through SetStyle, which swaps in a new model and
 * pushes its JSON out through StyleChanged. Because OnParametersSet re-parses StyleJson each time,
 * the parent has to pass the emitted JSON back as StyleJson, or a later parameter update restores
 * the old style.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using Microsoft.AspNetCore.Components;
using MelnoLia.AMS.Models;

namespace MelnoLia.SiteBuilder.Components;

public partial class WidgetInspectorTabs : ComponentBase
{
    [Parameter, EditorRequired] public ModuleWidget Widget { get; set; } = null!;
    [Parameter] public string ConfigJson { get; set; } = "{}";
    [Parameter] public string StyleJson { get; set; } = "{}";
    [Parameter] public EventCallback<string> ConfigChanged { get; set; }
    [Parameter] public EventCallback<string> StyleChanged { get; set; }
    [Parameter] public EventCallback<int> WidthChanged { get; set; }
    [Parameter] public int GridW { get; set; } = 12;

    private Tab _tab = Tab.Content;
    private StyleModel _style = new();

    /// <summary>
    /// The leading blank entry equals StyleModel's default for the field, so choosing it sets the
    /// field back to its default value.
    /// </summary>
    private static readonly string[] _fontWeightOptions  = ["", "300", "400", "500", "600", "700", "900"];
    private static readonly string[] _textAlignOptions   = ["", "left", "center", "right", "justify"];
    private static readonly string[] _textColorPresets   = ["#ffffff", "#e5e7eb", "#9ca3af", "#111827", "#00BBFF"];
    private static readonly string[] _bgColorPresets     = ["transparent", "#ffffff", "#13131f", "#0f0f1a", "#00BBFF"];
    /// <summary>
    /// W counts columns out of 12, matching GridW's default, so 6 is labelled half and 3 a quarter.
    /// </summary>
    private static readonly (int W, string Label)[] _widthOptions =
        [(12, "Full"), (9, "¾"), (8, "⅔"), (6, "½"), (4, "⅓"), (3, "¼")];

    protected override void OnParametersSet()
    {
        // Any local edit not yet echoed back by the parent as StyleJson is overwritten here.
        _style = StyleModel.Parse(StyleJson);
    }

    /// <summary>
    /// The mutator returns a new record rather than changing the old one. The callback's task is
    /// not awaited, so this returns before the parent has handled the new JSON.
    /// </summary>
    private void SetStyle(Func<StyleModel, StyleModel> mutate)
    {
        _style = mutate(_style);
        _ = StyleChanged.InvokeAsync(_style.Serialize());
    }

    private enum Tab { Content, Style, Settings }

    private sealed record StyleModel(
        string MarginTop       = "",
        string MarginBottom    = "",
        string PaddingTop      = "",
        string PaddingBottom   = "",
        string FontSize        = "",
        string FontWeight      = "",
        string TextAlign       = "",
        string Color           = "",
        string BackgroundColor = "",
        bool   IsHidden        = false,
        string CustomCssClass  = "")
    {
        public static StyleModel Parse(string json)
        {
            // Blank input and "{}" skip parsing and yield all-default values.
            if (string.IsNullOrWhiteSpace(json) || json == "{}")
                return new StyleModel();
            try
            {
                // Malformed JSON throws here. A root that is not an object makes TryGetProperty
                // throw. Both cases fall to the catch and yield all-default values.
                var el = JsonDocument.Parse(json).RootElement;
                return new StyleModel(
                    MarginTop:        GetString(el, "marginTop"),
                    MarginBottom:     GetString(el, "marginBottom"),
                    PaddingTop:       GetString(el, "paddingTop"),
                    PaddingBottom:    GetString(el, "paddingBottom"),
                    FontSize:         GetString(el, "fontSize"),
                    FontWeight:       GetString(el, "fontWeight"),
                    TextAlign:        GetString(el, "textAlign"),
                    Color:            GetString(el, "color"),
                    BackgroundColor:  GetString(el, "backgroundColor"),
                    IsHidden:         GetBool(el, "isHidden"),
                    CustomCssClass:   GetString(el, "customCssClass"));
            }
            catch { return new StyleModel(); }
        }

        /// <summary>
        /// Every key is written even when empty or false, so the output always has all eleven
        /// properties and is never "{}".
        /// </summary>
        public string Serialize() =>
            JsonSerializer.Serialize(new Dictionary<string, object?>
            {
                ["marginTop"]       = MarginTop,
                ["marginBottom"]    = MarginBottom,
                ["paddingTop"]      = PaddingTop,
                ["paddingBottom"]   = PaddingBottom,
                ["fontSize"]        = FontSize,
                ["fontWeight"]      = FontWeight,
                ["textAlign"]       = TextAlign,
                ["color"]           = Color,
                ["backgroundColor"] = BackgroundColor,
                ["isHidden"]        = IsHidden,
                ["customCssClass"]  = CustomCssClass,
            });

        /// <summary>
        /// A missing key or a non-string value yields "", so a numeric fontSize such as 16 reads as
        /// empty.
        /// </summary>
        private static string GetString(JsonElement el, string key) =>
            el.TryGetProperty(key, out var v) && v.ValueKind == JsonValueKind.String
                ? v.GetString() ?? ""
                : "";

        /// <summary>
        /// Only a JSON true counts, so the string "true" or the number 1 reads as false.
        /// </summary>
        private static bool GetBool(JsonElement el, string key) =>
            el.TryGetProperty(key, out var v) && v.ValueKind == JsonValueKind.True;
    }
}
