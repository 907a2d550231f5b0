// Stand-in for the host's media-library picker dialog: it answers with the picker's fallback form,
// a generated inline SVG and no asset id.
using MelnoLia.SiteBuilder.Models;
using MelnoLia.SiteBuilder.Services;

namespace SiteBuilder.Backend;

public sealed class ThumbnailPickerService : ISiteThumbnailPickerService
{
    public Task<ThumbnailPickResult> PickAsync(Guid? currentAssetId, CancellationToken ct = default)
    {
        var hue = Random.Shared.Next(360);
        var svg = "<svg xmlns='http://www.w3.org/2000/svg' width='320' height='180'>"
                + $"<rect width='320' height='180' fill='hsl({hue},60%,45%)'/>"
                + $"<circle cx='250' cy='60' r='30' fill='hsl({(hue + 40) % 360},80%,70%)'/></svg>";
        return Task.FromResult(new ThumbnailPickResult(null, "data:image/svg+xml," + Uri.EscapeDataString(svg)));
    }
}
