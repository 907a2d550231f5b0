using System;

namespace MelnoLia.SiteBuilder.Models;

/// <summary>
/// Output of the template-thumbnail picker. Either a stock asset (with an Attribution row
/// the caller should persist) or a fallback URL (inline SVG data URL).
/// </summary>
/// <param name="AssetId">When set, the picker chose a stock photo; an Attribution row with this AssetId has been written and the caller should persist it alongside the theme.</param>
/// <param name="Url">Always set. Public URL of the chosen image — stock asset URL, or an inline SVG data URL for the fallback.</param>
public sealed record ThumbnailPickResult(Guid? AssetId, string Url);
