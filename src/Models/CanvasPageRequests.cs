namespace MelnoLia.SiteBuilder.Models;

/// <summary>
/// LayoutCode falls back to "single" when the caller omits it.
/// </summary>
public sealed record CreateCanvasPageRequest(
    Guid SiteId,
    string Title,
    string Slug,
    string LayoutCode = "single");

/// <summary>
/// Holds only Title and Slug; the page and its site are identified outside this record.
/// </summary>
public sealed record RenameCanvasPageRequest(
    string Title,
    string Slug);

/// <summary>
/// A widget instance read back from the service, with its ConfigJson.
/// </summary>
public sealed record CanvasWidgetInstance(
    Guid Id,
    Guid RegionId,
    string WidgetTypeRef,
    string ConfigJson,
    int TabIndex,
    string StyleJson = "{}",
    int GridX = 0,
    int GridW = 12,
    int GridH = 3);

/// <summary>
/// An instance dropped on a region. GridX/GridW/GridH place it on the
/// region's grid; the default size is 12x3.
/// </summary>
public sealed record CreateCanvasWidgetInstanceRequest(
    Guid RegionId,
    string WidgetTypeRef,
    string ConfigJson = "{}",
    int TabIndex = 0,
    string StyleJson = "{}",
    int GridX = 0,
    int GridW = 12,
    int GridH = 3);

/// <summary>
/// Carries no Id or RegionId, so an update cannot move an instance to another region. Omitted
/// fields fall back to the defaults, so a partial update resets styling, tab order and placement to
/// "{}", 0 and 12x3.
/// </summary>
public sealed record UpdateCanvasWidgetInstanceRequest(
    string WidgetTypeRef,
    string ConfigJson = "{}",
    int TabIndex = 0,
    string StyleJson = "{}",
    int GridX = 0,
    int GridW = 12,
    int GridH = 3);
