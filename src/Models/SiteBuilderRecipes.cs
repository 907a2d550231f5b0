namespace MelnoLia.SiteBuilder.Models;

/// <summary>
/// Recipe DTO.
/// </summary>
public sealed record SiteBuilderRecipeDto(
    string Id,
    string Title,
    string Description,
    string Category,
    string Icon,
    string SuggestedTheme,
    SiteBuilderRecipePageDto[] DefaultPages,
    string[] Tags);

/// <summary>
/// A default page within a recipe.
/// </summary>
public sealed record SiteBuilderRecipePageDto(
    string Title,
    string Slug,
    string LayoutCode,
    bool IsHome);

/// <summary>
/// An additional page to create.
/// </summary>
public sealed record WizardAdditionalPage(string Title, string Slug, string LayoutCode = "single");
