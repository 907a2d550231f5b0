namespace MelnoLia.SiteBuilder.Models;

/// <summary>Entrada del payload de reorden enviado por el frontend al operar el drag-handle de una widget instance. El ORDEN en la lista es el orden final 0..n-1; el TabIndex indica la pestaña del host tabs que posee esa instance (-1 = ninguna).</summary>
public sealed record CanvasReorderEntry(string InstanceId, int TabIndex);
