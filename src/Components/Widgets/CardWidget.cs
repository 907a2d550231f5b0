/*
 * Renders a feature card whose icon tile, title, description and link each appear only when their
 * parameters are non-blank, so an empty string hides that part. One accent colour tints the icon
 * tile, the icon glyph and the link text; it is either AccentColor or a theme variable fallback.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace MelnoLia.SiteBuilder.Components.Widgets;

public class CardWidget : ComponentBase
{
    [Parameter] public string Icon { get; set; } = "star";
    [Parameter] public string Title { get; set; } = "Feature Title";
    [Parameter] public string Description { get; set; } = "Describe this feature or benefit in a few words.";
    [Parameter] public string AccentColor { get; set; } = "";
    [Parameter] public string LinkUrl { get; set; } = "";
    [Parameter] public string LinkText { get; set; } = "";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // A blank or whitespace AccentColor falls back to the theme's accent variable, with
        // #00BBFF used if that variable is undefined. The chosen value is inserted as is into
        // three style strings.
        var accent = string.IsNullOrWhiteSpace(AccentColor) ? "var(--ss-accent-500, #00BBFF)" : AccentColor;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "widget-card");
        builder.AddAttribute(2, "style", "padding: 1.5rem; border-radius: 10px; background: var(--ss-bg-elevated, #1e1e2e); border: 1px solid var(--ss-border-subtle, rgba(255,255,255,0.06));");
        if (!string.IsNullOrWhiteSpace(Icon))
        {
            builder.OpenElement(3, "div");
            // color-mix at 13% blends the accent with transparent, giving a faint tinted
            // background behind the icon.
            builder.AddAttribute(4, "style", "width:44px; height:44px; border-radius:10px; background:color-mix(in srgb, " + accent + " 13%, transparent); display:flex; align-items:center; justify-content:center; margin-bottom:0.75rem;");
            builder.OpenElement(5, "span");
            builder.AddAttribute(6, "class", "material-symbols-outlined");
            builder.AddAttribute(7, "style", "color:" + accent + "; font-size:22px;");
            // Icon text sits inside a material-symbols-outlined span, so the string is the glyph's
            // ligature name, such as the default star.
            builder.AddContent(8, Icon);
            builder.CloseElement();
            builder.CloseElement();
        }
        if (!string.IsNullOrWhiteSpace(Title))
        {
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "style", "font-size:1rem; font-weight:700; color:var(--ss-text-primary, #fff); margin-bottom:0.4rem;");
            builder.AddContent(11, Title);
            builder.CloseElement();
        }
        if (!string.IsNullOrWhiteSpace(Description))
        {
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "style", "font-size:0.85rem; color:var(--ss-text-secondary, #9ca3af); line-height:1.6;");
            builder.AddContent(14, Description);
            builder.CloseElement();
        }
        // The link needs both a URL and text, and with only one of them set no link is rendered.
        // Its inline onclick returns false, so clicking does not navigate.
        if (!string.IsNullOrWhiteSpace(LinkUrl) && !string.IsNullOrWhiteSpace(LinkText))
        {
            builder.OpenElement(15, "a");
            builder.AddAttribute(16, "href", LinkUrl);
            builder.AddAttribute(17, "style", "display:inline-flex; align-items:center; gap:0.25rem; margin-top:0.75rem; font-size:0.82rem; font-weight:600; color:" + accent + "; text-decoration:none;");
            builder.AddAttribute(18, "onclick", "return false;");
            builder.AddContent(19, LinkText);
            builder.AddContent(20, " ");
            builder.AddMarkupContent(21, "<span class=\"material-symbols-outlined\" style=\"font-size:14px;\">arrow_forward</span>");
            builder.CloseElement();
        }
        builder.CloseElement();
    }
}
