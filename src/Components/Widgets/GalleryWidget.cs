/*
 * Renders a square-tiled image grid from the URLs listed in Images, or four placeholder tiles when
 * no URL is present. Columns and Gap style the real grid and the placeholder grid the same way.
 */
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace MelnoLia.SiteBuilder.Components.Widgets;

public class GalleryWidget : ComponentBase
{
    [Parameter] public string Images { get; set; } = "";
    [Parameter] public string Columns { get; set; } = "2";
    [Parameter] public string Gap { get; set; } = "6px";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Only "3" and "4" change the column count; any other value gives two columns.
        var cols = Columns switch { "3" => "repeat(3, 1fr)", "4" => "repeat(4, 1fr)", _ => "repeat(2, 1fr)" };
        // URLs may be separated by newlines or commas, and blank entries are dropped. For example,
        // "a.jpg, ,\nb.jpg" gives two URLs, a.jpg and b.jpg.
        var urls = (Images ?? "").Split(new[] { '\n', ',' }).Select(s => s.Trim()).Where(s => s.Length > 0).ToArray();

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "widget-gallery");
        builder.AddAttribute(2, "style", "padding: 0.5rem;");
        if (urls.Length > 0)
        {
            builder.OpenElement(3, "div");
            // Gap is copied as is into the style, so it needs to be a CSS length such as the
            // default 6px.
            builder.AddAttribute(4, "style", "display:grid; grid-template-columns:" + cols + "; gap:" + Gap + "; border-radius:8px; overflow:hidden;");
            foreach (var url in urls)
            {
                builder.OpenElement(5, "div");
                builder.AddAttribute(6, "style", "aspect-ratio:1; overflow:hidden; background:var(--ss-bg-elevated, #1e1e2e);");
                builder.OpenElement(7, "img");
                builder.AddAttribute(8, "src", url);
                builder.AddAttribute(9, "alt");
                builder.AddAttribute(10, "style", "width:100%; height:100%; object-fit:cover;");
                builder.AddAttribute(11, "loading", "lazy");
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "style", "display:grid; grid-template-columns:" + cols + "; gap:" + Gap + "; border-radius:8px; overflow:hidden;");
            // All four placeholder tiles share sequence number 14 inside the loop, which Blazor
            // permits because sequence numbers reflect source position rather than output
            // position.
            for (int i = 0; i < 4; i++)
            {
                builder.AddMarkupContent(14, "<div style=\"aspect-ratio:1; background:var(--ss-bg-elevated, #1e1e2e); border-radius:4px; display:flex; align-items:center; justify-content:center; color:var(--ss-text-muted, #4b5563);\"><span class=\"material-symbols-outlined\">image</span></div>");
            }
            builder.CloseElement();
        }
        builder.CloseElement();
    }
}
