namespace MelnoLia.SiteBuilder.Models;

/// <summary>Grid placement for one widget instance on the canvas.</summary>
public sealed record CanvasGridEntry(string InstanceId, int GridX, int GridY, int GridW, int GridH);
