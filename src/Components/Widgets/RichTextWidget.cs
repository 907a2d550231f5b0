/*
 * Renders the Html parameter as raw markup inside a padded text container.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace MelnoLia.SiteBuilder.Components.Widgets;

public class RichTextWidget : ComponentBase
{
    [Parameter] public string Html { get; set; } = "<p>Add your <strong>rich text</strong> content here.</p>";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "widget-richtext");
        builder.AddAttribute(2, "style", "padding: 1rem; color: var(--ss-text-primary, #fff); line-height: 1.7;");
        // Casting to MarkupString makes Blazor insert the string as HTML instead of encoding it as
        // text, so tags in Html become real elements.
        builder.AddContent(3, (MarkupString)Html);
        builder.CloseElement();
    }
}
