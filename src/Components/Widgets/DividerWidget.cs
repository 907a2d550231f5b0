/*
 * Renders a horizontal rule whose top border takes its thickness, line style and colour from the
 * parameters.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace MelnoLia.SiteBuilder.Components.Widgets;

public class DividerWidget : ComponentBase
{
    [Parameter] public string Style { get; set; } = "solid"; // solid | dashed | dotted
    [Parameter] public string Color { get; set; } = "subtle"; // subtle | accent
    [Parameter] public string Thickness { get; set; } = "1";   // 1 | 2 | 4

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Any Color other than "accent" uses the subtle border variable.
        var color = Color == "accent" ? "var(--ss-accent-500, #00BBFF)" : "var(--ss-border-subtle, rgba(255,255,255,0.12))";
        // Only "2" and "4" map to their pixel widths; any other Thickness, such as "3", renders
        // 1px. Style is passed straight into the border shorthand without such mapping.
        var thickness = Thickness == "2" ? "2px" : Thickness == "4" ? "4px" : "1px";

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "widget-divider");
        builder.AddAttribute(2, "style", "padding: 0.75rem 1rem;");
        builder.OpenElement(3, "hr");
        builder.AddAttribute(4, "style", "border:none; border-top:" + thickness + " " + Style + " " + color + "; margin:0;");
        builder.CloseElement();
        builder.CloseElement();
    }
}
