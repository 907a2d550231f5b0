/*
 * Builds a form for editing a widget's configuration, with one input per entry in the widget's
 * parameter dictionary. On every parameter set it parses ConfigJson into the shared _current map.
 * It then makes one field per parameter, with the field's type taken from the default value and
 * its starting value taken from the JSON if present, else from the default. Rendering walks the
 * field list and picks a Radzen input for each field type. Each edit writes into both the field
 * and _current, and the whole map is re-serialized and sent through ConfigChanged, including JSON
 * keys that have no field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Radzen;
using Radzen.Blazor;
using MelnoLia.AMS.Models;

namespace MelnoLia.SiteBuilder.Components;

public class WidgetConfigEditor : ComponentBase
{
    // ── Parameters ────────────────────────────────────────────────────────

    [Parameter, EditorRequired]
    public ModuleWidget Widget { get; set; } = null!;

    /// <summary>
    /// Receives the full serialized map after every edit, never a single field's value; an empty
    /// map is sent as "{}".
    /// </summary>
    [Parameter]
    public EventCallback<string> ConfigChanged { get; set; }

    /// <summary>
    /// Re-read on every parameter set; blank, "{}" or unparsable text leaves every field at its
    /// parameter default.
    /// </summary>
    [Parameter]
    public string ConfigJson { get; set; } = "{}";

    // ── Known multiline key hints ──────────────────────────────────────────

    private static readonly HashSet<string> _multilineKeys =
        new(StringComparer.OrdinalIgnoreCase) { "html", "body", "content", "markdown", "text", "description" };

    // ── Field model ───────────────────────────────────────────────────────

    private sealed class FieldModel
    {
        public FieldModel(string key, string label, FieldType fieldType, object? currentValue, string[]? options)
        {
            Key = key;
            Label = label;
            FieldType = fieldType;
            CurrentValue = currentValue;
            Options = options;
        }

        public string Key { get; }
        public string Label { get; }
        public FieldType FieldType { get; }
        /// <summary>
        /// Settable so OnFieldChanged can update it in place; the next render then shows the edit
        /// without rebuilding the field list.
        /// </summary>
        public object? CurrentValue { get; set; }
        public string[]? Options { get; }
    }

    /// <summary>
    /// Decided by the runtime type of the parameter's default value, never by the type found in
    /// ConfigJson.
    /// </summary>
    private enum FieldType
    {
        String,
        MultilineString,
        Bool,
        Int,
        Double,
        Options,
    }

    // ── State ─────────────────────────────────────────────────────────────

    private List<FieldModel> _fields = new();
    /// <summary>
    /// Holds exactly the keys parsed from ConfigJson plus any edited ones. A field still showing
    /// its default is absent until edited, so its key is left out of the emitted JSON.
    /// </summary>
    private Dictionary<string, object?> _current = new();

    // ── Rendering ─────────────────────────────────────────────────────────

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Also reached before any non-null Widget has arrived, because the list starts empty.
        if (_fields.Count == 0)
        {
            builder.OpenComponent<RadzenText>(0);
            builder.AddComponentParameter(1, "TextStyle", TextStyle.Caption);
            builder.AddComponentParameter(2, "Style", "color: var(--ss-text-muted); padding: 0.5rem 0;");
            builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(content =>
                content.AddContent(4, "This widget has no configurable parameters.")));
            builder.CloseComponent();
            return;
        }

        builder.OpenComponent<RadzenStack>(5);
        builder.AddComponentParameter(6, "Gap", "0.75rem");
        builder.AddComponentParameter(7, "ChildContent", (RenderFragment)(content =>
        {
            foreach (var field in _fields)
            {
                // The sequence numbers 8–11 repeat on each loop pass; the renderer matches these
                // wrappers by position since no key is given.
                content.OpenElement(8, "div");

                content.OpenComponent<RadzenLabel>(9);
                content.AddComponentParameter(10, "Text", field.Label);
                content.AddComponentParameter(11, "Style", "display:block; font-size:0.78rem; color:var(--ss-text-secondary); margin-bottom:0.2rem;");
                content.CloseComponent();

                RenderInput(content, field);

                content.CloseElement();
            }
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Value is passed as object, so the runtime type of CurrentValue must match each component's
    /// generic type. Options and text fields get strings from OnParametersSet.
    /// </summary>
    private void RenderInput(RenderTreeBuilder builder, FieldModel field)
    {
        switch (field.FieldType)
        {
            case FieldType.Bool:
                builder.OpenComponent<RadzenSwitch>(12);
                // Bool, Int and Double fields always hold a value of that exact type because
                // ToTyped is applied when the field is built, so each Value matches its component.
                builder.AddComponentParameter(13, "Value", field.CurrentValue);
                builder.AddComponentParameter(14, "ValueChanged",
                    EventCallback.Factory.Create<bool>(this, v => OnFieldChanged(field, v)));
                builder.AddComponentParameter(15, "data-testid", $"cfg-{field.Key}-switch");
                builder.CloseComponent();
                break;

            case FieldType.Int:
                builder.OpenComponent<RadzenNumeric<int>>(16);
                builder.AddComponentParameter(17, "Value", field.CurrentValue);
                builder.AddComponentParameter(18, "ValueChanged",
                    EventCallback.Factory.Create<int>(this, v => OnFieldChanged(field, v)));
                builder.AddComponentParameter(19, "Style", "width:100%;");
                builder.AddComponentParameter(20, "data-testid", $"cfg-{field.Key}-int");
                builder.CloseComponent();
                break;

            case FieldType.Double:
                builder.OpenComponent<RadzenNumeric<double>>(21);
                builder.AddComponentParameter(22, "Value", field.CurrentValue);
                builder.AddComponentParameter(23, "ValueChanged",
                    EventCallback.Factory.Create<double>(this, v => OnFieldChanged(field, v)));
                builder.AddComponentParameter(24, "Style", "width:100%;");
                builder.AddComponentParameter(25, "data-testid", $"cfg-{field.Key}-double");
                builder.CloseComponent();
                break;

            // Value may be a string from the JSON that is not among the listed options.
            case FieldType.Options:
                builder.OpenComponent<RadzenDropDown<string>>(26);
                builder.AddComponentParameter(27, "Value", field.CurrentValue);
                builder.AddComponentParameter(28, "ValueChanged",
                    EventCallback.Factory.Create<string>(this, v => OnFieldChanged(field, v)));
                builder.AddComponentParameter(29, "Data", field.Options);
                builder.AddComponentParameter(30, "Style", "width:100%;");
                builder.AddComponentParameter(31, "data-testid", $"cfg-{field.Key}-dropdown");
                builder.CloseComponent();
                break;

            case FieldType.MultilineString:
                builder.OpenComponent<RadzenTextArea>(32);
                builder.AddComponentParameter(33, "Value", field.CurrentValue);
                builder.AddComponentParameter(34, "ValueChanged",
                    EventCallback.Factory.Create<string>(this, v => OnFieldChanged(field, v)));
                builder.AddComponentParameter(35, "Style", "width:100%; font-family: monospace; font-size: 0.82rem;");
                builder.AddComponentParameter(36, "Rows", 8);
                builder.AddComponentParameter(37, "data-testid", $"cfg-{field.Key}-textarea");
                builder.CloseComponent();
                break;

            // Covers FieldType.String only, because MultilineString has its own branch.
            default:
                builder.OpenComponent<RadzenTextBox>(38);
                builder.AddComponentParameter(39, "Value", field.CurrentValue);
                builder.AddComponentParameter(40, "ValueChanged",
                    EventCallback.Factory.Create<string>(this, v => OnFieldChanged(field, v)));
                builder.AddComponentParameter(41, "Style", "width:100%;");
                builder.AddComponentParameter(42, "data-testid", $"cfg-{field.Key}-text");
                builder.CloseComponent();
                break;
        }
    }

    // ── Parameters change ─────────────────────────────────────────────────

    protected override void OnParametersSet()
    {
        // Leaves the previously built fields and _current untouched.
        if (Widget == null)
            return;

        // Replaces any locally edited map. If the parent does not pass back the JSON it received,
        // those edits vanish on the next parameter set.
        _current = ParseJson(ConfigJson);

        _fields = (Widget.Parameters ?? new Dictionary<string, object?>())
            .Select(kv =>
            {
                var label = ToLabel(kv.Key);
                var defaultVal = kv.Value;
                // A JSON value takes priority. With default false and JSON {"show":true}, the
                // switch starts on.
                var current = _current.TryGetValue(kv.Key, out var cv) ? cv : defaultVal;

                // Mismatched JSON values are converted to the default's type. With default 5 and
                // JSON 5.5, ToTyped<int> goes through Convert.ChangeType and yields 6. With JSON
                // "abc", it falls back to 0.
                return defaultVal switch
                {
                    bool b =>
                        new FieldModel(kv.Key, label, FieldType.Bool, ToTyped<bool>(current, false), null),
                    int i =>
                        new FieldModel(kv.Key, label, FieldType.Int, ToTyped<int>(current, 0), null),
                    double d =>
                        new FieldModel(kv.Key, label, FieldType.Double, ToTyped<double>(current, 0.0), null),
                    string[] arr =>
                        new FieldModel(kv.Key, label, FieldType.Options, (current as string) ?? arr.FirstOrDefault() ?? string.Empty, arr),
                    // string and everything else
                    _ =>
                        new FieldModel(
                            kv.Key, label,
                            IsMultilineKey(kv.Key) ? FieldType.MultilineString : FieldType.String,
                            current?.ToString() ?? string.Empty, null),
                };
            })
            .ToList();
    }

    // ── Field changed ─────────────────────────────────────────────────────

    private void OnFieldChanged(FieldModel field, object? newValue)
    {
        // Both writes are needed: the field drives what is rendered, and _current drives what is
        // serialized.
        field.CurrentValue = newValue;
        _current[field.Key] = newValue;
        var updatedJson = SerializeToJson(_current);
        // Not awaited, so the parent's handler runs without this method waiting on it, and a
        // failure in the returned task is not observed here.
        _ = ConfigChanged.InvokeAsync(updatedJson);
    }

    // ── JSON helpers ──────────────────────────────────────────────────────

    private static Dictionary<string, object?> ParseJson(string? json)
    {
        // Takes a shortcut for the common empty case and avoids the parse.
        if (string.IsNullOrWhiteSpace(json) || json == "{}")
            return new Dictionary<string, object?>();
        try
        {
            using var doc = JsonDocument.Parse(json);
            var dict = new Dictionary<string, object?>();
            foreach (var prop in doc.RootElement.EnumerateObject())
            {
                // Numbers that fit in an int become int, and all others become double; 3.5 and
                // 3000000000 both become double. Objects, arrays and null are stored as their raw
                // JSON text, so null becomes the string "null".
                dict[prop.Name] = prop.Value.ValueKind switch
                {
                    JsonValueKind.True  => true,
                    JsonValueKind.False => false,
                    JsonValueKind.Number =>
                        prop.Value.TryGetInt32(out var i) ? (object?)i : prop.Value.GetDouble(),
                    JsonValueKind.String => prop.Value.GetString() ?? string.Empty,
                    _ => prop.Value.GetRawText(),
                };
            }
            return dict;
        }
        catch
        {
            // Malformed JSON, or a root that is not an object (which makes EnumerateObject throw),
            // gives an empty map rather than an exception.
            return new Dictionary<string, object?>();
        }
    }

    private static string SerializeToJson(Dictionary<string, object?> dict)
    {
        // Returns the same "{}" that ParseJson treats as empty.
        if (dict.Count == 0) return "{}";
        // Each value is written by its runtime type, so bool, int, double and string come out as
        // JSON primitives.
        return JsonSerializer.Serialize(dict);
    }

    private static T ToTyped<T>(object? value, T fallback)
    {
        // Handles values that already have the right type, such as an int from ParseJson read by
        // an Int field.
        if (value is T typed) return typed;
        // Handles strings such as "true" or "42". A null value, or text that cannot convert,
        // throws here and yields the fallback.
        try { return (T)Convert.ChangeType(value!, typeof(T)); }
        catch { return fallback; }
    }

    private static string ToLabel(string key)
    {
        // Needs a non-empty key, because key[0] is read directly. "maxItems" becomes "MaxItems",
        // then " Max Items", and is trimmed to "Max Items". Each capital gets its own space, so
        // "showHTML" becomes "Show H T M L".
        var formatted = char.ToUpper(key[0]) + key[1..];
        return System.Text.RegularExpressions.Regex.Replace(formatted, "([A-Z])", " $1").Trim();
    }

    /// <summary>
    /// Matching ignores case, so "HTML" and "Content" also get a text area.
    /// </summary>
    private static bool IsMultilineKey(string key) => _multilineKeys.Contains(key);
}
