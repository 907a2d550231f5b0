/*
 * Packages the six built-in widgets as one application module with no dependencies, endpoints,
 * search provider or tests, and with initialize and dispose steps that do nothing. Each widget
 * entry pairs an Id and display metadata with its component type and a Parameters dictionary of
 * default values. In that dictionary an array lists the allowed choices, and in every entry here
 * the first choice equals the component's own property default. Category and Icon feed the
 * palette's grouping and icons, and ComponentType supplies the type reference that a drag reports.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MelnoLia.AMS.Interfaces;
using MelnoLia.AMS.Models;
using MelnoLia.SiteBuilder.Components.Widgets;

namespace MelnoLia.SiteBuilder.Modules;

/// <summary>
/// Built-in widget module — provides the standard set of content widgets
/// shipped with the Site Builder application.
/// </summary>
public class BuiltinWidgetsModule : IAppModule
{
    public string Name { get; set; } = "Built-in Widgets";
    /// <summary>
    /// Builds a new Version object on each read; the value itself is fixed.
    /// </summary>
    public Version Version => new(1, 0, 0);
    public string Description => "Built-in content widgets for the MelnoLia site builder.";
    public bool Enabled { get; set; } = true;
    public string Icon { get; set; } = "dashboard_customize";
    public List<string> Dependencies { get; } = new();
    public List<ModuleEndPoint> EndPoints { get; } = new();
    public IModuleSearchProvider? SearchProvider => null;
    public IModuleTest? Tests => null;

    /// <summary>
    /// Expression-bodied, so every read builds a new list of new ModuleWidget objects, and changes
    /// made to one read's objects are not seen by the next read. The HTML Block entry is the only
    /// one that sets RequiredRoles.
    /// </summary>
    public List<ModuleWidget> Widgets => new()
    {
        new ModuleWidget
        {
            // The Id becomes the drag reference only when ComponentType is null, and the palette
            // also uses it in each item's test id. The Hero parameter defaults for Subtitle and
            // CtaText are non-empty, while the component's own defaults for them are empty.
            Id = "builtin.hero",
            Title = "Hero",
            Description = "Full-width hero section with headline, subtitle and CTA button.",
            Category = "Content",
            Icon = "view_carousel",
            ComponentType = typeof(HeroWidget),
            Parameters = new()
            {
                ["Title"] = "Welcome to our site",
                ["Subtitle"] = "We build amazing things",
                ["CtaText"] = "Get Started",
                ["CtaUrl"] = "#",
                ["Align"] = new[] { "center", "left", "right" },
                ["BackgroundColor"] = ""
            }
        },
        new ModuleWidget
        {
            Id = "builtin.text",
            Title = "Text",
            Description = "Heading and body text block.",
            Category = "Content",
            Icon = "text_fields",
            ComponentType = typeof(TextWidget),
            Parameters = new()
            {
                ["Heading"] = "Section Heading",
                ["Body"] = "Your content here.",
                ["Align"] = new[] { "left", "center", "right" }
            }
        },
        new ModuleWidget
        {
            Id = "builtin.image",
            Title = "Image",
            Description = "Full-width image with optional caption.",
            Category = "Media",
            Icon = "image",
            ComponentType = typeof(ImageWidget),
            Parameters = new()
            {
                ["Src"] = "",
                ["Alt"] = "",
                ["Caption"] = "",
                ["Fit"] = new[] { "cover", "contain", "fill" }
            }
        },
        new ModuleWidget
        {
            Id = "builtin.cta",
            Title = "Call to Action",
            Description = "Prominent call-to-action strip with title, text and button.",
            Category = "Marketing",
            Icon = "ads_click",
            ComponentType = typeof(CtaWidget),
            Parameters = new()
            {
                ["Title"] = "Ready to get started?",
                ["Description"] = "Join thousands of users today.",
                ["ButtonText"] = "Get Started",
                ["ButtonUrl"] = "#",
                ["Align"] = new[] { "center", "left" }
            }
        },
        new ModuleWidget
        {
            Id = "builtin.html",
            Title = "HTML Block",
            Description = "Embed raw HTML markup. Restricted to admins.",
            Category = "Advanced",
            Icon = "code",
            ComponentType = typeof(HtmlWidget),
            RequiredRoles = "Admin,SuperAdmin",
            Parameters = new() { ["Html"] = "" }
        },
        new ModuleWidget
        {
            Id = "builtin.spacer",
            Title = "Spacer",
            Description = "Vertical spacing block with optional divider line.",
            Category = "Layout",
            Icon = "space_bar",
            ComponentType = typeof(SpacerWidget),
            Parameters = new()
            {
                ["Height"] = new[] { "md", "sm", "lg", "xl" },
                ["ShowDivider"] = false
            }
        },
    };

    /// <summary>
    /// Completes immediately, so the module needs no setup before its widgets are read, and no
    /// ordering with other modules.
    /// </summary>
    public Task InitializeAsync(ModuleContext context) => Task.CompletedTask;
    public Task DisposeAsync() => Task.CompletedTask;
}
