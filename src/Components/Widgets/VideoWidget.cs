/*
 * Renders an embedded video in an iframe held in a fixed-ratio box, or a dashed placeholder when
 * no URL is given. GetEmbedUrl rewrites YouTube watch links, youtu.be links and Vimeo page links
 * into their player URLs, and appends autoplay=1 when AutoPlay is set.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace MelnoLia.SiteBuilder.Components.Widgets;

public class VideoWidget : ComponentBase
{
    [Parameter] public string EmbedUrl { get; set; } = "";
    [Parameter] public string AspectRatio { get; set; } = "16:9"; // 16:9 | 4:3 | 1:1
    [Parameter] public bool AutoPlay { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // A padding-top percentage is relative to width, so it sets the box height: 9/16 is
        // 56.25%, 3/4 is 75% and 1:1 is 100%. Unknown ratios use 16:9.
        var paddingTop = AspectRatio switch { "4:3" => "75%", "1:1" => "100%", _ => "56.25%" };
        var embedUrl = GetEmbedUrl(EmbedUrl);

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "widget-video");
        builder.AddAttribute(2, "style", "padding: 0.5rem;");
        // The placeholder appears only when GetEmbedUrl returns blank, which happens for a null or
        // whitespace EmbedUrl.
        if (!string.IsNullOrWhiteSpace(embedUrl))
        {
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "style", "position:relative; padding-top:" + paddingTop + "; border-radius:8px; overflow:hidden; background:#000;");
            builder.OpenElement(5, "iframe");
            builder.AddAttribute(6, "src", embedUrl);
            builder.AddAttribute(7, "style", "position:absolute; inset:0; width:100%; height:100%; border:none;");
            builder.AddAttribute(8, "allow", "autoplay; encrypted-media; picture-in-picture");
            builder.AddAttribute(9, "allowfullscreen");
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            builder.AddMarkupContent(10, "<div style=\"display:flex; flex-direction:column; align-items:center; justify-content:center; min-height:120px; border-radius:8px; border:1px dashed var(--ss-border-subtle, rgba(255,255,255,0.1)); color:var(--ss-text-muted, #4b5563); gap:0.5rem;\"><span class=\"material-symbols-outlined\" style=\"font-size:32px;\">play_circle</span>\n            <span style=\"font-size:0.78rem;\">Enter a video URL in settings</span></div>");
        }
        builder.CloseElement();
    }

    private string GetEmbedUrl(string url)
    {
        if (string.IsNullOrWhiteSpace(url)) return "";
        if (url.Contains("youtube.com/watch?v="))
        {
            // Takes the text after the first "v=" up to any '&', so ".../watch?v=abc&t=10" gives
            // abc and the timestamp is dropped.
            var vid = url.Split("v=")[1].Split('&')[0];
            return $"https://www.youtube.com/embed/{vid}" + (AutoPlay ? "?autoplay=1" : "");
        }
        if (url.Contains("youtu.be/"))
        {
            // Takes the path after youtu.be/ and drops any query string, so "youtu.be/abc?t=5"
            // gives abc.
            var vid = url.Split("youtu.be/")[1].Split('?')[0];
            return $"https://www.youtube.com/embed/{vid}" + (AutoPlay ? "?autoplay=1" : "");
        }
        if (url.Contains("vimeo.com/"))
        {
            // Uses the last path segment after a trailing slash is removed, so "vimeo.com/12345/"
            // gives 12345.
            var parts = url.TrimEnd('/').Split('/');
            var vid = parts[^1];
            return $"https://player.vimeo.com/video/{vid}" + (AutoPlay ? "?autoplay=1" : "");
        }
        return url; // assume it's already an embed URL
    }
}
