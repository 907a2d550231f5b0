/*
 * Renders a quote card: the quote wrapped in quotation marks, then an author row. The row holds an
 * avatar image or, when AvatarUrl is blank, a tinted circle with a person icon. The author's name
 * always appears, and the role line appears only when Role is non-blank.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace MelnoLia.SiteBuilder.Components.Widgets;

public class TestimonialWidget : ComponentBase
{
    [Parameter] public string Quote { get; set; } = "This product changed the way we work. Highly recommended!";
    [Parameter] public string Author { get; set; } = "Jane Smith";
    [Parameter] public string Role { get; set; } = "CEO, Acme Corp";
    [Parameter] public string AvatarUrl { get; set; } = "";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "widget-testimonial");
        builder.AddAttribute(2, "style", "padding: 1.5rem; border-radius: 10px; background: var(--ss-bg-elevated, #1e1e2e); border-left: 3px solid var(--ss-accent-500, #00BBFF);");
        builder.OpenElement(3, "p");
        builder.AddAttribute(4, "style", "font-size:1rem; color:var(--ss-text-primary, #fff); line-height:1.7; margin:0 0 1rem; font-style:italic;");
        // The quotation marks are emitted as separate text frames around Quote, so they appear
        // even when Quote is empty.
        builder.AddContent(5, "\"");
        builder.AddContent(6, Quote);
        builder.AddContent(7, "\"");
        builder.CloseElement();
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "style", "display:flex; align-items:center; gap:0.75rem;");
        if (!string.IsNullOrWhiteSpace(AvatarUrl))
        {
            builder.OpenElement(10, "img");
            builder.AddAttribute(11, "src", AvatarUrl);
            // The author's name doubles as the image alt text.
            builder.AddAttribute(12, "alt", Author);
            builder.AddAttribute(13, "style", "width:36px; height:36px; border-radius:50%; object-fit:cover;");
            builder.CloseElement();
        }
        else
        {
            // The placeholder is the same 36px circle as the image, with the accent colour mixed
            // at 13% for its background.
            builder.AddMarkupContent(14, "<div style=\"width:36px; height:36px; border-radius:50%; background:color-mix(in srgb, var(--ss-accent-500,#00BBFF) 13%, transparent); display:flex; align-items:center; justify-content:center; color:var(--ss-accent-500,#00BBFF);\"><span class=\"material-symbols-outlined\" style=\"font-size:18px;\">person</span></div>");
        }
        // This wrapper stacks the name above the role, beside the avatar in the flex row.
        builder.OpenElement(15, "div");
        builder.OpenElement(16, "div");
        builder.AddAttribute(17, "style", "font-size:0.85rem; font-weight:600; color:var(--ss-text-primary, #fff);");
        builder.AddContent(18, Author);
        builder.CloseElement();
        // A blank Role removes its line, so the author name sits alone beside the avatar.
        if (!string.IsNullOrWhiteSpace(Role))
        {
            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "style", "font-size:0.75rem; color:var(--ss-text-muted, #4b5563);");
            builder.AddContent(21, Role);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }
}
