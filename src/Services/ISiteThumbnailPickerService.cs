using MelnoLia.SiteBuilder.Models;

namespace MelnoLia.SiteBuilder.Services;

/// <summary>
/// Chooses a thumbnail image for a site from the media library.
/// </summary>
public interface ISiteThumbnailPickerService
{
    /// <summary>Abre el DAM media-picker (FileList con filtro ImageFilter) y devuelve el asset elegido, o null si se cancela.</summary>
    Task<ThumbnailPickResult> PickAsync(Guid? currentAssetId, CancellationToken ct = default);
}
