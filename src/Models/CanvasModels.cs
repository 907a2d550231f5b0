/*
 * Positional records for canvas pages: a summary, a detail that adds regions and SEO fields, and
 * an update request.
 */
namespace MelnoLia.SiteBuilder.Models;

public sealed record CanvasPageSummary(
	Guid Id,
	string Title,
	string Slug,
	string LayoutCode,
	string? ThumbnailUrl = null,
	string? Status = null);

public sealed record CanvasRegion(
	Guid Id,
	string Name,
	int TabIndex,
	string? ContentType,
	string? WidgetTypeRef);

/// <summary>
/// Record equality compares Regions by list reference, so two details with equal but separate
/// region lists are unequal.
/// </summary>
public sealed record CanvasPageDetail(
	Guid Id,
	string Title,
	string Slug,
	string LayoutCode,
	List<CanvasRegion> Regions,
	string? SeoTitle = null,
	string? SeoDescription = null,
	string? OgImage = null,
	Guid? ThumbnailAssetId = null,
	string? ThumbnailUrl = null,
	string? Status = null);

/// <summary>
/// Holds no Id, layout code or regions, only title, slug, SEO and thumbnail values.
/// </summary>
public sealed record UpdateCanvasPageRequest(
	string Title,
	string Slug,
	string? SeoTitle,
	string? SeoDescription,
	string? OgImage,
	Guid? ThumbnailAssetId = null,
	string? ThumbnailUrl = null);
