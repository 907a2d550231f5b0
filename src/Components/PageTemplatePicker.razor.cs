namespace MelnoLia.SiteBuilder.Components;

using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using MelnoLia.SiteBuilder.Models;
using MelnoLia.SiteBuilder.Services;

// ═══════════════════════════════════════════════════════════════════
// PageTemplatePicker.razor.cs
// Code-behind for the page layout + template gallery dialog.
// OnConfirm carries (layout, template) code strings — the caller uses them to seed the new page.
// ═══════════════════════════════════════════════════════════════════

public partial class PageTemplatePicker : ComponentBase
{
    // ── Dependencies ──────────────────────────────────────────────
    // Injected API client for layout and template catalogs.
    [Inject] private ISiteBuilderApiClient ApiClient { get; set; } = default!;

    // ── Parameters ────────────────────────────────────────────────

    /// <summary>Layout code to pre-select when the dialog opens. Defaults to "single".</summary>
    [Parameter] public string InitialLayout { get; set; } = "single";

    /// <summary>Template code to highlight on open. Defaults to "blank".</summary>
    [Parameter] public string InitialTemplate { get; set; } = "blank";

    /// <summary>
    /// Fired when the editor clicks "Add Page".
    /// Carries (layout, template) so the caller can create the page and add blocks.
    /// </summary>
    [Parameter] public EventCallback<(string Layout, string Template)> OnConfirm { get; set; }

    /// <summary>Fired when the editor clicks Cancel.</summary>
    [Parameter] public EventCallback OnCancel { get; set; }

    // ── Private state ─────────────────────────────────────────────

    // True while catalog data is being fetched.
    private bool _loading = true;

    // Available layout options from the API.
    private List<LayoutDefinition> _layouts = [];

    // Available template options from the API.
    private List<PageTemplateDefinition> _templates = [];

    // Currently selected layout code; defaults to InitialLayout once layouts load.
    private string _selectedLayout = string.Empty;

    // Currently selected template code; defaults to InitialTemplate once templates load.
    private string _selectedTemplate = string.Empty;

    // ── Lifecycle ─────────────────────────────────────────────────

    // Fetch layouts and templates from the API when the dialog initialises.
    protected override async Task OnInitializedAsync()
    {
        var layoutsTask = ApiClient.GetLayoutsAsync();
        var templatesTask = ApiClient.GetPageTemplatesAsync();

        // Both requests are started before either is awaited, so they run concurrently; WhenAll
        // surfaces a failure from either one here.
        await Task.WhenAll(layoutsTask, templatesTask);

        // These tasks have already completed, so awaiting again only unwraps the results without a
        // second fetch.
        _layouts = await layoutsTask;
        _templates = await templatesTask;

        // Apply the initial selections, falling back to first available when the
        // caller-supplied code is not in the catalog.
        _selectedLayout = _layouts.Any(l => l.Code == InitialLayout)
            ? InitialLayout
            : _layouts.FirstOrDefault()?.Code ?? "single";

        // Falls back to the first template, then to "blank" when the catalog is empty, so the
        // confirmed template is never an empty string.
        _selectedTemplate = _templates.Any(t => t.Code == InitialTemplate)
            ? InitialTemplate
            : _templates.FirstOrDefault()?.Code ?? "blank";

        // Cleared only after both catalogs and both selections are set, so the markup never
        // renders cards or the buttons while the selections are still empty strings.
        _loading = false;
    }

    // ── Private methods ───────────────────────────────────────────

    // Passes the selected layout and template codes back to the caller.
    private async Task OnConfirmClicked()
    {
        // Sends the codes held at click time; a card click only changes local state, so nothing
        // reaches the caller before this.
        await OnConfirm.InvokeAsync((_selectedLayout, _selectedTemplate));
    }

    // Invokes OnCancel so the caller can react accordingly.
    private async Task OnCancelClicked()
    {
        // Only signals the caller; closing or discarding the dialog is left to whoever handles
        // OnCancel.
        await OnCancel.InvokeAsync();
    }
}
