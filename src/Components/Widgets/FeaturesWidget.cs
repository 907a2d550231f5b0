/*
 * Renders a titled grid of feature rows, each with an icon, a bold title and an optional
 * description. The rows come from Items, a JSON array string that ParseItems turns into
 * FeatureItem records on each render, so malformed JSON yields an empty grid instead of an
 * exception.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace MelnoLia.SiteBuilder.Components.Widgets;

public class FeaturesWidget : ComponentBase
{
    [Parameter] public string Title { get; set; } = "Why choose us";
    [Parameter] public string Columns { get; set; } = "2";
    [Parameter] public string Items { get; set; } = "[{\"icon\":\"check_circle\",\"title\":\"Easy to use\",\"desc\":\"Get started in minutes with no technical knowledge required.\"},{\"icon\":\"speed\",\"title\":\"Lightning fast\",\"desc\":\"Optimised for performance so your pages load instantly.\"},{\"icon\":\"lock\",\"title\":\"Secure\",\"desc\":\"Enterprise-grade security protecting your data always.\"},{\"icon\":\"support_agent\",\"title\":\"24/7 Support\",\"desc\":\"Our team is here whenever you need help.\"}]";

    private record FeatureItem(string Icon, string Title, string Desc);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Only "3" selects three columns; every other value, including "1" or "4", gives two.
        var columns = Columns == "3" ? "repeat(3, 1fr)" : "repeat(2, 1fr)";
        var items = ParseItems();

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "widget-features");
        builder.AddAttribute(2, "style", "padding: 1.5rem;");
        if (!string.IsNullOrWhiteSpace(Title))
        {
            builder.OpenElement(3, "h3");
            builder.AddAttribute(4, "style", "text-align:center; font-size:1.2rem; font-weight:700; color:var(--ss-text-primary, #fff); margin:0 0 1.25rem;");
            builder.AddContent(5, Title);
            builder.CloseElement();
        }
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "style", "display:grid; grid-template-columns:" + columns + "; gap:1rem;");
        foreach (var item in items)
        {
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "style", "display:flex; gap:0.75rem; align-items:flex-start;");
            builder.OpenElement(10, "span");
            builder.AddAttribute(11, "class", "material-symbols-outlined");
            builder.AddAttribute(12, "style", "font-size:20px; color:var(--ss-accent-500,#00BBFF); flex-shrink:0; margin-top:2px;");
            builder.AddContent(13, item.Icon);
            builder.CloseElement();
            builder.OpenElement(14, "div");
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "style", "font-size:0.88rem; font-weight:600; color:var(--ss-text-primary, #fff);");
            builder.AddContent(17, item.Title);
            builder.CloseElement();
            // The description block is skipped when desc is missing or blank, whereas the title
            // div is always emitted, even if it is empty.
            if (!string.IsNullOrWhiteSpace(item.Desc))
            {
                builder.OpenElement(18, "div");
                builder.AddAttribute(19, "style", "font-size:0.78rem; color:var(--ss-text-secondary, #9ca3af); margin-top:0.2rem; line-height:1.5;");
                builder.AddContent(20, item.Desc);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Reads each array element's icon, title and desc properties. A missing or null icon defaults
    /// to "check", and a missing title or desc defaults to an empty string. For example,
    /// [{"title":"Fast"}] yields one item with icon "check", title "Fast" and desc "". Any
    /// exception returns an empty list, such as a non-array root, a non-object element or a numeric
    /// title.
    /// </summary>
    private List<FeatureItem> ParseItems()
    {
        try
        {
            // A null Items is read as an empty array, and a JSON literal null deserialises to
            // null, which the trailing ?? turns into an empty list.
            var arr = JsonSerializer.Deserialize<List<JsonElement>>(Items ?? "[]");
            return arr?.Select(e => new FeatureItem(
                e.TryGetProperty("icon", out var i) ? i.GetString() ?? "check" : "check",
                e.TryGetProperty("title", out var t) ? t.GetString() ?? "" : "",
                e.TryGetProperty("desc", out var d) ? d.GetString() ?? "" : ""
            )).ToList() ?? new();
        }
        catch { return new(); }
    }
}
