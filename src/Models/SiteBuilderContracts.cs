namespace MelnoLia.SiteBuilder.Models;

/// <summary>
/// Définit une région widget dans un layout de page.
/// </summary>
public sealed record TemplateRegionDef(string Name, string WidgetTypeRef);

/// <summary>
/// Définition d'un layout de page avec ses régions.
/// </summary>
public sealed record LayoutDefinition(string Code, string Label, string Description, List<LayoutRegionDef> Regions);
