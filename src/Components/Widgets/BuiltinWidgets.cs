/*
 * Defines six page widgets as components that write their markup directly in BuildRenderTree from
 * string and bool parameters. Each one emits a single root element. Most build that root's class
 * from a base name plus a modifier taken straight from a parameter, such as Align or Height.
 * Optional parts are skipped when their parameter is null or empty, and the property initializers
 * supply the values used when a parameter isn't passed.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace MelnoLia.SiteBuilder.Components.Widgets;

// ---------------------------------------------------------------------------
// Text Widget — renders a heading + body text block
// ---------------------------------------------------------------------------
/// <summary>
/// Simple text block widget with optional heading.
/// </summary>
public class TextWidget : ComponentBase
{
    [Parameter] public string Heading { get; set; } = "Section Heading";
    [Parameter] public string Body { get; set; } = "Your content here.";
    /// <summary>
    /// Concatenated into the class name without checks, so "center" produces widget-text--center.
    /// </summary>
    [Parameter] public string Align { get; set; } = "left";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "widget-text widget-text--" + Align);
        // An empty Heading drops the h2 entirely; with Body also empty, only the bare div is
        // rendered.
        if (!string.IsNullOrEmpty(Heading))
        {
            builder.OpenElement(2, "h2");
            builder.AddAttribute(3, "class", "widget-text__heading");
            builder.AddContent(4, Heading);
            builder.CloseElement();
        }
        if (!string.IsNullOrEmpty(Body))
        {
            builder.OpenElement(5, "p");
            builder.AddAttribute(6, "class", "widget-text__body");
            builder.AddContent(7, Body);
            builder.CloseElement();
        }
        builder.CloseElement();
    }
}

// ---------------------------------------------------------------------------
// Image Widget — renders a single image (src URL or placeholder)
// ---------------------------------------------------------------------------
/// <summary>
/// Full-width image widget. Shows a placeholder block when no src is set.
/// </summary>
public class ImageWidget : ComponentBase
{
    [Parameter] public string Src { get; set; } = "";
    [Parameter] public string Alt { get; set; } = "";
    [Parameter] public string Caption { get; set; } = "";
    /// <summary>
    /// Affects only the img class, so it has no effect while the placeholder is shown.
    /// </summary>
    [Parameter] public string Fit { get; set; } = "cover"; // cover | contain | fill

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "figure");
        builder.AddAttribute(1, "class", "widget-image");
        // An empty Src renders the fixed placeholder markup instead of an img element.
        if (!string.IsNullOrEmpty(Src))
        {
            builder.OpenElement(2, "img");
            builder.AddAttribute(3, "class", "widget-image__img widget-image__img--" + Fit);
            builder.AddAttribute(4, "src", Src);
            builder.AddAttribute(5, "alt", Alt);
            builder.CloseElement();
        }
        else
        {
            // Constant markup, hidden from assistive technology through aria-hidden.
            builder.AddMarkupContent(6, "<div class=\"widget-image__placeholder\" aria-hidden=\"true\"><span class=\"widget-image__placeholder-icon\">image</span></div>");
        }
        // The caption is independent of Src, so a placeholder can still carry a caption.
        if (!string.IsNullOrEmpty(Caption))
        {
            builder.OpenElement(7, "figcaption");
            builder.AddAttribute(8, "class", "widget-image__caption");
            builder.AddContent(9, Caption);
            builder.CloseElement();
        }
        builder.CloseElement();
    }
}

// ---------------------------------------------------------------------------
// CTA Widget — call-to-action banner
// ---------------------------------------------------------------------------
/// <summary>
/// Call-to-action section with heading, body text and a button.
/// </summary>
public class CtaWidget : ComponentBase
{
    [Parameter] public string Title { get; set; } = "Ready to get started?";
    [Parameter] public string Description { get; set; } = "Join thousands of users today.";
    [Parameter] public string ButtonText { get; set; } = "Get Started";
    [Parameter] public string ButtonUrl { get; set; } = "#";
    /// <summary>
    /// Concatenated into the section's class the same way Align is in TextWidget.
    /// </summary>
    [Parameter] public string Align { get; set; } = "center"; // left | center

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "widget-cta widget-cta--" + Align);
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "widget-cta__inner");
        if (!string.IsNullOrEmpty(Title))
        {
            builder.OpenElement(4, "h2");
            builder.AddAttribute(5, "class", "widget-cta__title");
            builder.AddContent(6, Title);
            builder.CloseElement();
        }
        if (!string.IsNullOrEmpty(Description))
        {
            builder.OpenElement(7, "p");
            builder.AddAttribute(8, "class", "widget-cta__desc");
            builder.AddContent(9, Description);
            builder.CloseElement();
        }
        // The link appears only when ButtonText is non-empty; a ButtonUrl without text renders
        // nothing.
        if (!string.IsNullOrEmpty(ButtonText))
        {
            builder.OpenElement(10, "a");
            builder.AddAttribute(11, "class", "widget-cta__btn");
            // ButtonUrl is used as the href exactly as given; the default "#" links to the current
            // page.
            builder.AddAttribute(12, "href", ButtonUrl);
            builder.AddContent(13, ButtonText);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
    }
}

// ---------------------------------------------------------------------------
// Hero Widget — full-width hero with headline, subtitle and CTA
// ---------------------------------------------------------------------------
/// <summary>
/// Hero section widget with headline, subtitle and optional CTA button.
/// </summary>
public class HeroWidget : ComponentBase
{
    [Parameter] public string Title { get; set; } = "Welcome to our site";
    [Parameter] public string Subtitle { get; set; } = "";
    [Parameter] public string CtaText { get; set; } = "";
    [Parameter] public string CtaUrl { get; set; } = "#";
    [Parameter] public string Align { get; set; } = "center"; // left | center | right
    /// <summary>
    /// Inserted verbatim into the inline style through _bgStyle.
    /// </summary>
    [Parameter] public string BackgroundColor { get; set; } = "";

    /// <summary>
    /// Recomputed on each access; "#fff" gives "background:#fff", and an empty color gives an empty
    /// style value.
    /// </summary>
    private string _bgStyle => !string.IsNullOrEmpty(BackgroundColor)
        ? "background:" + BackgroundColor
        : string.Empty;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "widget-hero widget-hero--" + Align);
        builder.AddAttribute(2, "style", _bgStyle);
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "widget-hero__inner");
        // Unlike the other parts, the h1 is always rendered, even when Title is empty.
        builder.OpenElement(5, "h1");
        builder.AddAttribute(6, "class", "widget-hero__title");
        builder.AddContent(7, Title);
        builder.CloseElement();
        if (!string.IsNullOrEmpty(Subtitle))
        {
            builder.OpenElement(8, "p");
            builder.AddAttribute(9, "class", "widget-hero__subtitle");
            builder.AddContent(10, Subtitle);
            builder.CloseElement();
        }
        // The link depends only on CtaText; CtaUrl alone does not produce it.
        if (!string.IsNullOrEmpty(CtaText))
        {
            builder.OpenElement(11, "a");
            builder.AddAttribute(12, "class", "widget-hero__cta");
            builder.AddAttribute(13, "href", CtaUrl);
            builder.AddContent(14, CtaText);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
    }
}

// ---------------------------------------------------------------------------
// Html Widget — renders raw HTML (admin / trusted use only)
// ---------------------------------------------------------------------------
/// <summary>
/// Renders raw HTML markup. For trusted or authenticated use only.
/// </summary>
public class HtmlWidget : ComponentBase
{
    [Parameter] public string Html { get; set; } = "";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "widget-html");
        // Wrapping in MarkupString makes the renderer insert Html as markup instead of encoding it
        // as text.
        builder.AddContent(2, new MarkupString(Html));
        builder.CloseElement();
    }
}

// ---------------------------------------------------------------------------
// Spacer Widget — invisible vertical spacer
// ---------------------------------------------------------------------------
/// <summary>
/// Vertical spacer that adds whitespace between widgets. Optionally shows a divider line.
/// </summary>
public class SpacerWidget : ComponentBase
{
    [Parameter] public string Height { get; set; } = "md"; // sm | md | lg | xl
    [Parameter] public bool ShowDivider { get; set; } = false;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        // Height "lg" with ShowDivider true gives "widget-spacer widget-spacer--lg
        // widget-spacer--divider". The div has no children, so all spacing comes from these
        // classes.
        builder.AddAttribute(1, "class", "widget-spacer widget-spacer--" + Height + " " + (ShowDivider ? "widget-spacer--divider" : ""));
        builder.AddAttribute(2, "aria-hidden", "true");
        builder.CloseElement();
    }
}
