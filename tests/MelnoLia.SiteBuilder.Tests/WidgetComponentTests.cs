/*
 * Renders each built-in widget component in a bUnit context with a few parameters and checks the
 * markup it produces through CSS selectors, attributes and text. Each assertion renders a fresh
 * component, so no state is shared between the checks.
 */
using MelnoLia.SiteBuilder.Components.Widgets;

namespace MelnoLia.SiteBuilder.Tests;

public class WidgetComponentTests : BunitContext
{
    [Fact]
    public void Widgets_render_from_their_parameters()
    {
        // The Align value becomes a modifier class, so "center" must show up as
        // widget-text--center on the wrapper div.
        Assert.Equal("Hi", Render<TextWidget>(p => p.Add(w => w.Heading, "Hi").Add(w => w.Align, "center"))
            .Find("div.widget-text.widget-text--center h2").TextContent);
        var image = Render<ImageWidget>(p => p.Add(w => w.Src, "/a.png").Add(w => w.Fit, "contain").Add(w => w.Caption, "Cap"));
        Assert.Equal("/a.png", image.Find("img.widget-image__img--contain").GetAttribute("src"));
        Assert.Equal("Cap", image.Find("figcaption").TextContent);
        // With no Src, ImageWidget is expected to render a placeholder element instead of an img.
        Assert.NotNull(Render<ImageWidget>().Find(".widget-image__placeholder"));
        Assert.Equal("/go", Render<CtaWidget>(p => p.Add(w => w.ButtonUrl, "/go")).Find("a.widget-cta__btn").GetAttribute("href"));
        var hero = Render<HeroWidget>(p => p.Add(w => w.Title, "T").Add(w => w.BackgroundColor, "red").Add(w => w.Align, "left"));
        Assert.Equal("background:red", hero.Find("section.widget-hero--left").GetAttribute("style"));
        // FindAll is used because Find throws when nothing matches. An empty result shows that the
        // hero renders no CTA link when no CTA parameters are given.
        Assert.Empty(hero.FindAll("a.widget-hero__cta"));
        // The Html parameter must be emitted as markup rather than escaped text; otherwise no b
        // element would exist to find.
        Assert.Equal("x", Render<HtmlWidget>(p => p.Add(w => w.Html, "<b>x</b>")).Find(".widget-html b").TextContent);
        Assert.Contains("widget-spacer--divider", Render<SpacerWidget>(p => p.Add(w => w.Height, "lg").Add(w => w.ShowDivider, true))
            .Find(".widget-spacer--lg").ClassName);
        Assert.Contains("widget-btn-outline", Render<ButtonWidget>(p => p.Add(w => w.Variant, "outline")).Find("a").ClassName);
        Assert.Equal("/more", Render<CardWidget>(p => p.Add(w => w.LinkUrl, "/more").Add(w => w.LinkText, "More"))
            .Find("a").GetAttribute("href"));
        // The accent colour is mixed at 13% into transparent for the inner div's background, so
        // "tomato" yields the exact color-mix string.
        Assert.Contains("background:color-mix(in srgb, tomato 13%, transparent);",
            Render<CardWidget>(p => p.Add(w => w.AccentColor, "tomato")).Find(".widget-card div").GetAttribute("style"));
        Assert.Contains("4px dashed", Render<DividerWidget>(p => p.Add(w => w.Style, "dashed").Add(w => w.Thickness, "4"))
            .Find("hr").GetAttribute("style"));
        // Items is a JSON array string. The title of the single item is expected in the last
        // nested div under the features wrapper.
        Assert.Equal("Fast", Render<FeaturesWidget>(p => p.Add(w => w.Items, "[{\"icon\":\"speed\",\"title\":\"Fast\"}]"))
            .FindAll(".widget-features div div").Last().TextContent);
        // Images is a comma-separated string, and the space after the comma is part of the input.
        // Two entries must give two img elements.
        Assert.Equal(2, Render<GalleryWidget>(p => p.Add(w => w.Images, "/a.png, /b.png")).FindAll("img").Count);
        Assert.Equal("x", Render<RichTextWidget>(p => p.Add(w => w.Html, "<em>x</em>")).Find(".widget-richtext em").TextContent);
        Assert.Contains("Ann", Render<TestimonialWidget>(p => p.Add(w => w.Author, "Ann")).Markup);
        // A short youtu.be link is expected to be rewritten to the youtube.com/embed form, and
        // AutoPlay adds autoplay=1 as the query.
        Assert.Equal("https://www.youtube.com/embed/abc?autoplay=1",
            Render<VideoWidget>(p => p.Add(w => w.EmbedUrl, "https://youtu.be/abc").Add(w => w.AutoPlay, true)).Find("iframe").GetAttribute("src"));
    }
}
