/*
 * Renders a single link styled as a button inside a flex row. The Align, Variant and FullWidth
 * parameters are mapped to CSS values before the markup is emitted, and unrecognised Align or
 * Variant values fall back to left alignment and the primary class.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace MelnoLia.SiteBuilder.Components.Widgets;

public class ButtonWidget : ComponentBase
{
    [Parameter] public string ButtonText { get; set; } = "Click Here";
    [Parameter] public string ButtonUrl { get; set; } = "#";
    [Parameter] public string Variant { get; set; } = "primary";   // primary | outline | ghost
    [Parameter] public string Align { get; set; } = "center";      // left | center | right
    [Parameter] public bool FullWidth { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Align "center" maps to itself and "right" maps to flex-end; any other value, including
        // "left" or a misspelling, yields flex-start.
        var justify = Align switch { "center" => "center", "right" => "flex-end", _ => "flex-start" };
        var variantClass = Variant switch { "outline" => "widget-btn-outline", "ghost" => "widget-btn-ghost", _ => "widget-btn-primary" };
        var width = FullWidth ? "100%" : "auto";

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "widget-button");
        builder.AddAttribute(2, "style", "display:flex; justify-content:" + justify + "; padding: 1rem;");
        builder.OpenElement(3, "a");
        builder.AddAttribute(4, "href", ButtonUrl);
        builder.AddAttribute(5, "class", "widget-btn " + variantClass);
        builder.AddAttribute(6, "style", "width:" + width + "; display:inline-flex; align-items:center; justify-content:center; padding:0.6rem 1.5rem; border-radius:6px; font-weight:600; font-size:0.9rem; text-decoration:none; transition:opacity 0.15s;");
        // The inline onclick returns false, so clicking does not follow ButtonUrl, although href
        // is still rendered on the link.
        builder.AddAttribute(7, "onclick", "return false;");
        builder.AddContent(8, ButtonText);
        builder.CloseElement();
        builder.CloseElement();
    }
}
