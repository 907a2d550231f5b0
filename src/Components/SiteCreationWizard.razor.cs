/*
 * Runs a multi-step wizard that gathers a site's name, handle and type, a theme with its
 * variables, and a first page's title, slug, layout and template, then creates the site in one API
 * call. On first render it fetches the four option catalogs together and preselects the first
 * entry of each. Handlers such as OnHandleInput and SelectTheme update the step fields, and
 * OnCreateClicked packs them into a WizardCreateSiteRequest. The new site's id goes to OnComplete,
 * while OnSkip lets the host leave without creating anything.
 */
using Microsoft.AspNetCore.Components;
using MelnoLia.SiteBuilder.Models;
using MelnoLia.SiteBuilder.Services;
using System.Text.RegularExpressions;

namespace MelnoLia.SiteBuilder.Components;

public partial class SiteCreationWizard : ComponentBase
{
    [Inject] private ISiteBuilderApiClient ApiClient { get; set; } = default!;
    [Parameter] public EventCallback<Guid> OnComplete { get; set; }
    [Parameter] public EventCallback OnSkip { get; set; }

    private int _step = 0;

    // Step 1 fields
    private string _siteName = string.Empty;
    private string _handle = string.Empty;
    private string _selectedTypeCode = string.Empty;
    private List<SiteTypeDefinition> _siteTypes = new();

    // Step 2 fields
    private string _selectedThemeCode = string.Empty;
    /// <summary>
    /// Stays "{}" when no theme is loaded or the chosen theme has no variables.
    /// </summary>
    private string _selectedThemeVarsJson = "{}";
    private List<BuiltinThemeDefinition> _themes = new();

    // Step 3 fields
    private string _firstPageTitle = "Home";
    private string _firstPageSlug = "home";
    /// <summary>
    /// These defaults are sent unchanged if their catalogs come back empty, because
    /// OnAfterRenderAsync only overrides them when a list has entries.
    /// </summary>
    private string _selectedLayoutCode = "single";
    private string _selectedTemplateCode = "blank";
    private List<LayoutDefinition> _layouts = new();
    private List<PageTemplateDefinition> _templates = new();

    private bool _creating;
    private string? _errorMessage;

    /// <summary>
    /// Runs only on the first render; all four requests start before any await so they run
    /// concurrently, and Result is read only after WhenAll has completed them.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!firstRender) return;

        var typesTask = ApiClient.GetSiteTypesAsync();
        var themesTask = ApiClient.GetBuiltinThemesAsync();
        var templatesTask = ApiClient.GetPageTemplatesAsync();
        var layoutsTask = ApiClient.GetLayoutsAsync();

        await Task.WhenAll(typesTask, themesTask, templatesTask, layoutsTask);

        _siteTypes = typesTask.Result;
        _themes = themesTask.Result;
        _templates = templatesTask.Result;
        _layouts = layoutsTask.Result;

        if (_siteTypes.Count > 0)
            _selectedTypeCode = _siteTypes[0].Code;

        if (_themes.Count > 0)
        {
            _selectedThemeCode = _themes[0].Code;
            _selectedThemeVarsJson = BuildVarsJson(_themes[0]);
        }

        if (_layouts.Count > 0)
            _selectedLayoutCode = _layouts[0].Code;

        if (_templates.Count > 0)
            _selectedTemplateCode = _templates[0].Code;

        // Fields changed after a render are not shown automatically, so a re-render is requested.
        StateHasChanged();
    }

    private bool CanAdvanceStep1 =>
        !string.IsNullOrWhiteSpace(_siteName) &&
        !string.IsNullOrWhiteSpace(_handle) &&
        !string.IsNullOrEmpty(_selectedTypeCode);

    private bool CanAdvanceStep3 =>
        !string.IsNullOrWhiteSpace(_firstPageTitle) &&
        !string.IsNullOrWhiteSpace(_firstPageSlug);

    private void OnHandleInput(ChangeEventArgs e)
    {
        var raw = e.Value?.ToString() ?? string.Empty;
        // Lowercases the input, turns every character outside a-z, 0-9 and hyphen into a hyphen,
        // then trims hyphens from both ends: "My Site!" becomes "my-site-" and then "my-site".
        // Runs are not merged, so "a  b" gives "a--b".
        _handle = Regex.Replace(raw.ToLowerInvariant(), "[^a-z0-9\\-]", "-").Trim('-');
    }

    private void SelectTheme(BuiltinThemeDefinition th)
    {
        _selectedThemeCode = th.Code;
        _selectedThemeVarsJson = BuildVarsJson(th);
    }

    private static string BuildVarsJson(BuiltinThemeDefinition th)
    {
        if (th.Variables.Count == 0) return "{}";
        return System.Text.Json.JsonSerializer.Serialize(th.Variables);
    }

    private void OnStepChange(int step)
    {
        _step = step;
    }

    private async Task OnCreateClicked()
    {
        _creating = true;
        _errorMessage = null;
        // Renders the busy state and the cleared error before the awaited call.
        StateHasChanged();

        try
        {
            var req = new WizardCreateSiteRequest(
                _siteName,
                _handle,
                _selectedTypeCode,
                _selectedThemeCode,
                _selectedThemeVarsJson,
                _firstPageTitle,
                _firstPageSlug,
                _selectedLayoutCode,
                _selectedTemplateCode
            );
            var siteId = await ApiClient.CreateSiteFromWizardAsync(req);
            // An exception from the OnComplete handler is also caught below and reported as a
            // creation failure.
            await OnComplete.InvokeAsync(siteId);
        }
        catch (Exception ex)
        {
            _errorMessage = "Failed to create site: " + ex.Message;
        }
        finally
        {
            // Clears the busy flag on both success and failure.
            _creating = false;
        }
    }

    private async Task OnSkipClicked()
    {
        await OnSkip.InvokeAsync();
    }
}
