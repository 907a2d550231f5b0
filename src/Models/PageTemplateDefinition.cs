namespace MelnoLia.SiteBuilder.Models;

/// <summary>
/// Represents a page template.
/// Each template defines a layout and the region content types that should be
/// pre-populated when a new page is created with that template.
/// </summary>
/// <param name="Code">Unique identifier for this template.</param>
/// <param name="Label">Human-readable name shown in the template picker.</param>
/// <param name="Description">Brief description of what this template provides.</param>
/// <param name="Icon">Icon name used in the template picker.</param>
/// <param name="LayoutCode">The layout this template uses.</param>
/// <param name="Regions">Regions that should be pre-populated with content.</param>
public sealed record PageTemplateDefinition(
    string Code,
    string Label,
    string? Description,
    string? Icon,
    string LayoutCode,
    List<TemplateRegionDef> Regions);
