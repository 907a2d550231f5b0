/*
 * Hosts the site builder page. It renders a toolbar, a widget palette, an iframe preview of the
 * selected page, an inspector panel and a site-properties drawer, and keeps each loaded region's
 * widget records in _instances, keyed by region id. Page and widget changes go through Api. The
 * local copies are updated when the call succeeds, or at once for config, style, width and inline
 * edits, and RefreshCanvasAsync then reloads the iframe's HTML. The iframe script reports drops,
 * selections, inline edits, moves and copy, paste, delete, undo and redo requests through the
 * [JSInvokable] methods. Adds, deletes and moves record inverse operations that UndoAsync and
 * RedoAsync replay through the same internal helpers. The script module is imported on the first
 * render, and the iframe bridge is bound afterwards, once for each loaded page.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;
using MelnoLia.AMS.Models;
using MelnoLia.AMS.Services;
using MelnoLia.SiteBuilder.Components;
using MelnoLia.SiteBuilder.Models;
using MelnoLia.SiteBuilder.Services;
using System.Text.Json.Nodes;

namespace MelnoLia.SiteBuilder.Pages;

/// <summary>
/// Only authenticated users reach this page. The route constraint matches only a GUID site id, so
/// any other value does not resolve to it.
/// </summary>
[Authorize]
[Route("/cms/sites/{SiteId:guid}/builder")]
public class SiteBuilderCanvas : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Appended as a ?v= query to the two stylesheets and the script module, so each assembly
    /// version gets distinct asset URLs. An assembly without a version uses the fixed string "1".
    /// </summary>
    private static readonly string AssetVersion = typeof(SiteBuilderCanvas).Assembly.GetName().Version?.ToString() ?? "1";

    /// <summary>
    /// Bound from the route. Pages are loaded for it only in OnInitializedAsync, and it is also
    /// passed to page creation and the theme editor.
    /// </summary>
    [Parameter] public Guid SiteId { get; set; }

    /// <summary>
    /// Used only in OnInitializedAsync to resolve the optional picker and preview services.
    /// GetService returns null for an unregistered type, where an [Inject] property would fail.
    /// </summary>
    [Inject] private IServiceProvider SP { get; set; } = default!;
    /// <summary>
    /// GetModuleWidget searches it for a widget's title, default parameters and inspector editor.
    /// </summary>
    [Inject] private ModuleRegistry Registry { get; set; } = default!;
    [Inject] private NotificationService Toast { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private IJSRuntime JS { get; set; } = default!;
    /// <summary>
    /// Every server read and write in this component goes through this client.
    /// </summary>
    [Inject] private ISiteBuilderApiClient Api { get; set; } = default!;

    /// <summary>
    /// Chooses the preview frame size. DeviceChromeClass turns it into a CSS class name.
    /// </summary>
    private enum Breakpoint { Mobile, Tablet, Desktop }
    /// <summary>
    /// Set while a publish or unpublish call runs. It disables the button, and OnTogglePublishAsync
    /// returns early while it is set, so a double click sends one request.
    /// </summary>
    private bool _publishBusy;

    /// <summary>
    /// The same string styles the device frame and is sent to GetCanvasRenderHtmlAsync, so the
    /// server renders for the chosen size. Desktop and any other value fall to "desktop".
    /// </summary>
    private string DeviceChromeClass => _breakpoint switch
    {
        Breakpoint.Mobile => "mobile",
        Breakpoint.Tablet => "tablet",
        _ => "desktop"
    };

    private Breakpoint _breakpoint = Breakpoint.Desktop;
    /// <summary>
    /// Starts true, so the first render shows the overlay. OnAfterRenderAsync does not bind the
    /// iframe bridge while it is true.
    /// </summary>
    private bool _loading = true;
    /// <summary>
    /// Feeds the page dropdown. Rename, publish and settings saves patch entries in place with
    /// with-copies, so the list matches without a reload.
    /// </summary>
    private List<CanvasPageSummary> _pages = new();
    /// <summary>
    /// LoadPageAsync sets it before fetching, so it can name a page whose detail came back null.
    /// </summary>
    private Guid? _selectedPageId;
    /// <summary>
    /// Null until a page loads. The publish controls, the preview button, the iframe and the page
    /// settings panel render only when it is set.
    /// </summary>
    private CanvasPageDetail? _page;
    private string? _siteName;
    private string? _previewBaseUrl;
    /// <summary>
    /// Maps a region id to that region's widget records. The records are replaced by with-copies on
    /// every change. Order within a region comes from TabIndex, which OnRegionReordered can change
    /// without moving list items, so code that needs order sorts by TabIndex.
    /// </summary>
    private Dictionary<Guid, List<CanvasWidgetInstance>> _instances = new();
    /// <summary>
    /// The widget open in the inspector. It is a separate record from the one in _instances, so
    /// each edit updates both.
    /// </summary>
    private CanvasWidgetInstance? _configWidget;
    /// <summary>
    /// Shared by config, style and width saves: starting a new save cancels the pending one.
    /// Setting it to null without cancelling leaves the old save running on its own token.
    /// </summary>
    private CancellationTokenSource? _saveCts;
    /// <summary>
    /// Stays 1 until site info arrives. It is passed to the theme editor.
    /// </summary>
    private int _tenantTier = 1;
    private IJSObjectReference? _jsModule;
    private DotNetObjectReference<SiteBuilderCanvas>? _dotNetRef;
    /// <summary>
    /// Set once the module's init call succeeds. RefreshCanvasAsync and PushSelectionAsync do
    /// nothing before that.
    /// </summary>
    private bool _jsReady;
    /// <summary>
    /// Cleared by every page load, so OnAfterRenderAsync binds the bridge again for the newly
    /// loaded page.
    /// </summary>
    private bool _bridgeReady;
    private bool _inspectorCollapsed;
    private bool _sitePropsOpen;
    /// <summary>
    /// Filled during rendering. It is only usable after a render that included the iframe, which is
    /// why the bridge is bound in OnAfterRenderAsync.
    /// </summary>
    private ElementReference _iframeRef;
    /// <summary>
    /// Each refresh cancels the previous one, so a burst of changes ends in a single HTML fetch.
    /// </summary>
    private CancellationTokenSource? _refreshCts;
    /// <summary>
    /// Set when a palette drag starts. The next iframe drop consumes it.
    /// </summary>
    private string? _draggingTypeRef;

    /// <summary>
    /// Held in this component's memory only. Copying replaces it and pasting leaves it set, so one
    /// copy can be pasted many times.
    /// </summary>
    private WidgetClipboard? _clipboard;

    /// <summary>
    /// Cap for the undo stack, enforced in PushUndo. Ops move one for one between the two stacks,
    /// so the redo stack never holds more than the undo stack could.
    /// </summary>
    private const int MaxUndoSteps = 20;
    private readonly Stack<UndoOp> _undoStack = new();
    private readonly Stack<UndoOp> _redoStack = new();

    /// <summary>
    /// Each kind names the action that applying the op performs: DeleteWidget reverses an add,
    /// AddWidget reverses a delete, and ReorderRegion restores a saved order.
    /// </summary>
    private enum UndoOpKind { DeleteWidget, AddWidget, ReorderRegion }

    /// <summary>
    /// Widget is set for the two widget kinds and TargetOrder for ReorderRegion. ExecuteOpAsync
    /// skips an op whose needed field is null.
    /// </summary>
    private sealed record UndoOp(UndoOpKind Kind, Guid RegionId, CanvasWidgetInstance? Widget = null, List<Guid>? TargetOrder = null);
    /// <summary>
    /// Holds the type and both JSON strings but no grid or order values, so a pasted widget gets
    /// the defaults from AddWidgetInternalAsync.
    /// </summary>
    private sealed record WidgetClipboard(string WidgetTypeRef, string ConfigJson, string StyleJson);

    /// <summary>
    /// Sequence numbers are constants fixed to each source position. Blazor's diff uses them to
    /// match frames between renders, so a new element needs its own unused numbers rather than
    /// shifted ones. The output, in order, is the two stylesheets, the toolbar, the optional add
    /// and rename strips, the palette, canvas and inspector row, the site-properties drawer and a
    /// drag ghost element.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "link");
        builder.AddAttribute(1, "rel", "stylesheet");
        builder.AddAttribute(2, "href", $"_content/CalroDor.MelnoLia.SiteBuilder/css/site-builder.css?v={AssetVersion}");
        builder.CloseElement();
        builder.AddMarkupContent(3, "\n");
        builder.OpenElement(4, "link");
        builder.AddAttribute(5, "rel", "stylesheet");
        builder.AddAttribute(6, "href", $"_content/CalroDor.MelnoLia.SiteBuilder/css/widgets.css?v={AssetVersion}");
        builder.CloseElement();
        builder.AddMarkupContent(7, "\n\n");

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "sb-shell");
        builder.AddAttribute(10, "data-testid", "sb-shell");

        // ── Toolbar ──────────────────────────────────────────────────────────
        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "sb-toolbar");
        builder.AddAttribute(13, "data-testid", "sb-toolbar");

        builder.OpenComponent<RadzenButton>(14);
        builder.AddComponentParameter(15, "Icon", "arrow_back");
        builder.AddComponentParameter(16, "ButtonStyle", ButtonStyle.Light);
        builder.AddComponentParameter(17, "Variant", Variant.Text);
        builder.AddComponentParameter(18, "Size", ButtonSize.Small);
        builder.AddComponentParameter(19, "Title", "Back to sites");
        builder.AddComponentParameter(20, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => Nav.NavigateTo("/cms/admin/sites")));
        builder.CloseComponent();

        if (_siteName is not null)
        {
            builder.OpenComponent<RadzenText>(21);
            builder.AddComponentParameter(22, "TextStyle", TextStyle.Body2);
            builder.AddComponentParameter(23, "Style", "margin: 0; color: var(--ss-text-secondary); font-weight: 600;");
            builder.AddComponentParameter(24, "ChildContent", (RenderFragment)(content => content.AddContent(25, _siteName)));
            builder.CloseComponent();
        }

        builder.OpenElement(26, "button");
        // This button only opens the drawer. The backdrop and the drawer's close button close it.
        builder.AddAttribute(27, "class", "sb-device-btn " + (_sitePropsOpen ? "active" : ""));
        builder.AddAttribute(28, "title", "Site properties & theme");
        builder.AddAttribute(29, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _sitePropsOpen = true));
        builder.AddAttribute(30, "data-testid", "sb-site-props-toggle");
        builder.AddMarkupContent(31, "<span class=\"material-symbols-outlined\">palette</span>");
        builder.CloseElement();
        builder.AddMarkupContent(32, "\n\n        <div class=\"sb-toolbar-divider\"></div>\n\n        ");

        builder.OpenElement(33, "div");
        builder.AddAttribute(34, "class", "sb-page-selector");
        builder.AddAttribute(35, "data-testid", "sb-page-selector");
        builder.AddMarkupContent(36, "<span class=\"material-symbols-outlined\" style=\"font-size:16px; color: var(--ss-text-muted);\">article</span>\n            ");
        builder.OpenElement(37, "select");
        builder.AddAttribute(38, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnPageSelected));
        builder.AddAttribute(39, "data-testid", "sb-page-dropdown");
        if (_pages.Count == 0)
        {
            builder.OpenElement(40, "option");
            builder.AddAttribute(41, "value");
            builder.AddContent(42, "No pages");
            builder.CloseElement();
        }
        foreach (var summary in _pages)
        {
            builder.OpenElement(43, "option");
            builder.AddAttribute(44, "value", summary.Id);
            // A false boolean attribute is left out of the markup, so only the current page's
            // option carries selected.
            builder.AddAttribute(45, "selected", _selectedPageId == summary.Id);
            builder.AddContent(46, summary.Title);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(47, "\n\n        ");

        builder.OpenElement(48, "button");
        builder.AddAttribute(49, "class", "sb-device-btn " + (_addPageMode ? "active" : ""));
        builder.AddAttribute(50, "title", "Add new page");
        builder.AddAttribute(51, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleAddPageMode));
        builder.AddAttribute(52, "data-testid", "sb-add-page-toggle");
        builder.AddMarkupContent(53, "<span class=\"material-symbols-outlined\">add</span>");
        builder.CloseElement();

        // Rename and delete act on the selected page id, so they appear only when one is set.
        if (_selectedPageId.HasValue)
        {
            builder.OpenElement(54, "button");
            builder.AddAttribute(55, "class", "sb-device-btn " + (_renamePageMode ? "active" : ""));
            builder.AddAttribute(56, "title", "Rename page");
            builder.AddAttribute(57, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleRenamePageMode));
            builder.AddAttribute(58, "data-testid", "sb-rename-page-toggle");
            builder.AddMarkupContent(59, "<span class=\"material-symbols-outlined\">edit</span>");
            builder.CloseElement();

            if (_confirmingDeletePage)
            {
                builder.OpenElement(60, "span");
                builder.AddAttribute(61, "class", "sb-delete-confirm");
                builder.AddAttribute(62, "style", "display:flex; align-items:center; gap:4px;");
                builder.AddMarkupContent(63, "<span style=\"font-size:0.72rem; color:var(--ss-text-secondary);\">Delete page?</span>\n                    ");
                builder.OpenElement(64, "button");
                builder.AddAttribute(65, "class", "sb-widget-action-btn danger");
                builder.AddAttribute(66, "title", "Confirm delete page");
                builder.AddAttribute(67, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ConfirmDeletePageAsync));
                builder.AddAttribute(68, "data-testid", "sb-delete-page-confirm");
                builder.AddMarkupContent(69, "<span class=\"material-symbols-outlined\">check</span>");
                builder.CloseElement();
                builder.AddMarkupContent(70, "\n                    ");
                builder.OpenElement(71, "button");
                builder.AddAttribute(72, "class", "sb-widget-action-btn");
                builder.AddAttribute(73, "title", "Cancel");
                builder.AddAttribute(74, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _confirmingDeletePage = false));
                builder.AddMarkupContent(75, "<span class=\"material-symbols-outlined\">close</span>");
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                // Deleting the only page is blocked here. ConfirmDeletePageAsync checks the same
                // count again.
                var onlyPage = _pages.Count <= 1;
                builder.OpenElement(76, "button");
                builder.AddAttribute(77, "class", "sb-device-btn danger");
                builder.AddAttribute(78, "title", onlyPage ? "Cannot delete the only page" : "Delete current page");
                builder.AddAttribute(79, "disabled", onlyPage);
                builder.AddAttribute(80, "style", onlyPage ? "opacity:0.35;" : "");
                builder.AddAttribute(81, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _confirmingDeletePage = true));
                builder.AddAttribute(82, "data-testid", "sb-delete-page-toggle");
                builder.AddMarkupContent(83, "<span class=\"material-symbols-outlined\">delete</span>");
                builder.CloseElement();
            }
        }

        builder.AddMarkupContent(84, "<div class=\"sb-toolbar-spacer\"></div>\n\n        ");

        builder.OpenElement(85, "div");
        builder.AddAttribute(86, "class", "sb-device-toggle");
        builder.AddAttribute(87, "data-testid", "sb-device-toggle");
        builder.OpenElement(88, "button");
        builder.AddAttribute(89, "class", "sb-device-btn " + (_breakpoint == Breakpoint.Mobile ? "active" : ""));
        builder.AddAttribute(90, "title", "Mobile (375px)");
        builder.AddAttribute(91, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetBreakpoint(Breakpoint.Mobile)));
        builder.AddAttribute(92, "data-testid", "device-btn-mobile");
        builder.AddMarkupContent(93, "<span class=\"material-symbols-outlined\">smartphone</span>");
        builder.CloseElement();
        builder.AddMarkupContent(94, "\n            ");
        builder.OpenElement(95, "button");
        builder.AddAttribute(96, "class", "sb-device-btn " + (_breakpoint == Breakpoint.Tablet ? "active" : ""));
        builder.AddAttribute(97, "title", "Tablet (768px)");
        builder.AddAttribute(98, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetBreakpoint(Breakpoint.Tablet)));
        builder.AddAttribute(99, "data-testid", "device-btn-tablet");
        builder.AddMarkupContent(100, "<span class=\"material-symbols-outlined\">tablet</span>");
        builder.CloseElement();
        builder.AddMarkupContent(101, "\n            ");
        builder.OpenElement(102, "button");
        builder.AddAttribute(103, "class", "sb-device-btn " + (_breakpoint == Breakpoint.Desktop ? "active" : ""));
        builder.AddAttribute(104, "title", "Desktop (full width)");
        builder.AddAttribute(105, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetBreakpoint(Breakpoint.Desktop)));
        builder.AddAttribute(106, "data-testid", "device-btn-desktop");
        builder.AddMarkupContent(107, "<span class=\"material-symbols-outlined\">computer</span>");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(108, "\n\n        ");

        builder.OpenElement(109, "button");
        builder.AddAttribute(110, "class", "sb-device-btn " + (_inspectorCollapsed ? "" : "active"));
        builder.AddAttribute(111, "title", _inspectorCollapsed ? "Show properties panel" : "Hide properties panel");
        builder.AddAttribute(112, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _inspectorCollapsed = !_inspectorCollapsed));
        builder.AddAttribute(113, "data-testid", "sb-inspector-toggle");
        builder.AddMarkupContent(114, "<span class=\"material-symbols-outlined\">tune</span>");
        builder.CloseElement();
        builder.AddMarkupContent(115, "\n\n        <div class=\"sb-toolbar-divider\"></div>\n\n        ");

        builder.OpenElement(116, "button");
        builder.AddAttribute(117, "class", "sb-device-btn");
        builder.AddAttribute(118, "title", "Undo (Ctrl+Z)");
        // Disabled when the matching stack is empty. UndoAsync and RedoAsync also return early in
        // that case, because the script can call them directly.
        builder.AddAttribute(119, "disabled", _undoStack.Count == 0);
        builder.AddAttribute(120, "style", _undoStack.Count == 0 ? "opacity:0.35;" : "");
        builder.AddAttribute(121, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, UndoAsync));
        builder.AddAttribute(122, "data-testid", "sb-undo");
        builder.AddMarkupContent(123, "<span class=\"material-symbols-outlined\">undo</span>");
        builder.CloseElement();
        builder.AddMarkupContent(124, "\n        ");
        builder.OpenElement(125, "button");
        builder.AddAttribute(126, "class", "sb-device-btn");
        builder.AddAttribute(127, "title", "Redo (Ctrl+Shift+Z)");
        builder.AddAttribute(128, "disabled", _redoStack.Count == 0);
        builder.AddAttribute(129, "style", _redoStack.Count == 0 ? "opacity:0.35;" : "");
        builder.AddAttribute(130, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RedoAsync));
        builder.AddAttribute(131, "data-testid", "sb-redo");
        builder.AddMarkupContent(132, "<span class=\"material-symbols-outlined\">redo</span>");
        builder.CloseElement();
        builder.AddMarkupContent(133, "\n\n        <div class=\"sb-toolbar-divider\"></div>\n\n        ");

        builder.OpenComponent<RadzenButton>(134);
        builder.AddComponentParameter(135, "Text", "Save");
        builder.AddComponentParameter(136, "Icon", "save");
        builder.AddComponentParameter(137, "ButtonStyle", ButtonStyle.Primary);
        builder.AddComponentParameter(138, "Size", ButtonSize.Small);
        builder.AddComponentParameter(139, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, OnSave));
        builder.AddComponentParameter(140, "data-testid", "sb-save");
        builder.CloseComponent();

        if (_page is not null)
        {
            // Compared without regard to case. Any other status, null included, shows as a draft
            // with a Publish button.
            var isLive = string.Equals(_page.Status, "Published", StringComparison.OrdinalIgnoreCase);
            builder.OpenElement(141, "span");
            builder.AddAttribute(142, "class", "sb-status-pill " + (isLive ? "published" : "draft"));
            builder.AddAttribute(143, "title", isLive ? "Page is live on the public site" : "Page is in draft — not visible to visitors");
            builder.OpenElement(144, "span");
            builder.AddAttribute(145, "class", "material-symbols-outlined");
            builder.AddAttribute(146, "style", "font-size:14px");
            builder.AddContent(147, isLive ? "public" : "edit_note");
            builder.CloseElement();
            builder.AddMarkupContent(148, "\n                ");
            builder.AddContent(149, isLive ? "Published" : "Draft");
            builder.CloseElement();
            builder.AddMarkupContent(150, "\n            ");
            builder.OpenComponent<RadzenButton>(151);
            builder.AddComponentParameter(152, "Text", isLive ? "Unpublish" : "Publish");
            builder.AddComponentParameter(153, "Icon", isLive ? "visibility_off" : "publish");
            builder.AddComponentParameter(154, "ButtonStyle", isLive ? ButtonStyle.Danger : ButtonStyle.Success);
            builder.AddComponentParameter(155, "Size", ButtonSize.Small);
            // Disabled while a publish call runs, matching the early return in
            // OnTogglePublishAsync.
            builder.AddComponentParameter(156, "Disabled", _publishBusy);
            builder.AddComponentParameter(157, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, OnTogglePublishAsync));
            builder.AddComponentParameter(158, "data-testid", "sb-publish-toggle");
            builder.CloseComponent();
        }

        // The preview needs both the base URL from site info and a loaded page for its slug.
        if (_previewBaseUrl is not null && _page is not null)
        {
            builder.OpenElement(159, "button");
            builder.AddAttribute(160, "class", "sb-device-btn");
            builder.AddAttribute(161, "title", "Open live preview in new tab");
            builder.AddAttribute(162, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenPreviewAsync));
            builder.AddAttribute(163, "data-testid", "sb-preview");
            builder.AddMarkupContent(164, "<span class=\"material-symbols-outlined\">open_in_new</span>");
            builder.CloseElement();
        }
        builder.CloseElement();

        // ── Add page strip ───────────────────────────────────────────────────
        if (_addPageMode)
        {
            builder.OpenElement(165, "div");
            builder.AddAttribute(166, "class", "sb-add-page-strip");
            builder.AddAttribute(167, "data-testid", "sb-add-page-strip");
            builder.AddMarkupContent(168, "<span class=\"material-symbols-outlined\" style=\"font-size:16px; color:var(--ss-accent-500);\">add_circle</span>\n            ");
            builder.OpenElement(169, "input");
            builder.AddAttribute(170, "class", "sb-add-page-input");
            builder.AddAttribute(171, "placeholder", "Page title…");
            builder.AddAttribute(172, "maxlength", "200");
            builder.AddAttribute(173, "value", _addPageTitle);
            builder.AddAttribute(174, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnAddPageTitleInput));
            builder.AddAttribute(175, "data-testid", "sb-add-page-title");
            builder.CloseElement();
            builder.AddMarkupContent(176, "\n            ");
            builder.OpenElement(177, "span");
            builder.AddAttribute(178, "class", "sb-add-page-slug");
            builder.AddAttribute(179, "title", "Auto-generated slug");
            builder.AddContent(180, "/");
            // Shows the slug that OnAddPageTitleInput derives on each keystroke.
            builder.AddContent(181, _addPageSlug);
            builder.CloseElement();
            builder.AddMarkupContent(182, "\n            ");
            builder.OpenElement(183, "select");
            builder.AddAttribute(184, "class", "sb-add-page-layout");
            builder.AddAttribute(185, "data-testid", "sb-add-page-layout");
            builder.AddAttribute(186, "value", BindConverter.FormatValue(_addPageLayout));
            // Two-way binding for the layout select. CreateBinder writes the chosen value into
            // _addPageLayout, and SetUpdatesAttributeName tells Blazor that the element's value
            // attribute follows that field.
            builder.AddAttribute(187, "onchange", EventCallback.Factory.CreateBinder(this, (string? value) => _addPageLayout = value!, _addPageLayout));
            builder.SetUpdatesAttributeName("value");
            builder.OpenElement(188, "option");
            builder.AddAttribute(189, "value", "single");
            builder.AddContent(190, "Single column");
            builder.CloseElement();
            builder.AddMarkupContent(191, "\n                ");
            builder.OpenElement(192, "option");
            builder.AddAttribute(193, "value", "two-col-50");
            builder.AddContent(194, "50 / 50");
            builder.CloseElement();
            builder.AddMarkupContent(195, "\n                ");
            builder.OpenElement(196, "option");
            builder.AddAttribute(197, "value", "two-col-30-70");
            builder.AddContent(198, "30 / 70 sidebar");
            builder.CloseElement();
            builder.AddMarkupContent(199, "\n                ");
            builder.OpenElement(200, "option");
            builder.AddAttribute(201, "value", "three-col");
            builder.AddContent(202, "Three columns");
            builder.CloseElement();
            builder.AddMarkupContent(203, "\n                ");
            builder.OpenElement(204, "option");
            builder.AddAttribute(205, "value", "hero-content");
            builder.AddContent(206, "Hero + Content");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(207, "\n            ");
            builder.OpenComponent<RadzenButton>(208);
            builder.AddComponentParameter(209, "Text", "Create");
            builder.AddComponentParameter(210, "Icon", "check");
            builder.AddComponentParameter(211, "ButtonStyle", ButtonStyle.Primary);
            builder.AddComponentParameter(212, "Size", ButtonSize.Small);
            // Create is disabled for a blank title and while a create call runs.
            builder.AddComponentParameter(213, "Disabled", string.IsNullOrWhiteSpace(_addPageTitle) || _addPageBusy);
            builder.AddComponentParameter(214, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, OnCreatePageConfirm));
            builder.AddComponentParameter(215, "data-testid", "sb-add-page-confirm");
            builder.CloseComponent();
            builder.AddMarkupContent(216, "\n            ");
            builder.OpenComponent<RadzenButton>(217);
            builder.AddComponentParameter(218, "Text", "Cancel");
            builder.AddComponentParameter(219, "ButtonStyle", ButtonStyle.Light);
            builder.AddComponentParameter(220, "Variant", Variant.Text);
            builder.AddComponentParameter(221, "Size", ButtonSize.Small);
            // Cancel clears the title and slug but keeps _addPageLayout, so the next add starts
            // with the last chosen layout.
            builder.AddComponentParameter(222, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
            {
                _addPageMode = false;
                _addPageTitle = "";
                _addPageSlug = "";
            }));
            builder.AddComponentParameter(223, "data-testid", "sb-add-page-cancel");
            builder.CloseComponent();
            builder.CloseElement();
        }

        // ── Rename page strip ────────────────────────────────────────────────
        if (_renamePageMode)
        {
            builder.OpenElement(224, "div");
            builder.AddAttribute(225, "class", "sb-add-page-strip");
            builder.AddAttribute(226, "data-testid", "sb-rename-page-strip");
            builder.AddMarkupContent(227, "<span class=\"material-symbols-outlined\" style=\"font-size:16px; color:var(--ss-accent-500);\">edit</span>\n            ");
            builder.OpenElement(228, "input");
            builder.AddAttribute(229, "class", "sb-add-page-input");
            builder.AddAttribute(230, "placeholder", "New page title…");
            builder.AddAttribute(231, "maxlength", "200");
            builder.AddAttribute(232, "value", _renamePageTitle);
            builder.AddAttribute(233, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnRenamePageTitleInput));
            builder.AddAttribute(234, "data-testid", "sb-rename-page-title");
            builder.CloseElement();
            builder.AddMarkupContent(235, "\n            ");
            builder.OpenElement(236, "span");
            builder.AddAttribute(237, "class", "sb-add-page-slug");
            builder.AddAttribute(238, "title", "Auto-generated slug");
            builder.AddContent(239, "/");
            builder.AddContent(240, _renamePageSlug);
            builder.CloseElement();
            builder.AddMarkupContent(241, "\n            ");
            builder.OpenComponent<RadzenButton>(242);
            builder.AddComponentParameter(243, "Text", "Rename");
            builder.AddComponentParameter(244, "Icon", "check");
            builder.AddComponentParameter(245, "ButtonStyle", ButtonStyle.Primary);
            builder.AddComponentParameter(246, "Size", ButtonSize.Small);
            builder.AddComponentParameter(247, "Disabled", string.IsNullOrWhiteSpace(_renamePageTitle) || _renamePageBusy);
            builder.AddComponentParameter(248, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, OnRenamePageConfirmAsync));
            builder.AddComponentParameter(249, "data-testid", "sb-rename-page-confirm");
            builder.CloseComponent();
            builder.AddMarkupContent(250, "\n            ");
            builder.OpenComponent<RadzenButton>(251);
            builder.AddComponentParameter(252, "Text", "Cancel");
            builder.AddComponentParameter(253, "ButtonStyle", ButtonStyle.Light);
            builder.AddComponentParameter(254, "Variant", Variant.Text);
            builder.AddComponentParameter(255, "Size", ButtonSize.Small);
            builder.AddComponentParameter(256, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
            {
                _renamePageMode = false;
                _renamePageTitle = "";
                _renamePageSlug = "";
            }));
            builder.AddComponentParameter(257, "data-testid", "sb-rename-page-cancel");
            builder.CloseComponent();
            builder.CloseElement();
        }

        // ── Main area: palette, canvas, inspector ────────────────────────────
        builder.OpenElement(258, "div");
        builder.AddAttribute(259, "class", "sb-main");
        builder.OpenComponent<WidgetPalette>(260);
        builder.AddComponentParameter(261, "OnWidgetDragStart", EventCallback.Factory.Create<string>(this, OnPaletteDragStart));
        builder.CloseComponent();
        builder.AddMarkupContent(262, "\n\n        ");

        builder.OpenElement(263, "div");
        builder.AddAttribute(264, "class", "sb-canvas-area");
        // The loading overlay takes priority. While it shows no iframe exists, so the bridge
        // cannot be bound and _iframeRef is not refreshed.
        if (_loading)
        {
            builder.OpenElement(265, "div");
            builder.AddAttribute(266, "class", "sb-loading-overlay");
            builder.AddAttribute(267, "data-testid", "sb-loading");
            builder.OpenComponent<RadzenProgressBarCircular>(268);
            builder.AddComponentParameter(269, "ShowValue", false);
            builder.AddComponentParameter(270, "Mode", ProgressBarMode.Indeterminate);
            builder.CloseComponent();
            builder.AddMarkupContent(271, "\n                    ");
            builder.AddMarkupContent(272, "<span style=\"font-size: 0.8rem; color: var(--ss-text-tertiary);\">Loading canvas…</span>");
            builder.CloseElement();
        }
        else if (_page is null)
        {
            builder.AddMarkupContent(273, "<div class=\"sb-loading-overlay\" data-testid=\"sb-no-page\"><span class=\"material-symbols-outlined\" style=\"font-size: 40px; color: var(--ss-text-muted);\">article</span>\n                    <span style=\"font-size: 0.85rem;\">Select a page to begin building</span></div>");
        }
        else
        {
            builder.OpenElement(274, "div");
            builder.AddAttribute(275, "class", "sb-preview-wrapper");
            builder.OpenElement(276, "div");
            builder.AddAttribute(277, "class", "sb-device-chrome " + DeviceChromeClass);
            builder.AddAttribute(278, "data-testid", "sb-device-chrome");
            // The window-style bar appears only in the mobile and tablet frames.
            if (_breakpoint != Breakpoint.Desktop)
            {
                builder.AddMarkupContent(279, "<div class=\"sb-device-chrome-bar\"><div class=\"sb-device-chrome-dot red\"></div>\n                                <div class=\"sb-device-chrome-dot yellow\"></div>\n                                <div class=\"sb-device-chrome-dot green\"></div></div>");
            }
            builder.OpenElement(280, "iframe");
            builder.AddAttribute(281, "class", "sb-canvas-iframe");
            builder.AddAttribute(282, "title", "Page preview");
            builder.AddAttribute(283, "data-testid", "sb-canvas-iframe");
            // Refreshed on each render that contains the iframe. After the loading overlay has
            // replaced it, the next render creates a new element and captures it here.
            builder.AddElementReferenceCapture(284, element => _iframeRef = element);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(285, "\n\n        ");

        builder.OpenElement(286, "div");
        builder.AddAttribute(287, "class", "sb-inspector-panel " + (_inspectorCollapsed ? "collapsed" : ""));
        builder.AddAttribute(288, "data-testid", "sb-config-panel");
        // With no widget selected, the inspector shows the settings of the loaded page instead.
        if (_configWidget is null)
        {
            if (_page is not null)
            {
                builder.OpenComponent<PageSettingsPanel>(289);
                builder.AddComponentParameter(290, "Page", _page);
                builder.AddComponentParameter(291, "OnSave", EventCallback.Factory.Create<UpdateCanvasPageRequest>(this, OnSavePageSettings));
                builder.AddComponentParameter(292, "PickThumbnailAsync", ThumbnailPickerDelegate);
                builder.CloseComponent();
            }
            else
            {
                builder.AddMarkupContent(293, "<div class=\"sb-inspector-empty\"><span class=\"material-symbols-outlined\">tune</span>\n                        <span class=\"sb-inspector-empty-title\">No page loaded</span>\n                        <span class=\"sb-inspector-empty-sub\">Select a page from the toolbar to begin building.</span></div>");
            }
        }
        else
        {
            builder.OpenElement(294, "div");
            builder.AddAttribute(295, "class", "sb-inspector-header");
            builder.OpenComponent<RadzenText>(296);
            builder.AddComponentParameter(297, "TextStyle", TextStyle.Body2);
            builder.AddComponentParameter(298, "Style", "margin: 0; font-weight: 600; color: var(--ss-text-primary); flex: 1; min-width: 0; overflow: hidden; text-overflow: ellipsis; white-space: nowrap;");
            // Falls back to the last dot-separated part of the type reference when the registry
            // has no entry for it.
            builder.AddComponentParameter(299, "ChildContent", (RenderFragment)(content =>
                content.AddContent(300, GetModuleWidget(_configWidget.WidgetTypeRef)?.Title ?? ShortType(_configWidget.WidgetTypeRef))));
            builder.CloseComponent();
            builder.AddMarkupContent(301, "\n                    ");

            builder.OpenElement(302, "button");
            builder.AddAttribute(303, "style", "background: transparent; border: none; cursor: pointer; color: var(--ss-text-muted); padding: 2px 3px; flex-shrink: 0;");
            builder.AddAttribute(304, "title", "Copy widget (Ctrl+C)");
            builder.AddAttribute(305, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CopySelectedWidget));
            builder.AddAttribute(306, "data-testid", "sb-copy");
            builder.AddMarkupContent(307, "<span class=\"material-symbols-outlined\" style=\"font-size:17px;\">content_copy</span>");
            builder.CloseElement();
            builder.AddMarkupContent(308, "\n                    ");

            var hasClipboard = _clipboard is not null;
            builder.OpenElement(309, "button");
            builder.AddAttribute(310, "style",
                $"background: transparent; border: none; cursor: {(hasClipboard ? "pointer" : "default")}; " +
                $"color: {(hasClipboard ? "var(--ss-accent-500)" : "var(--ss-text-muted)")}; padding: 2px 3px; flex-shrink: 0; " +
                $"opacity: {(hasClipboard ? "1" : "0.35")};");
            builder.AddAttribute(311, "title", "Paste widget (Ctrl+V)");
            builder.AddAttribute(312, "disabled", !hasClipboard);
            builder.AddAttribute(313, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PasteWidgetAsync));
            builder.AddAttribute(314, "data-testid", "sb-paste");
            builder.AddMarkupContent(315, "<span class=\"material-symbols-outlined\" style=\"font-size:17px;\">content_paste</span>");
            builder.CloseElement();
            builder.AddMarkupContent(316, "\n                    ");

            builder.OpenElement(317, "button");
            builder.AddAttribute(318, "style", "background: transparent; border: none; cursor: pointer; color: #ff6b6b; padding: 2px 3px; flex-shrink: 0;");
            builder.AddAttribute(319, "title", "Delete widget (Del)");
            builder.AddAttribute(320, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DeleteSelectedWidget));
            builder.AddAttribute(321, "data-testid", "sb-delete-widget");
            builder.AddMarkupContent(322, "<span class=\"material-symbols-outlined\" style=\"font-size:17px;\">delete</span>");
            builder.CloseElement();
            builder.AddMarkupContent(323, "\n                    ");

            builder.OpenElement(324, "button");
            builder.AddAttribute(325, "style", "background: transparent; border: none; cursor: pointer; color: var(--ss-text-muted); padding: 2px 3px; flex-shrink: 0;");
            builder.AddAttribute(326, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCloseConfigPanel));
            builder.AddMarkupContent(327, "<span class=\"material-symbols-outlined\">close</span>");
            builder.CloseElement();
            builder.CloseElement();

            // An unregistered type gets a notice instead of an editor. The copy, paste, delete and
            // close buttons above it still work.
            var moduleWidget = GetModuleWidget(_configWidget.WidgetTypeRef);
            if (moduleWidget is not null)
            {
                builder.OpenComponent<WidgetInspectorTabs>(328);
                builder.AddComponentParameter(329, "Widget", moduleWidget);
                builder.AddComponentParameter(330, "ConfigJson", _configWidget.ConfigJson);
                builder.AddComponentParameter(331, "StyleJson", _configWidget.StyleJson);
                builder.AddComponentParameter(332, "GridW", _configWidget.GridW);
                builder.AddComponentParameter(333, "ConfigChanged", EventCallback.Factory.Create<string>(this, OnConfigChanged));
                builder.AddComponentParameter(334, "StyleChanged", EventCallback.Factory.Create<string>(this, OnStyleChanged));
                builder.AddComponentParameter(335, "WidthChanged", EventCallback.Factory.Create<int>(this, OnWidthChanged));
                builder.CloseComponent();
            }
            else
            {
                builder.AddMarkupContent(336, "<div class=\"sb-no-widget-info\"><span class=\"material-symbols-outlined\">help_outline</span>\n                        Widget type not registered\n                    </div>");
            }
        }
        builder.CloseElement();
        builder.CloseElement();

        // ── Site properties drawer ───────────────────────────────────────────
        if (_sitePropsOpen)
        {
            builder.OpenElement(337, "div");
            builder.AddAttribute(338, "class", "sb-siteprops-backdrop");
            builder.AddAttribute(339, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _sitePropsOpen = false));
            builder.AddAttribute(340, "data-testid", "sb-siteprops-backdrop");
            builder.CloseElement();
            builder.AddMarkupContent(341, "\n        ");
            builder.OpenElement(342, "aside");
            builder.AddAttribute(343, "class", "sb-siteprops-panel");
            builder.AddAttribute(344, "data-testid", "sb-siteprops-panel");
            builder.OpenElement(345, "div");
            builder.AddAttribute(346, "class", "sb-siteprops-header");
            builder.AddMarkupContent(347, "<span class=\"material-symbols-outlined sb-siteprops-header-icon\">palette</span>\n                ");
            builder.OpenElement(348, "div");
            builder.AddAttribute(349, "class", "sb-siteprops-header-text");
            builder.AddMarkupContent(350, "<span class=\"sb-siteprops-title\">Site Properties</span>");
            if (_siteName is not null)
            {
                builder.OpenElement(351, "span");
                builder.AddAttribute(352, "class", "sb-siteprops-sub");
                builder.AddContent(353, _siteName);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(354, "\n                ");
            builder.OpenElement(355, "button");
            builder.AddAttribute(356, "class", "sb-device-btn");
            builder.AddAttribute(357, "title", "Close");
            builder.AddAttribute(358, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _sitePropsOpen = false));
            builder.AddAttribute(359, "data-testid", "sb-siteprops-close");
            builder.AddMarkupContent(360, "<span class=\"material-symbols-outlined\">close</span>");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(361, "\n            ");
            builder.OpenElement(362, "div");
            builder.AddAttribute(363, "class", "sb-siteprops-body");
            builder.OpenComponent<SiteThemeEditor>(364);
            builder.AddComponentParameter(365, "SiteId", SiteId);
            builder.AddComponentParameter(366, "TenantTier", _tenantTier);
            builder.AddComponentParameter(367, "OnSaved", EventCallback.Factory.Create(this, OnSiteThemeSaved));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(368, "\n\n");
        // Rendered after the shell with a fixed id. This component never changes it.
        builder.AddMarkupContent(369, "<div id=\"sb-drag-ghost\" aria-hidden=\"true\"><span class=\"sb-drag-ghost-icon material-symbols-outlined\">widgets</span>\n    <span class=\"sb-drag-ghost-label\">Widget</span></div>");
    }

    /// <summary>
    /// Starts the site-info request first and lets it run while the page list and the first page
    /// load, then awaits it. The optional services are resolved here because either may be missing.
    /// A failure in any of these steps shows one error toast, and _loading is cleared in every case
    /// so the overlay goes away.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        _thumbPicker = SP.GetService<ISiteThumbnailPickerService>();
        _previewService = SP.GetService<ISiteBuilderPreviewService>();
        _loading = true;
        try
        {
            // Without a preview service a completed null task is used, so the await below needs no
            // branch.
            var siteInfoTask = _previewService is not null
                ? _previewService.GetSiteCanvasInfoAsync(SiteId)
                : Task.FromResult<SiteCanvasInfo?>(null);

            _pages = await Api.GetPagesForCanvasAsync(SiteId);
            // Opens the first page in list order. With no pages, the canvas shows the
            // select-a-page message.
            if (_pages.Count > 0)
                await LoadPageAsync(_pages[0].Id);

            var siteInfo = await siteInfoTask;
            // Null site info keeps the defaults: no site name, no preview button and tier 1.
            if (siteInfo is not null)
            {
                _siteName = siteInfo.SiteName;
                _previewBaseUrl = siteInfo.PreviewBaseUrl;
                _tenantTier = siteInfo.TenantTier;
            }
        }
        catch (Exception ex)
        {
            Toast.Notify(new NotificationMessage { Severity = NotificationSeverity.Error, Summary = "Canvas load failed", Detail = ex.Message, Duration = 5000 });
        }
        finally { _loading = false; }
    }

    /// <summary>
    /// Works in two stages. On the first render it imports the script module, with the version
    /// query, and registers the .NET reference through init. On later renders, once the module is
    /// ready, loading is over and a page exists, it binds the iframe bridge once for that page load
    /// and then fills the iframe. Errors in either stage are only written to the console.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // Created before the import, so DisposeAsync has a reference to release even if the
            // import fails.
            _dotNetRef = DotNetObjectReference.Create(this);
            try
            {
                // The JS runtime's "import" identifier loads the file as an ES module and returns
                // a reference for calling its exports.
                _jsModule = await JS.InvokeAsync<IJSObjectReference>(
                    "import",
                    $"./_content/CalroDor.MelnoLia.SiteBuilder/js/site-builder.js?v={AssetVersion}");
                await _jsModule.InvokeVoidAsync("init", _dotNetRef);
                _jsReady = true;
            }
            catch (Exception initEx)
            {
                Console.WriteLine($"[SiteBuilder] JS init error: {initEx.Message}");
            }
        }

        if (_jsModule is not null && _jsReady && !_bridgeReady && !_loading && _page is not null)
        {
            // Marked before the awaits, so a render that arrives while they run does not bind the
            // bridge a second time.
            _bridgeReady = true;
            try
            {
                await _jsModule.InvokeVoidAsync("initIframeBridge", _dotNetRef, _iframeRef);
                // Refreshing after the bind sends the page's HTML to the iframe that was just
                // bound.
                await RefreshCanvasAsync();
            }
            catch (Exception bridgeEx)
            {
                Console.WriteLine($"[SiteBuilder] iframe bridge init error: {bridgeEx.Message}");
            }
        }
    }

    /// <summary>
    /// Debounces iframe reloads. Each call cancels the previous call's token, then waits 120 ms,
    /// and the token is also passed to the HTML fetch, so only the last of several quick calls
    /// reaches setSrcdoc. Example: an add followed 50 ms later by a reorder cancels the first wait,
    /// and a single fetch starts about 170 ms after the add. Cancellation is silent and other
    /// failures are logged, so callers never see an exception from here.
    /// </summary>
    private async Task RefreshCanvasAsync()
    {
        // Returns quietly before the module is ready or while no page is loaded.
        // OnAfterRenderAsync calls it again after binding the bridge.
        if (_jsModule is null || !_jsReady || _page is null)
            return;
        _refreshCts?.Cancel();
        _refreshCts?.Dispose();
        _refreshCts = new CancellationTokenSource();
        var ct = _refreshCts.Token;
        try
        {
            await Task.Delay(120, ct);
            var html = await Api.GetCanvasRenderHtmlAsync(_page.Id, DeviceChromeClass, ct);
            await _jsModule.InvokeVoidAsync("setSrcdoc", html);
        }
        catch (OperationCanceledException) { }
        catch (Exception ex)
        {
            Console.WriteLine($"[SiteBuilder] canvas refresh failed: {ex.Message}");
        }
    }

    /// <summary>
    /// Sends the selected widget id to the iframe, or null when nothing is selected. Errors are
    /// swallowed, so OnIframeReady never throws back to the script.
    /// </summary>
    private async Task PushSelectionAsync()
    {
        if (_jsModule is null || !_jsReady) return;
        try { await _jsModule.InvokeVoidAsync("postSelected", _configWidget?.Id); }
        catch { }
    }

    /// <summary>
    /// Joins the base URL and the page slug with one slash. A slug of "/about" gives base +
    /// "/about", and an empty or "/" slug gives base + "/". The JS runtime resolves "open" on
    /// window, so the page opens in a new tab.
    /// </summary>
    private async Task OpenPreviewAsync()
    {
        if (_previewBaseUrl is null || _page is null) return;
        var slug = _page.Slug.TrimStart('/');
        var url = string.IsNullOrEmpty(slug) ? _previewBaseUrl + "/" : _previewBaseUrl + "/" + slug;
        await JS.InvokeVoidAsync("open", url, "_blank");
    }

    /// <summary>
    /// State of the add-page strip. Title and slug are cleared whenever the strip closes, but the
    /// layout keeps its last choice.
    /// </summary>
    private bool _addPageMode;
    private string _addPageTitle = "";
    private string _addPageSlug = "";
    private string _addPageLayout = "single";
    private bool _addPageBusy;

    /// <summary>
    /// Closing through the toggle clears the title and slug. Opening keeps the fields as they are,
    /// and they are empty after any close.
    /// </summary>
    private void ToggleAddPageMode()
    {
        _addPageMode = !_addPageMode;
        if (!_addPageMode) { _addPageTitle = ""; _addPageSlug = ""; }
    }

    /// <summary>
    /// The slug is always derived from the title; the strip has no separate slug input.
    /// </summary>
    private void OnAddPageTitleInput(ChangeEventArgs e)
    {
        _addPageTitle = e.Value?.ToString() ?? "";
        _addPageSlug = SlugifyTitle(_addPageTitle);
    }

    /// <summary>
    /// Lowercases the title, keeps letters and digits, and turns each run of other characters into
    /// one hyphen. A leading run adds nothing because the builder is still empty, and a trailing
    /// hyphen is trimmed. Example: "  Hello, World! 2" gives "hello-world-2": the leading spaces
    /// are skipped, ", " gives one hyphen and "! " gives another. IsLetterOrDigit accepts letters
    /// from any script, so "Café" gives "café". A title made only of symbols gives "".
    /// </summary>
    private static string SlugifyTitle(string title)
    {
        if (string.IsNullOrWhiteSpace(title)) return "";
        var sb = new System.Text.StringBuilder();
        bool lastWasSep = false;
        foreach (var c in title.ToLowerInvariant())
        {
            if (char.IsLetterOrDigit(c)) { sb.Append(c); lastWasSep = false; }
            else if (!lastWasSep && sb.Length > 0) { sb.Append('-'); lastWasSep = true; }
        }
        return sb.ToString().TrimEnd('-');
    }

    /// <summary>
    /// Re-renders before the API call, so the Create button shows as disabled while the request
    /// runs. On success the new page is added to the dropdown, the strip closes and the page is
    /// loaded, which also refreshes the canvas. On failure a toast appears and the strip stays open
    /// with its text. The busy flag clears either way.
    /// </summary>
    private async Task OnCreatePageConfirm()
    {
        if (string.IsNullOrWhiteSpace(_addPageTitle)) return;
        _addPageBusy = true;
        StateHasChanged();
        try
        {
            var slug = string.IsNullOrWhiteSpace(_addPageSlug)
                ? SlugifyTitle(_addPageTitle)
                : _addPageSlug;
            // The title is trimmed for the request. The slug is sent as derived, and the layout is
            // sent as chosen in the select.
            var newPage = await Api.CreateCanvasPageAsync(new CreateCanvasPageRequest(SiteId, _addPageTitle.Trim(), slug, _addPageLayout));
            _pages.Add(newPage);
            _addPageMode = false;
            _addPageTitle = "";
            _addPageSlug = "";
            await LoadPageAsync(newPage.Id);
        }
        catch (Exception ex)
        {
            Toast.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = "Create page failed",
                Detail = ex.Message,
                Duration = 5000
            });
        }
        finally { _addPageBusy = false; }
    }

    private bool _renamePageMode;
    private string _renamePageTitle = "";
    private string _renamePageSlug = "";
    private bool _renamePageBusy;

    /// <summary>
    /// Opening fills the strip with the loaded page's current title and slug. Closing, or opening
    /// with no loaded page, clears both. Until the user types, the slug shown is the page's own
    /// rather than one derived from the title.
    /// </summary>
    private void ToggleRenamePageMode()
    {
        _renamePageMode = !_renamePageMode;
        if (_renamePageMode && _page is not null)
        {
            _renamePageTitle = _page.Title;
            _renamePageSlug  = _page.Slug;
        }
        else
        {
            _renamePageTitle = "";
            _renamePageSlug  = "";
        }
    }

    /// <summary>
    /// Any change to the title re-derives the slug, replacing the page's existing one.
    /// </summary>
    private void OnRenamePageTitleInput(ChangeEventArgs e)
    {
        _renamePageTitle = e.Value?.ToString() ?? "";
        _renamePageSlug  = SlugifyTitle(_renamePageTitle);
    }

    /// <summary>
    /// Sends the new title and slug together with the loaded page's SEO, Open Graph image and
    /// thumbnail fields, so those stay as they are. When the call succeeds, the dropdown entry and
    /// _page are both patched with with-copies, and no reload is made. A failure shows a toast and
    /// leaves the strip open.
    /// </summary>
    private async Task OnRenamePageConfirmAsync()
    {
        if (string.IsNullOrWhiteSpace(_renamePageTitle) || _selectedPageId is null) return;
        _renamePageBusy = true;
        StateHasChanged();
        try
        {
            var slug = string.IsNullOrWhiteSpace(_renamePageSlug)
                ? SlugifyTitle(_renamePageTitle)
                : _renamePageSlug;
            // The other fields come from _page unchanged. If _page is null, all of them are sent
            // as null.
            await Api.UpdateCanvasPageAsync(_selectedPageId.Value, new UpdateCanvasPageRequest(
                _renamePageTitle.Trim(),
                slug,
                _page?.SeoTitle,
                _page?.SeoDescription,
                _page?.OgImage,
                _page?.ThumbnailAssetId,
                _page?.ThumbnailUrl));
            var idx = _pages.FindIndex(p => p.Id == _selectedPageId.Value);
            if (idx >= 0) _pages[idx] = _pages[idx] with { Title = _renamePageTitle.Trim(), Slug = slug };
            if (_page is not null) _page = _page with { Title = _renamePageTitle.Trim(), Slug = slug };
            _renamePageMode = false;
            _renamePageTitle = "";
            _renamePageSlug  = "";
        }
        catch (Exception ex)
        {
            Toast.Notify(new NotificationMessage { Severity = NotificationSeverity.Error, Summary = "Rename failed", Detail = ex.Message, Duration = 5000 });
        }
        finally { _renamePageBusy = false; }
    }

    private bool _confirmingDeletePage;

    /// <summary>
    /// Deletes the selected page after the inline confirmation, and refuses when one page or none
    /// is left.
    /// </summary>
    private async Task ConfirmDeletePageAsync()
    {
        if (_selectedPageId is null || _pages.Count <= 1) return;
        // Cleared before the call, so the toolbar leaves the confirm state even if the delete
        // fails.
        _confirmingDeletePage = false;
        var deletingId = _selectedPageId.Value;
        try
        {
            await Api.DeleteCanvasPageAsync(deletingId);
            // The page is removed locally only after the server delete succeeds, and then the
            // first remaining page opens.
            _pages.RemoveAll(p => p.Id == deletingId);
            if (_pages.Count > 0)
                await LoadPageAsync(_pages[0].Id);
            else
            {
                _selectedPageId = null;
                _page = null;
                _configWidget = null;
                _instances.Clear();
                _bridgeReady = false;
            }
        }
        catch (Exception ex)
        {
            Toast.Notify(new NotificationMessage { Severity = NotificationSeverity.Error, Summary = "Delete page failed", Detail = ex.Message, Duration = 5000 });
        }
    }

    /// <summary>
    /// Switches the canvas to another page. The selection, bridge flag and widget map are reset,
    /// the page detail is fetched, and then the widget lists of all its regions are fetched in
    /// parallel and stored by region id. A null page stops before the refresh and leaves the map
    /// empty. Exceptions propagate to the caller, which shows them.
    /// </summary>
    private async Task LoadPageAsync(Guid pageId)
    {
        // Clearing the flag makes the next OnAfterRenderAsync bind the bridge for this page and
        // refresh once more.
        _bridgeReady = false;
        _selectedPageId = pageId;
        _configWidget = null;
        _page = await Api.GetPageForCanvasAsync(pageId);
        // Cleared only after the page fetch returns.
        _instances.Clear();
        if (_page is null) return;

        // Select builds one task per region, and Task.WhenAll runs them together and returns the
        // results in region order. If any fetch fails, WhenAll throws before the loop, so no
        // region from this page is stored.
        var tasks = _page.Regions.Select(async region =>
        {
            var instances = await Api.GetCanvasWidgetInstancesAsync(region.Id);
            return (region.Id, instances);
        });
        var results = await Task.WhenAll(tasks);
        foreach (var (regionId, instances) in results)
            _instances[regionId] = instances;

        await RefreshCanvasAsync();
    }

    /// <summary>
    /// Values that are not GUIDs, such as the empty value of the "No pages" option, are ignored. If
    /// the load throws, the failure is shown and the loading overlay still clears.
    /// </summary>
    private async Task OnPageSelected(ChangeEventArgs e)
    {
        if (Guid.TryParse(e.Value?.ToString(), out var pid))
        {
            // Re-rendering with _loading set swaps the iframe for the overlay for as long as the
            // load takes.
            _loading = true;
            StateHasChanged();
            try { await LoadPageAsync(pid); }
            catch (Exception ex)
            {
                Toast.Notify(new NotificationMessage { Severity = NotificationSeverity.Error, Summary = "Page load failed", Detail = ex.Message, Duration = 5000 });
            }
            finally { _loading = false; }
        }
    }

    /// <summary>
    /// Only sets the field. The frame resizes on the next render, and the HTML is requested with
    /// the new class name at the next refresh.
    /// </summary>
    private void SetBreakpoint(Breakpoint bp) => _breakpoint = bp;

    // ── Drag-and-drop from palette → iframe ──────────────────────────────
    //
    // Capture the typeRef when palette drag starts; the iframe calls OnIframeDrop when
    // the user drops the widget onto a region.

    private void OnPaletteDragStart(string typeRef) => _draggingTypeRef = typeRef;

    /// <summary>
    /// Called by the iframe script with the drop region's id as text.
    /// </summary>
    [JSInvokable]
    public async Task OnIframeDrop(string regionId)
    {
        var typeRef = _draggingTypeRef;
        _draggingTypeRef = null;
        // The pending type is taken and cleared before any check. A drop with no palette drag
        // before it, or a second drop, therefore does nothing, and a region id that is not a GUID
        // is ignored.
        if (string.IsNullOrEmpty(typeRef) || !Guid.TryParse(regionId, out var rid)) return;
        await OnWidgetDropped(rid, typeRef);
    }

    /// <summary>
    /// Selecting a widget in the iframe lets any pending debounced save finish on its own (it holds
    /// its own values), so an edit to the next widget does not cancel it. Ids that are not GUIDs,
    /// or that match no loaded widget, leave the selection unchanged.
    /// </summary>
    [JSInvokable]
    public async Task OnIframeSelect(string instanceId)
    {
        if (Guid.TryParse(instanceId, out var id))
        {
            // Every region is searched, because the iframe sends only the instance id.
            foreach (var (_, instances) in _instances)
            {
                var match = instances.FirstOrDefault(i => i.Id == id);
                if (match is not null)
                {
                    _saveCts = null;
                    _configWidget = match;
                    StateHasChanged();
                    break;
                }
            }
        }
        await Task.CompletedTask;
    }

    [JSInvokable]
    public async Task OnIframeClearSelect()
    {
        // Clears the selection the same way closing the inspector does, then re-renders.
        OnCloseConfigPanel();
        StateHasChanged();
        await Task.CompletedTask;
    }

    /// <summary>
    /// Replies to the iframe's ready signal with the current selection id, or null.
    /// </summary>
    [JSInvokable]
    public async Task OnIframeReady() => await PushSelectionAsync();

    /// <summary>
    /// Applies an inline text edit from the iframe. It sets one config field of the instance to the
    /// new string and saves the whole instance at once, with no debounce and no canvas refresh. The
    /// local copy and, when it is the same widget, the inspector copy are updated before the save.
    /// Save failures are only logged.
    /// </summary>
    [JSInvokable]
    public async Task OnIframeEdit(string instanceId, string field, string value)
    {
        if (!Guid.TryParse(instanceId, out var id) || string.IsNullOrEmpty(field))
            return;

        CanvasWidgetInstance? target = null;
        foreach (var (_, instances) in _instances)
        {
            var match = instances.FirstOrDefault(i => i.Id == id);
            if (match is not null) { target = match; break; }
        }
        if (target is null) return;

        // The comparison is ordinal on serialized text. Example: {"title":"Old"} with "title" set
        // to "New" gives {"title":"New"}, and sending "Old" again gives identical text, so the
        // method returns. Stored JSON with spaces or another layout never matches, even when the
        // value is unchanged.
        var updatedJson = MergeConfigField(target.ConfigJson, field, value);
        if (string.Equals(updatedJson, target.ConfigJson, StringComparison.Ordinal))
            return;

        UpdateInstanceJson(id, updatedJson);
        if (_configWidget?.Id == id)
        {
            _configWidget = _configWidget with { ConfigJson = updatedJson };
            StateHasChanged();
        }

        try
        {
            // The other fields come from target, the record found above, with only the config
            // replaced.
            await Api.UpdateCanvasWidgetInstanceAsync(id, new UpdateCanvasWidgetInstanceRequest(
                target.WidgetTypeRef,
                updatedJson,
                target.TabIndex,
                target.StyleJson,
                target.GridX,
                target.GridW,
                target.GridH));
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[SiteBuilder] inline-edit save failed: {ex.Message}");
        }
    }

    /// <summary>
    /// Parses the config as a JSON object, sets one top-level property and serializes the result
    /// compactly. Blank text counts as an empty object. Text that fails to parse, or that is not an
    /// object, such as an array, is replaced by a new object, so anything it held is dropped. The
    /// value is always stored as a JSON string: setting "count" to "3" on {"count":2} gives
    /// {"count":"3"}.
    /// </summary>
    private static string MergeConfigField(string configJson, string field, string value)
    {
        JsonObject root;
        try
        {
            root = JsonNode.Parse(string.IsNullOrWhiteSpace(configJson) ? "{}" : configJson) as JsonObject
                   ?? new JsonObject();
        }
        catch { root = new JsonObject(); }
        // The indexer adds the property when it is missing and replaces it when present.
        root[field] = value;
        return root.ToJsonString();
    }
    // ── Widget action handlers ───────────────────────────────────────────────

    public async Task OnWidgetDropped(Guid regionId, string widgetTypeRef)
    {
        // Creates the dropped type at the end of the region, with defaults taken from its registry
        // parameters. On success a DeleteWidget op is pushed, so Undo removes the widget again. A
        // failed add has already shown a warning, and nothing is pushed.
        var defaultConfig = BuildDefaultConfigJson(widgetTypeRef);
        var created = await AddWidgetInternalAsync(regionId, widgetTypeRef, defaultConfig);
        if (created is not null)
        {
            PushUndo(new UndoOp(UndoOpKind.DeleteWidget, regionId, created));
        }
    }

    /// <summary>
    /// Seeds a config object from the widget's Parameters. Non-empty strings, the first non-empty
    /// entry of a string array, booleans and ints are copied. Empty strings, arrays with no
    /// non-empty entry and all other value types are skipped. Example: {layout: ["", "grid",
    /// "list"], show: true, size: 2.5} gives {"layout":"grid","show":true}, because a double
    /// matches no case.
    /// </summary>
    private string BuildDefaultConfigJson(string widgetTypeRef)
    {
        var module = GetModuleWidget(widgetTypeRef);
        // The property pattern fails when module is null, when Parameters is null, or when Count
        // is zero, and all three cases return "{}".
        if (module?.Parameters is not { Count: > 0 })
            return "{}";

        var seed = new JsonObject();
        foreach (var (key, value) in module.Parameters)
        {
            switch (value)
            {
                case string s when !string.IsNullOrEmpty(s):
                    seed[key] = s;
                    break;
                case string[] arr:
                    var first = arr.FirstOrDefault(a => !string.IsNullOrEmpty(a));
                    if (first is not null)
                        seed[key] = first;
                    break;
                case bool b:
                    seed[key] = b;
                    break;
                case int i:
                    seed[key] = i;
                    break;
            }
        }
        return seed.ToJsonString();
    }

    /// <summary>
    /// Handles a reorder reported by the iframe as instance ids paired with tab indexes. The order
    /// is sent to the server first. Only after the server accepts it does each local record take
    /// its entry's TabIndex as given, and the list positions are left unchanged. No canvas refresh
    /// is made here, and failures are only logged.
    /// </summary>
    [JSInvokable]
    public async Task OnRegionReordered(Guid regionId, List<CanvasReorderEntry> layout)
    {
        // Captures the order before the change, read by TabIndex, for undo. It is null when the
        // region is not loaded, and then no undo op is pushed.
        var previousOrder = _instances.GetValueOrDefault(regionId)?
            .OrderBy(i => i.TabIndex).Select(i => i.Id).ToList();
        // Entries are sorted by TabIndex, and ids that are not GUIDs are dropped. An empty result
        // stops before any call.
        var targetIds = layout.OrderBy(e => e.TabIndex)
            .Select(e => Guid.TryParse(e.InstanceId, out var g) ? g : Guid.Empty)
            .Where(g => g != Guid.Empty)
            .ToList();

        if (targetIds.Count == 0) return;

        try
        {
            await Api.ReorderCanvasWidgetInstancesAsync(regionId, targetIds);
            if (_instances.TryGetValue(regionId, out var list))
            {
                foreach (var entry in layout)
                {
                    if (Guid.TryParse(entry.InstanceId, out var id))
                    {
                        // Rebuilds the list once per entry. Each pass swaps in a copy with the new
                        // TabIndex for one id and keeps every other record.
                        _instances[regionId] = _instances[regionId]
                            .Select(i => i.Id == id ? i with { TabIndex = entry.TabIndex } : i)
                            .ToList();
                    }
                }
            }

            // Stores the order from before the change, so undo sends that order back.
            if (previousOrder is not null)
                PushUndo(new UndoOp(UndoOpKind.ReorderRegion, regionId, TargetOrder: previousOrder));
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[SiteBuilder] reorder failed: {ex.Message}");
        }
    }

    /// <summary>
    /// Handles a drag of an existing widget inside the iframe. The widget is found by searching the
    /// loaded regions, and the new order is built within the region that holds it. Any width
    /// changes are saved one by one, then the full order is sent, the local list is renumbered, an
    /// undo op is pushed and the canvas refreshes. A failure logs and skips the remaining steps, so
    /// width saves already made stay on the server.
    /// </summary>
    [JSInvokable]
    public async Task OnWidgetMoved(string instanceId, string regionId, string? beforeInstanceId, bool asColumn, string? targetInstanceId)
    {
        if (!Guid.TryParse(instanceId, out var movingId)) return;

        Guid rid = Guid.Empty;
        List<CanvasWidgetInstance>? regionList = null;
        foreach (var (id, instances) in _instances)
        {
            if (instances.Any(i => i.Id == movingId))
            {
                rid = id;
                regionList = instances;
                break;
            }
        }
        if (regionList is null)
        {
            Console.WriteLine($"[SiteBuilder] move ignored: widget {movingId} not in any loaded region");
            return;
        }

        // First cannot fail here, because the loop above found the id in this list.
        var moving = regionList.First(i => i.Id == movingId);
        var siblings = regionList.OrderBy(i => i.TabIndex).Select(i => i.Id).ToList();
        var priorOrder = new List<Guid>(siblings);
        siblings.Remove(movingId);

        // Example: siblings by TabIndex [A, B, C, D] with C moved before A. Removing C gives [A,
        // B, D], A is at index 0, and the result is [C, A, B, D]. With a before id that is
        // missing, invalid or not a sibling, C goes to the end: [A, B, D, C].
        int insertIdx = siblings.Count;
        if (Guid.TryParse(beforeInstanceId, out var beforeId) && siblings.Contains(beforeId))
            insertIdx = siblings.IndexOf(beforeId);
        siblings.Insert(insertIdx, movingId);

        // Holds new widths by instance id. When asColumn is set but the target id is invalid or
        // unknown, no width changes are made.
        var widthBumps = new Dictionary<Guid, int>();
        if (asColumn && Guid.TryParse(targetInstanceId, out var tgtId))
        {
            var target = regionList.FirstOrDefault(i => i.Id == tgtId);
            if (target is not null)
            {
                // A target width from 1 to 11 is shared with the moving widget. Any other target
                // width counts as unset, and both widgets get 6. Example: a target of 4 leaves the
                // target alone and sets the moving widget to 4 if it differs. A target of 12 or 0
                // sets both to 6.
                var targetW = target.GridW > 0 && target.GridW < 12 ? target.GridW : 6;
                if (moving.GridW != targetW)
                    widthBumps[movingId] = targetW;
                if (target.GridW <= 0 || target.GridW >= 12)
                    widthBumps[tgtId] = targetW;
            }
        }
        else if (!asColumn)
        {
            // A plain drop sets a widget with a width from 1 to 11 to 12. Widths of 0 or less, or
            // 12 or more, are left as they are.
            if (moving.GridW > 0 && moving.GridW < 12)
                widthBumps[movingId] = 12;
        }

        try
        {
            foreach (var (id, newW) in widthBumps)
            {
                // Each request carries the record's current config, style, order and position,
                // with only the width changed.
                var inst = regionList.First(i => i.Id == id);
                await Api.UpdateCanvasWidgetInstanceAsync(id, new UpdateCanvasWidgetInstanceRequest(
                    inst.WidgetTypeRef, inst.ConfigJson, inst.TabIndex, inst.StyleJson,
                    inst.GridX, newW, inst.GridH));
                UpdateInstanceGridW(id, newW);
                if (_configWidget?.Id == id)
                    _configWidget = _configWidget with { GridW = newW };
            }

            await Api.ReorderCanvasWidgetInstancesAsync(rid, siblings);
            // Rebuilds the region list in the new order, renumbering TabIndex from 0 and dropping
            // ids that are not in the map. It reads the map after the width updates, so the new
            // widths are kept.
            _instances[rid] = siblings
                .Select((id, idx) =>
                {
                    var inst = _instances[rid].FirstOrDefault(i => i.Id == id);
                    return inst is null ? null : inst with { TabIndex = idx };
                })
                .Where(i => i is not null)
                .Select(i => i!)
                .ToList();

            // Undo restores only the order. The width changes made above stay.
            PushUndo(new UndoOp(UndoOpKind.ReorderRegion, rid, TargetOrder: priorOrder));
            await RefreshCanvasAsync();
            StateHasChanged();
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[SiteBuilder] widget move failed: {ex.Message}");
        }
    }

    /// <summary>
    /// Deletes the widget open in the inspector after looking up its region by id. Nothing happens
    /// when nothing is selected or when the widget is in no loaded region.
    /// </summary>
    [JSInvokable]
    public async Task DeleteSelectedWidget()
    {
        if (_configWidget is null) return;
        var widgetId = _configWidget.Id;
        foreach (var (regionId, instances) in _instances)
        {
            var match = instances.FirstOrDefault(i => i.Id == widgetId);
            if (match is not null)
            {
                await OnDeleteWidget(regionId, match);
                return;
            }
        }
    }

    /// <summary>Closing the inspector lets a pending debounced save finish, as selecting does.</summary>
    private void OnCloseConfigPanel()
    {
        _saveCts = null;
        _configWidget = null;
    }

    /// <summary>
    /// pushUndo keeps its default, so a deletion here is always recorded for undo.
    /// </summary>
    private async Task OnDeleteWidget(Guid regionId, CanvasWidgetInstance instance)
    {
        await DeleteWidgetInternalAsync(regionId, instance);
    }

    /// <summary>
    /// Debounced save of config edits from the inspector. The other fields are copied out before
    /// the selection changes, so the delayed request does not depend on later edits to
    /// _configWidget. Both local copies change at once. The previous pending save is then
    /// cancelled, and this one waits 500 ms, so only the last edit in a burst is sent. Example:
    /// edits at 0, 200 and 400 ms lead to one save at about 900 ms with the 400 ms value, followed
    /// by a canvas refresh.
    /// </summary>
    private async Task OnConfigChanged(string newJson)
    {
        if (_configWidget is null) return;

        var instanceId = _configWidget.Id;
        var typeRef = _configWidget.WidgetTypeRef;
        var tabIndex = _configWidget.TabIndex;
        var styleJson = _configWidget.StyleJson;
        var gridX = _configWidget.GridX;
        var gridW = _configWidget.GridW;
        var gridH = _configWidget.GridH;

        _configWidget = _configWidget with { ConfigJson = newJson };

        UpdateInstanceJson(instanceId, newJson);

        _saveCts?.Cancel();
        _saveCts?.Dispose();
        _saveCts = new CancellationTokenSource();
        // The local copy keeps this call's token valid even after _saveCts is replaced or set to
        // null.
        var cts = _saveCts;

        try
        {
            // The token also reaches the API call, so a newer edit can cancel a request already in
            // flight.
            await Task.Delay(500, cts.Token);
            await Api.UpdateCanvasWidgetInstanceAsync(instanceId,
                new UpdateCanvasWidgetInstanceRequest(typeRef, newJson, tabIndex, styleJson, gridX, gridW, gridH),
                cts.Token);
            await RefreshCanvasAsync();
        }
        catch (OperationCanceledException) { }
        catch (Exception ex)
        {
            Console.WriteLine($"[SiteBuilder] auto-save failed: {ex.Message}");
        }
    }

    /// <summary>
    /// Replaces the record in whichever region holds the id with a copy carrying the new config.
    /// The search stops at the first match, and an unknown id changes nothing.
    /// </summary>
    private void UpdateInstanceJson(Guid instanceId, string newJson)
    {
        foreach (var (regionId, instances) in _instances)
        {
            var idx = instances.FindIndex(i => i.Id == instanceId);
            if (idx >= 0)
            {
                // Only an element of the list is replaced. The dictionary itself is not modified,
                // and the loop breaks right away, so the enumeration is not disturbed.
                _instances[regionId][idx] = instances[idx] with { ConfigJson = newJson };
                break;
            }
        }
    }

    /// <summary>
    /// Same debounce as OnConfigChanged, on the shared _saveCts, so a style edit cancels a pending
    /// config save and the reverse. The request carries the current config as well, so a cancelled
    /// config change is still sent with the style. Unlike config and width saves, this one does not
    /// refresh the canvas.
    /// </summary>
    private async Task OnStyleChanged(string newStyleJson)
    {
        if (_configWidget is null) return;

        var instanceId = _configWidget.Id;
        var typeRef = _configWidget.WidgetTypeRef;
        var tabIndex = _configWidget.TabIndex;
        var configJson = _configWidget.ConfigJson;
        var gridX = _configWidget.GridX;
        var gridW = _configWidget.GridW;
        var gridH = _configWidget.GridH;

        _configWidget = _configWidget with { StyleJson = newStyleJson };

        UpdateInstanceStyleJson(instanceId, newStyleJson);

        // Cancelling here also stops a config or width save for this widget that has not finished
        // yet.
        _saveCts?.Cancel();
        _saveCts?.Dispose();
        _saveCts = new CancellationTokenSource();
        var cts = _saveCts;

        try
        {
            await Task.Delay(500, cts.Token);
            await Api.UpdateCanvasWidgetInstanceAsync(instanceId,
                new UpdateCanvasWidgetInstanceRequest(typeRef, configJson, tabIndex, newStyleJson, gridX, gridW, gridH),
                cts.Token);
        }
        catch (OperationCanceledException) { }
        catch (Exception ex)
        {
            Console.WriteLine($"[SiteBuilder] style auto-save failed: {ex.Message}");
        }
    }

    private void UpdateInstanceStyleJson(Guid instanceId, string newStyleJson)
    {
        foreach (var (regionId, instances) in _instances)
        {
            var idx = instances.FindIndex(i => i.Id == instanceId);
            if (idx >= 0)
            {
                _instances[regionId][idx] = instances[idx] with { StyleJson = newStyleJson };
                break;
            }
        }
    }

    /// <summary>
    /// Width changes are saved right away, with no delay. They still use _saveCts, so a later edit
    /// can cancel the request while it is in flight. An unchanged width does nothing.
    /// </summary>
    private async Task OnWidthChanged(int newGridW)
    {
        if (_configWidget is null || _configWidget.GridW == newGridW) return;

        var instanceId = _configWidget.Id;
        var typeRef = _configWidget.WidgetTypeRef;
        var tabIndex = _configWidget.TabIndex;
        var configJson = _configWidget.ConfigJson;
        var styleJson = _configWidget.StyleJson;
        var gridX = _configWidget.GridX;
        var gridH = _configWidget.GridH;

        _configWidget = _configWidget with { GridW = newGridW };

        // Updates the local list and re-renders the inspector with the new width before the
        // request starts. The iframe shows the new width only after the refresh below.
        UpdateInstanceGridW(instanceId, newGridW);
        StateHasChanged();

        _saveCts?.Cancel();
        _saveCts?.Dispose();
        _saveCts = new CancellationTokenSource();
        var cts = _saveCts;

        try
        {
            await Api.UpdateCanvasWidgetInstanceAsync(instanceId,
                new UpdateCanvasWidgetInstanceRequest(typeRef, configJson, tabIndex, styleJson, gridX, newGridW, gridH),
                cts.Token);
            await RefreshCanvasAsync();
        }
        catch (OperationCanceledException) { }
        catch (Exception ex)
        {
            Console.WriteLine($"[SiteBuilder] width change save failed: {ex.Message}");
        }
    }

    /// <summary>
    /// Same lookup and replacement as UpdateInstanceJson, for the width. An unknown id changes
    /// nothing.
    /// </summary>
    private void UpdateInstanceGridW(Guid instanceId, int newGridW)
    {
        foreach (var (regionId, instances) in _instances)
        {
            var idx = instances.FindIndex(i => i.Id == instanceId);
            if (idx >= 0)
            {
                _instances[regionId][idx] = instances[idx] with { GridW = newGridW };
                break;
            }
        }
    }

    /// <summary>
    /// Copies the selected widget's type and both JSON strings. Re-rendering enables the paste
    /// button.
    /// </summary>
    [JSInvokable]
    public void CopySelectedWidget()
    {
        if (_configWidget is null) return;
        _clipboard = new WidgetClipboard(_configWidget.WidgetTypeRef, _configWidget.ConfigJson, _configWidget.StyleJson);
        StateHasChanged();
    }

    /// <summary>
    /// Pastes into the selected widget's region, or into the page's first region when nothing is
    /// selected or the selection is in no loaded region. The copy goes to the end of that region
    /// with default grid values, and Undo deletes it. Without a clipboard, a loaded page or any
    /// region, nothing happens.
    /// </summary>
    [JSInvokable]
    public async Task PasteWidgetAsync()
    {
        if (_clipboard is null || _page is null) return;

        Guid targetRegionId = Guid.Empty;
        if (_configWidget is not null)
        {
            foreach (var (regionId, instances) in _instances)
            {
                if (instances.Any(i => i.Id == _configWidget.Id))
                {
                    targetRegionId = regionId;
                    break;
                }
            }
        }
        // Used when the selection gave no region.
        if (targetRegionId == Guid.Empty)
            targetRegionId = _page.Regions.FirstOrDefault()?.Id ?? Guid.Empty;
        if (targetRegionId == Guid.Empty) return;

        var created = await AddWidgetInternalAsync(
            targetRegionId,
            _clipboard.WidgetTypeRef,
            _clipboard.ConfigJson,
            _clipboard.StyleJson);
        if (created is not null)
        {
            PushUndo(new UndoOp(UndoOpKind.DeleteWidget, targetRegionId, created));
        }
    }

    /// <summary>
    /// A new action clears the redo stack. When the stack grows past MaxUndoSteps the oldest entry
    /// is dropped: ToArray lists a stack from top to bottom, Take keeps the newest entries, and
    /// pushing them in reverse puts the oldest kept one back at the bottom. Example: with 20 ops
    /// held, pushing a 21st leaves ops 2 to 21, with 21 on top.
    /// </summary>
    private void PushUndo(UndoOp op)
    {
        _redoStack.Clear();
        _undoStack.Push(op);
        // Only the push just made can exceed the cap, so at most one entry is dropped per call.
        if (_undoStack.Count > MaxUndoSteps)
        {
            var arr = _undoStack.ToArray();
            _undoStack.Clear();
            foreach (var kept in arr.Take(MaxUndoSteps).Reverse())
                _undoStack.Push(kept);
        }
    }

    /// <summary>
    /// Pops the newest op and runs it, and ExecuteOpAsync pushes its inverse onto the redo stack.
    /// The op is removed even when running it fails, because the helpers report errors rather than
    /// throwing.
    /// </summary>
    [JSInvokable]
    public async Task UndoAsync()
    {
        if (_undoStack.Count == 0) return;
        var op = _undoStack.Pop();
        await ExecuteOpAsync(op, _redoStack);
        StateHasChanged();
    }

    /// <summary>
    /// The inverse goes straight onto the undo stack rather than through PushUndo, so the remaining
    /// redo entries are kept.
    /// </summary>
    [JSInvokable]
    public async Task RedoAsync()
    {
        if (_redoStack.Count == 0) return;
        var op = _redoStack.Pop();
        await ExecuteOpAsync(op, _undoStack);
        StateHasChanged();
    }

    /// <summary>
    /// Runs one history op and pushes its inverse onto the other stack. A re-added widget gets a
    /// new record from the server, added at the end of its region with the default grid values, so
    /// its inverse DeleteWidget refers to the new record. A reorder captures the current order,
    /// read by TabIndex, before applying the saved one.
    /// </summary>
    private async Task ExecuteOpAsync(UndoOp op, Stack<UndoOp> counterpartStack)
    {
        switch (op.Kind)
        {
            case UndoOpKind.DeleteWidget:
                if (op.Widget is not null)
                {
                    counterpartStack.Push(new UndoOp(UndoOpKind.AddWidget, op.RegionId, op.Widget));
                    // The inverse is already on counterpartStack, so pushUndo: false keeps the
                    // helper from adding a second entry to the undo stack.
                    await DeleteWidgetInternalAsync(op.RegionId, op.Widget, pushUndo: false);
                }
                break;
            case UndoOpKind.AddWidget:
                if (op.Widget is not null)
                {
                    var recreated = await AddWidgetInternalAsync(
                        op.RegionId,
                        op.Widget.WidgetTypeRef,
                        op.Widget.ConfigJson,
                        op.Widget.StyleJson);
                    if (recreated is not null)
                        counterpartStack.Push(new UndoOp(UndoOpKind.DeleteWidget, op.RegionId, recreated));
                }
                break;
            case UndoOpKind.ReorderRegion:
                if (op.TargetOrder is not null)
                {
                    // A region missing from the map gives an empty current order.
                    var current = _instances.GetValueOrDefault(op.RegionId)?
                        .OrderBy(i => i.TabIndex).Select(i => i.Id).ToList() ?? new();
                    counterpartStack.Push(new UndoOp(UndoOpKind.ReorderRegion, op.RegionId, TargetOrder: current));
                    await ReorderInternalAsync(op.RegionId, op.TargetOrder);
                }
                break;
        }
    }

    /// <summary>
    /// Creates a widget on the server and appends the returned record to the region's local list. A
    /// failed create shows a warning and returns null. On success the canvas is refreshed and the
    /// new record is returned for the undo history.
    /// </summary>
    private async Task<CanvasWidgetInstance?> AddWidgetInternalAsync(Guid regionId, string widgetTypeRef, string configJson = "{}", string styleJson = "{}")
    {
        CanvasWidgetInstance? created;
        try
        {
            // The new TabIndex is the region's current count, so a region with three widgets gives
            // index 3. The last three request values are fixed at 0, 12 and 3.
            var tabIndex = _instances.GetValueOrDefault(regionId)?.Count ?? 0;
            var createReq = new CreateCanvasWidgetInstanceRequest(regionId, widgetTypeRef, configJson, tabIndex, styleJson, 0, 12, 3);
            created = await Api.AddCanvasWidgetInstanceAsync(createReq);
        }
        catch (Exception ex)
        {
            Toast.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Warning,
                Summary = "Could not add widget",
                Detail = ex.Message,
                Duration = 4000
            });
            return null;
        }

        // A region missing from the map gets a new list.
        if (!_instances.ContainsKey(regionId))
            _instances[regionId] = new List<CanvasWidgetInstance>();
        _instances[regionId].Add(created);
        await RefreshCanvasAsync();
        StateHasChanged();
        return created;
    }

    /// <summary>
    /// Deletes a widget on the server and from the local list. The selection is cleared only after
    /// the delete succeeds. With pushUndo, an AddWidget op holding the deleted record is pushed so
    /// that undo can create it again. A failure shows a toast and skips the refresh.
    /// </summary>
    private async Task DeleteWidgetInternalAsync(Guid regionId, CanvasWidgetInstance widget, bool pushUndo = true)
    {
        // Cancelling the selected widget's pending debounced save first means no update for it is
        // still waiting when the delete is sent.
        if (_configWidget?.Id == widget.Id)
        {
            _saveCts?.Cancel();
            _saveCts?.Dispose();
            _saveCts = null;
        }

        try
        {
            await Api.DeleteCanvasWidgetInstanceAsync(widget.Id);
            if (_instances.TryGetValue(regionId, out var list))
                _instances[regionId] = list.Where(i => i.Id != widget.Id).ToList();
            if (_configWidget?.Id == widget.Id)
                _configWidget = null;
            if (pushUndo)
                PushUndo(new UndoOp(UndoOpKind.AddWidget, regionId, widget));
        }
        catch (Exception ex)
        {
            Toast.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = "Delete failed",
                Detail = ex.Message,
                Duration = 4000
            });
            return;
        }
        await RefreshCanvasAsync();
        StateHasChanged();
    }

    /// <summary>
    /// Sends a full order for a region and rebuilds the local list to match, with TabIndex 0, 1, 2
    /// and so on. Errors are only logged.
    /// </summary>
    private async Task ReorderInternalAsync(Guid regionId, List<Guid> targetOrder)
    {
        try
        {
            await Api.ReorderCanvasWidgetInstancesAsync(regionId, targetOrder);
            if (_instances.TryGetValue(regionId, out var list))
            {
                // The list is built from targetOrder alone. Ids not found locally are dropped, and
                // local widgets the order does not name are dropped too.
                _instances[regionId] = targetOrder
                    .Select((id, idx) =>
                    {
                        var inst = list.FirstOrDefault(i => i.Id == id);
                        return inst is null ? null : inst with { TabIndex = idx };
                    })
                    .Where(i => i is not null)
                    .Select(i => i!)
                    .ToList();
            }
            await RefreshCanvasAsync();
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[SiteBuilder] reorder failed: {ex.Message}");
        }
    }

    // Optional thumbnail picker; the delegate is null when no picker is registered.
    private ISiteThumbnailPickerService? _thumbPicker;
    private ISiteBuilderPreviewService? _previewService;

    private Func<Guid?, Task<ThumbnailPickResult?>>? ThumbnailPickerDelegate
        => _thumbPicker is null ? null : PickThumbnailInternalAsync;

    private async Task<ThumbnailPickResult?> PickThumbnailInternalAsync(Guid? currentAssetId)
        => _thumbPicker is null
            ? null
            : await _thumbPicker.PickAsync(currentAssetId);

    /// <summary>
    /// Saves the settings panel's request. On success it copies all its fields into _page, and the
    /// title, slug and thumbnail URL into the dropdown entry. The canvas is not refreshed.
    /// </summary>
    private async Task OnSavePageSettings(UpdateCanvasPageRequest req)
    {
        if (_page is null) return;
        try
        {
            await Api.UpdateCanvasPageAsync(_page.Id, req);
            var idx = _pages.FindIndex(p => p.Id == _page.Id);
            if (idx >= 0)
                _pages[idx] = _pages[idx] with { Title = req.Title, Slug = req.Slug, ThumbnailUrl = req.ThumbnailUrl };
            _page = _page with
            {
                Title = req.Title,
                Slug = req.Slug,
                SeoTitle = req.SeoTitle,
                SeoDescription = req.SeoDescription,
                OgImage = req.OgImage,
                ThumbnailAssetId = req.ThumbnailAssetId,
                ThumbnailUrl = req.ThumbnailUrl
            };
            Toast.Notify(new NotificationMessage { Severity = NotificationSeverity.Success, Summary = "Page settings saved", Duration = 2500 });
        }
        catch (Exception ex)
        {
            Toast.Notify(new NotificationMessage { Severity = NotificationSeverity.Error, Summary = "Save failed", Detail = ex.Message, Duration = 4000 });
        }
    }

    /// <summary>
    /// Reloads the canvas HTML after the theme editor reports a save.
    /// </summary>
    private async Task OnSiteThemeSaved() => await RefreshCanvasAsync();

    /// <summary>
    /// Finds a registry widget whose component type full name, or whose Id, equals the reference in
    /// an ordinal, case-sensitive comparison. &amp;&amp; binds tighter than ||, so the full-name
    /// test applies only when a named component type exists. The first match wins, and the whole
    /// list is searched on each call.
    /// </summary>
    private ModuleWidget? GetModuleWidget(string typeRef)
    {
        var widgets = Registry.GetAllWidgets();
        return widgets.FirstOrDefault(w =>
            w.ComponentType?.FullName is not null && string.Equals(w.ComponentType.FullName, typeRef, StringComparison.Ordinal) ||
            string.Equals(w.Id, typeRef, StringComparison.Ordinal));
    }

    /// <summary>
    /// Publishes a draft or unpublishes a live page, chosen from the status read at click time.
    /// Only after the call succeeds are _page and its dropdown entry set to "Draft" or "Published".
    /// A failure leaves the status as it was and shows an error.
    /// </summary>
    private async Task OnTogglePublishAsync()
    {
        if (_page is null || _publishBusy) return;
        var isPublished = string.Equals(_page.Status, "Published", StringComparison.OrdinalIgnoreCase);
        _publishBusy = true;
        try
        {
            if (isPublished)
                await Api.UnpublishCanvasPageAsync(_page.Id);
            else
                await Api.PublishCanvasPageAsync(_page.Id);

            var newStatus = isPublished ? "Draft" : "Published";
            _page = _page with { Status = newStatus };
            var listIdx = _pages.FindIndex(p => p.Id == _page.Id);
            if (listIdx >= 0)
                _pages[listIdx] = _pages[listIdx] with { Status = newStatus };

            Toast.Notify(new NotificationMessage
            {
                Severity = isPublished ? NotificationSeverity.Info : NotificationSeverity.Success,
                Summary = isPublished ? "Unpublished" : "Published",
                Detail = isPublished ? "Page reverted to draft." : "Page is now live.",
                Duration = 3000
            });
        }
        catch (Exception ex)
        {
            Toast.Notify(new NotificationMessage { Severity = NotificationSeverity.Error, Summary = "Error", Detail = ex.Message, Duration = 4000 });
        }
        finally
        {
            _publishBusy = false;
        }
    }

    /// <summary>
    /// Shows a confirmation toast. The handlers above save each change as it is made.
    /// </summary>
    private async Task OnSave()
    {
        Toast.Notify(new NotificationMessage { Severity = NotificationSeverity.Success, Summary = "Saved", Detail = "Canvas layout saved.", Duration = 2000 });
        await Task.CompletedTask;
    }

    /// <summary>
    /// Pending saves and refreshes are cancelled first, so nothing runs against the disposed
    /// module. Errors from destroyAll, and a disconnected circuit while the module is released, are
    /// swallowed so the module and the .NET reference are still released.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        _saveCts?.Cancel();
        _saveCts?.Dispose();
        _refreshCts?.Cancel();
        _refreshCts?.Dispose();
        if (_jsModule is not null)
        {
            try { await _jsModule.InvokeVoidAsync("destroyAll"); }
            catch { }
            try { await _jsModule.DisposeAsync(); }
            catch (JSDisconnectedException) { }
        }
        // Released after the module is disposed.
        _dotNetRef?.Dispose();
    }

    /// <summary>
    /// Returns the text after the last dot, so "Shop.Widgets.Banner" gives "Banner". Null or empty
    /// input is returned as it is, and a reference without dots is returned whole.
    /// </summary>
    private static string ShortType(string typeRef)
    {
        if (string.IsNullOrEmpty(typeRef)) return typeRef;
        var parts = typeRef.Split('.');
        return parts.Length <= 1 ? typeRef : parts[^1];
    }
}
