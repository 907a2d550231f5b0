/*
 * Shows a collapsible side palette of the enabled widgets from the injected registry, grouped by
 * category, with a search box, a grid or list toggle and a collapse control for each category.
 * BuildGroups runs once on init and again on each search keystroke, and caches the filtered,
 * grouped widgets in _groups. BuildRenderTree reads that cache plus _collapsed, _gridView and
 * _paletteCollapsed, which the click handlers change; the component re-renders after each handled
 * event. Dragging an item reports its type reference through OnWidgetDragStart. The rail and the
 * full panel are both rendered every time, and only the root's collapsed class changes between
 * them.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MelnoLia.AMS.Models;
using MelnoLia.AMS.Services;

namespace MelnoLia.SiteBuilder.Components;

public class WidgetPalette : ComponentBase
{
    /// <summary>
    /// Read only inside BuildGroups, so widgets added to the registry after init show up only after
    /// the next search input.
    /// </summary>
    [Inject] private ModuleRegistry Registry { get; set; } = default!;

    [Parameter] public EventCallback<string> OnWidgetSelected { get; set; }
    /// <summary>
    /// Receives the dragged item's type reference, which is the component type's full name, or the
    /// widget Id when ComponentType is null.
    /// </summary>
    [Parameter] public EventCallback<string> OnWidgetDragStart { get; set; }

    /// <summary>
    /// Holds the search text as typed, untrimmed, so the input's value attribute gives back exactly
    /// what the user entered; trimming happens only when matching.
    /// </summary>
    private string _filter = string.Empty;
    private bool _gridView = true;
    /// <summary>
    /// Holds the names of collapsed categories. BuildGroups never clears it, so a category
    /// collapsed before a search is still collapsed when it reappears.
    /// </summary>
    private readonly HashSet<string> _collapsed = new();
    /// <summary>
    /// Rebuilt only by BuildGroups; rendering iterates this list instead of querying the registry.
    /// </summary>
    private List<IGrouping<string, ModuleWidget>> _groups = new();
    /// <summary>
    /// Changes only the root element's class; both the rail and the full panel are still emitted.
    /// </summary>
    private bool _paletteCollapsed = false;

    private void Collapse() => _paletteCollapsed = true;
    private void Expand() => _paletteCollapsed = false;

    /// <summary>
    /// Must run before the first render, because BuildRenderTree iterates _groups.
    /// </summary>
    protected override void OnInitialized() => BuildGroups();

    private void OnFilterInput(ChangeEventArgs e)
    {
        // A null event value becomes an empty string, which BuildGroups treats as no filter.
        _filter = e.Value?.ToString() ?? string.Empty;
        BuildGroups();
    }

    private void BuildGroups()
    {
        // Disabled widgets are dropped before filtering, so they never appear even when their text
        // matches.
        IEnumerable<ModuleWidget> widgets = Registry.GetAllWidgets().Where(w => w.Enabled);

        // A filter of only whitespace counts as no filter, so every enabled widget is listed.
        if (!string.IsNullOrWhiteSpace(_filter))
        {
            // Trimming lets " hero " match a widget titled "Hero".
            var query = _filter.Trim().ToLowerInvariant();
            // A widget matches when the query is a case-insensitive substring of its title,
            // category or description, with a null category or description treated as empty; for
            // example "media" matches the Image widget through its category.
            widgets = widgets.Where(w =>
                w.Title.Contains(query, System.StringComparison.OrdinalIgnoreCase) ||
                (w.Category ?? "").Contains(query, System.StringComparison.OrdinalIgnoreCase) ||
                (w.Description ?? "").Contains(query, System.StringComparison.OrdinalIgnoreCase));
        }

        // Widgets with a null category are grouped under "Other", and groups are sorted by key.
        // ToList materializes the query, so it runs once per rebuild rather than on every render.
        _groups = widgets
            .GroupBy(w => w.Category ?? "Other")
            .OrderBy(g => g.Key)
            .ToList();
    }

    /// <summary>
    /// HashSet.Add returns false when the category is already present, so a second click removes it
    /// and expands the group again.
    /// </summary>
    private void ToggleGroup(string category)
    {
        if (!_collapsed.Add(category))
            _collapsed.Remove(category);
    }

    /// <summary>
    /// Items built inside the loops reuse the same sequence numbers and carry no key, so the
    /// renderer's diff matches them by position.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "sb-palette " + (_paletteCollapsed ? "collapsed" : ""));
        builder.AddAttribute(2, "data-testid", "sb-palette");

        // Collapsed rail
        builder.OpenElement(3, "button");
        builder.AddAttribute(4, "type", "button");
        builder.AddAttribute(5, "class", "sb-palette-rail");
        builder.AddAttribute(6, "title", "Show widget palette");
        // The rail is the only control that sets _paletteCollapsed back to false.
        builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Expand));
        builder.AddAttribute(8, "data-testid", "palette-rail");
        builder.AddMarkupContent(9, "<span class=\"material-symbols-outlined sb-palette-rail-icon\">widgets</span>\n        ");
        builder.AddMarkupContent(10, "<span class=\"sb-palette-rail-label\">Widgets</span>\n        ");
        builder.AddMarkupContent(11, "<span class=\"material-symbols-outlined sb-palette-rail-chevron\">chevron_right</span>");
        builder.CloseElement();
        builder.AddMarkupContent(12, "\n\n    ");

        // Expanded palette
        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "sb-palette-full");

        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "sb-palette-header");
        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "sb-palette-header-row");

        builder.OpenElement(19, "div");
        builder.AddAttribute(20, "class", "sb-palette-search");
        builder.AddMarkupContent(21, "<span class=\"material-symbols-outlined sb-palette-search-icon\">search</span>\n                ");
        builder.OpenElement(22, "input");
        builder.AddAttribute(23, "type", "text");
        builder.AddAttribute(24, "placeholder", "Search widgets…");
        // Written from _filter on every render, so the box and the active filter stay in step.
        builder.AddAttribute(25, "value", _filter);
        // oninput fires on every keystroke, so the groups are rebuilt as the user types rather
        // than on blur.
        builder.AddAttribute(26, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnFilterInput));
        builder.AddAttribute(27, "data-testid", "palette-search");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(28, "\n            ");

        builder.OpenElement(29, "button");
        builder.AddAttribute(30, "class", "sb-palette-view-toggle " + (_gridView ? "active" : ""));
        builder.AddAttribute(31, "title", _gridView ? "Switch to list view" : "Switch to grid view");
        // Changes only how items are drawn; _groups is not rebuilt.
        builder.AddAttribute(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _gridView = !_gridView; }));
        builder.AddAttribute(33, "data-testid", "palette-view-toggle");
        builder.OpenElement(34, "span");
        builder.AddAttribute(35, "class", "material-symbols-outlined");
        // The icon names the view the button switches to, not the current one.
        builder.AddContent(36, _gridView ? "view_list" : "grid_view");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(37, "\n            ");

        builder.OpenElement(38, "button");
        builder.AddAttribute(39, "class", "sb-palette-collapse-btn");
        builder.AddAttribute(40, "title", "Collapse palette");
        builder.AddAttribute(41, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Collapse));
        builder.AddAttribute(42, "data-testid", "palette-collapse");
        builder.AddMarkupContent(43, "<span class=\"material-symbols-outlined\">chevron_left</span>");
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(44, "\n\n    ");

        builder.OpenElement(45, "div");
        builder.AddAttribute(46, "class", "sb-palette-body");
        builder.AddAttribute(47, "data-testid", "palette-body");

        foreach (var group in _groups)
        {
            var category = group.Key;
            // Collapse state is keyed by category name alone, so the same category name under any
            // filter shares one state.
            var isCollapsed = _collapsed.Contains(category);

            builder.OpenElement(48, "div");
            builder.AddAttribute(49, "class", "sb-palette-group");
            // For example, the Content group gets the test id "palette-group-Content".
            builder.AddAttribute(50, "data-testid", "palette-group-" + category);

            builder.OpenElement(51, "div");
            builder.AddAttribute(52, "class", "sb-palette-group-header " + (isCollapsed ? "collapsed" : ""));
            // category is a local variable in each iteration, so each header's lambda toggles its
            // own group.
            builder.AddAttribute(53, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleGroup(category)));
            builder.OpenElement(54, "span");
            builder.AddContent(55, category);
            builder.CloseElement();
            builder.AddMarkupContent(56, "\n                    ");
            builder.AddMarkupContent(57, "<span class=\"material-symbols-outlined\">expand_more</span>");
            builder.CloseElement();

            // A collapsed group still renders its header, so it can be expanded again.
            if (!isCollapsed)
            {
                if (_gridView)
                {
                    builder.OpenElement(58, "div");
                    builder.AddAttribute(59, "class", "sb-palette-grid");
                    foreach (var widget in group)
                    {
                        // For example, the Hero widget yields the namespace-qualified name of
                        // HeroWidget. The same value goes into data-sb-typeref and into the drag
                        // callback, so both report the same reference.
                        var typeRef = widget.ComponentType?.FullName ?? widget.Id;
                        builder.OpenElement(60, "div");
                        builder.AddAttribute(61, "class", "sb-palette-grid-item");
                        builder.AddAttribute(62, "draggable", "true");
                        builder.AddAttribute(63, "data-sb-typeref", typeRef);
                        // When Icon is null, the "widgets" icon is used both here and in the
                        // visible icon below.
                        builder.AddAttribute(64, "data-sb-icon", widget.Icon ?? "widgets");
                        builder.AddAttribute(65, "data-sb-title", widget.Title);
                        // In grid view the tooltip falls back to the title when there is no
                        // description.
                        builder.AddAttribute(66, "title", widget.Description ?? widget.Title);
                        // The drag event arguments are discarded; only typeRef is passed to the
                        // parent.
                        builder.AddAttribute(67, "ondragstart", EventCallback.Factory.Create<DragEventArgs>(this, (DragEventArgs _) => OnWidgetDragStart.InvokeAsync(typeRef)));
                        builder.AddAttribute(68, "data-testid", "palette-widget-" + widget.Id);
                        builder.OpenElement(69, "div");
                        builder.AddAttribute(70, "class", "sb-palette-grid-item-icon");
                        builder.OpenElement(71, "span");
                        builder.AddAttribute(72, "class", "material-symbols-outlined");
                        builder.AddContent(73, widget.Icon ?? "widgets");
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.AddMarkupContent(74, "\n                                    ");
                        builder.OpenElement(75, "span");
                        builder.AddAttribute(76, "class", "sb-palette-grid-item-name");
                        builder.AddContent(77, widget.Title);
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(78, "div");
                    builder.AddAttribute(79, "class", "sb-palette-items");
                    foreach (var widget in group)
                    {
                        // Derived the same way as in grid view, so switching views does not change
                        // what a drag reports.
                        var typeRef = widget.ComponentType?.FullName ?? widget.Id;
                        builder.OpenElement(80, "div");
                        builder.AddAttribute(81, "class", "sb-palette-widget");
                        builder.AddAttribute(82, "draggable", "true");
                        builder.AddAttribute(83, "data-sb-typeref", typeRef);
                        builder.AddAttribute(84, "data-sb-icon", widget.Icon ?? "widgets");
                        builder.AddAttribute(85, "data-sb-title", widget.Title);
                        builder.AddAttribute(86, "title", widget.Description);
                        builder.AddAttribute(87, "ondragstart", EventCallback.Factory.Create<DragEventArgs>(this, (DragEventArgs _) => OnWidgetDragStart.InvokeAsync(typeRef)));
                        builder.AddAttribute(88, "data-testid", "palette-widget-" + widget.Id);
                        builder.OpenElement(89, "div");
                        builder.AddAttribute(90, "class", "sb-palette-widget-icon");
                        builder.OpenElement(91, "span");
                        builder.AddAttribute(92, "class", "material-symbols-outlined");
                        builder.AddContent(93, widget.Icon ?? "widgets");
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.AddMarkupContent(94, "\n                                    ");
                        builder.OpenElement(95, "div");
                        builder.AddAttribute(96, "class", "sb-palette-widget-info");
                        builder.OpenElement(97, "div");
                        builder.AddAttribute(98, "class", "sb-palette-widget-name");
                        builder.AddContent(99, widget.Title);
                        builder.CloseElement();
                        // The description line is omitted when Description is null or empty, which
                        // leaves only the name.
                        if (!string.IsNullOrEmpty(widget.Description))
                        {
                            builder.OpenElement(100, "div");
                            builder.AddAttribute(101, "class", "sb-palette-widget-desc");
                            builder.AddContent(102, widget.Description);
                            builder.CloseElement();
                        }
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
            }

            builder.CloseElement();
        }

        // Shown when the registry has no enabled widgets or the filter matches nothing. The filter
        // is added with AddContent, so it is text-encoded instead of parsed as markup.
        if (!_groups.Any())
        {
            builder.OpenElement(103, "div");
            builder.AddAttribute(104, "style", "padding: 1.5rem; text-align: center; color: var(--ss-text-muted);");
            builder.AddMarkupContent(105, "<span class=\"material-symbols-outlined\" style=\"font-size: 32px; display: block; margin-bottom: 0.5rem;\">search_off</span>\n                No widgets match \"");
            builder.AddContent(106, _filter);
            builder.AddMarkupContent(107, "\"\n            ");
            builder.CloseElement();
        }

        // Closes the body, then the full panel, then the root element, in that order.
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }
}
