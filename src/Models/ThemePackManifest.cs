using System.Collections.Generic;

namespace MelnoLia.SiteBuilder.Models;

/// <summary>
/// JSON shape of the <see cref="ThemePack.ManifestEntry"/> entry inside a theme pack.
/// </summary>
public sealed record ThemePackManifest(
    int Schema,
    string Name,
    string ThemeCode,
    string? Description,
    string Tier,
    Dictionary<string, string> Variables,
    bool HasCustomCss,
    List<ThemePackAssetRef> Assets,
    System.DateTime? ExportedAt = null,
    System.Guid? ExportedFromSiteId = null);

/// <summary>
/// One asset entry in the manifest; PackPath locates the file inside the pack, and Sha256 is its
/// content hash, carried alongside it for checking or matching the file.
/// </summary>
public sealed record ThemePackAssetRef(
    string PackPath,
    string Sha256,
    string ContentType,
    string OriginalFilename);
