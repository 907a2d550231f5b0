/*
 * Renders a preview card for one canvas widget instance. A hover bar holds a drag handle, the
 * title, hidden type text and action buttons, above a placeholder body showing the widget's icon,
 * title and, when it differs, its short type. OnParametersSet resolves the instance's widget type
 * against the injected registry and stores the match and derived display strings in fields that
 * BuildRenderTree reads. Removal takes two steps: the remove button only sets a private flag that
 * swaps in confirm and cancel buttons, and only confirm raises OnDelete. IsConfiguring, supplied
 * by the host, changes only CSS classes to mark the card as selected.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MelnoLia.AMS.Models;
using MelnoLia.AMS.Services;
using MelnoLia.SiteBuilder.Models;

namespace MelnoLia.SiteBuilder.Components;

/// <summary>
/// Code-behind for the widget preview canvas.
/// Resolves display metadata from the Module Registry and forwards configure / delete
/// requests up to the host page via callbacks.
/// </summary>
public class WidgetPreviewCard : ComponentBase
{
    /// <summary>
    /// Id feeds the card's test id and WidgetTypeRef drives the registry lookup; both are read
    /// without a null check, so the host must always supply an instance.
    /// </summary>
    [Parameter, EditorRequired]
    public CanvasWidgetInstance Instance { get; set; } = null!;

    /// <summary>
    /// When true, adds the selected modifier to the card and the active class to the configure
    /// button; nothing in this component sets it.
    /// </summary>
    [Parameter]
    public bool IsConfiguring { get; set; }

    /// <summary>Raised when the user clicks the Configure button.</summary>
    [Parameter]
    public EventCallback<CanvasWidgetInstance> OnConfigure { get; set; }

    /// <summary>Raised when the user confirms deletion inline.</summary>
    [Parameter]
    public EventCallback<CanvasWidgetInstance> OnDelete { get; set; }

    [Inject]
    private ModuleRegistry Registry { get; set; } = null!;

    /// <summary>
    /// These display strings are recomputed by OnParametersSet on each parameter update, and the
    /// initial icon equals the fallback used when no registry widget matches.
    /// </summary>
    private string _title = string.Empty;
    private string _icon = "widgets";
    private string _shortType = string.Empty;
    /// <summary>
    /// True while the inline remove confirmation replaces the configure and remove buttons.
    /// </summary>
    private bool _confirmingDelete;
    // Registry metadata for the widget this card represents
    private ModuleWidget? _widget;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var seq = 0;

        builder.OpenElement(seq++, "div");
        builder.AddAttribute(seq++, "class", "sb-preview-card " + (IsConfiguring ? "sb-preview-card--selected" : ""));
        builder.AddAttribute(seq++, "data-testid", $"preview-card-{Instance.Id}");

        // Hover bar
        builder.OpenElement(seq++, "div");
        builder.AddAttribute(seq++, "class", "sb-preview-hover-bar");
        builder.AddMarkupContent(seq++,
            "<span class=\"sb-drag-handle\" title=\"Drag to reorder\"><span class=\"material-symbols-outlined\">drag_indicator</span></span>");

        builder.OpenElement(seq++, "span");
        builder.AddAttribute(seq++, "class", "sb-hover-bar-title");
        builder.AddAttribute(seq++, "data-testid", "preview-card-title");
        builder.AddContent(seq++, _title);
        builder.CloseElement();

        builder.OpenElement(seq++, "span");
        builder.AddAttribute(seq++, "data-testid", "preview-card-type");
        // The short type stays in the DOM but hidden, so it can be found by its test id without
        // showing in the hover bar.
        builder.AddAttribute(seq++, "style", "display:none");
        builder.AddContent(seq++, _shortType);
        builder.CloseElement();

        // Confirm-branch frames continue from the hover bar's counter, while the else branch jumps
        // to 100, which keeps the two button sets on separate sequence numbers so the diff swaps
        // them rather than patching one into the other.
        if (_confirmingDelete)
        {
            builder.OpenElement(seq++, "span");
            builder.AddAttribute(seq++, "class", "sb-delete-confirm");
            builder.AddContent(seq++, " Remove? ");

            builder.OpenElement(seq++, "button");
            builder.AddAttribute(seq++, "class", "sb-widget-action-btn danger");
            builder.AddAttribute(seq++, "title", "Confirm remove");
            builder.AddAttribute(seq++, "onclick",
                EventCallback.Factory.Create<MouseEventArgs>(this, ConfirmDelete));
            builder.AddAttribute(seq++, "data-testid", "preview-card-delete-confirm");
            builder.AddMarkupContent(seq++, "<span class=\"material-symbols-outlined\">check</span>");
            builder.CloseElement();

            builder.OpenElement(seq++, "button");
            builder.AddAttribute(seq++, "class", "sb-widget-action-btn");
            builder.AddAttribute(seq++, "title", "Cancel");
            // Handlers use this component as receiver, so Blazor re-renders the card after the
            // flag flips without calling StateHasChanged.
            builder.AddAttribute(seq++, "onclick",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => { _confirmingDelete = false; }));
            builder.AddMarkupContent(seq++, "<span class=\"material-symbols-outlined\">close</span>");
            builder.CloseElement();

            builder.CloseElement();
        }
        else
        {
            seq = 100;

            builder.OpenElement(seq++, "button");
            builder.AddAttribute(seq++, "class", "sb-widget-action-btn " + (IsConfiguring ? "config active" : "config"));
            builder.AddAttribute(seq++, "title", "Configure widget");
            builder.AddAttribute(seq++, "onclick",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => OnConfigure.InvokeAsync(Instance)));
            builder.AddAttribute(seq++, "data-testid", "preview-card-config");
            builder.AddMarkupContent(seq++, "<span class=\"material-symbols-outlined\">settings</span>");
            builder.CloseElement();

            builder.OpenElement(seq++, "button");
            builder.AddAttribute(seq++, "class", "sb-widget-action-btn danger");
            builder.AddAttribute(seq++, "title", "Remove widget");
            builder.AddAttribute(seq++, "onclick",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => { _confirmingDelete = true; }));
            builder.AddAttribute(seq++, "data-testid", "preview-card-delete");
            builder.AddMarkupContent(seq++, "<span class=\"material-symbols-outlined\">delete</span>");
            builder.CloseElement();
        }
        builder.CloseElement();

        // Placeholder body
        seq = 200;
        // The counter is reset to 200 just before this, so the placeholder body gets the same
        // sequence numbers whichever action branch ran, even though the two branches end at
        // different counts.
        builder.OpenElement(seq++, "div");
        builder.AddAttribute(seq++, "class", "sb-preview-placeholder");

        builder.OpenElement(seq++, "div");
        builder.AddAttribute(seq++, "class", "sb-preview-placeholder-icon");
        builder.OpenElement(seq++, "span");
        builder.AddAttribute(seq++, "class", "material-symbols-outlined");
        builder.AddContent(seq++, _icon);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(seq++, "div");
        builder.AddAttribute(seq++, "class", "sb-preview-placeholder-body");
        builder.OpenElement(seq++, "span");
        builder.AddAttribute(seq++, "class", "sb-preview-placeholder-title");
        builder.AddContent(seq++, _title);
        builder.CloseElement();
        // The badge shows only when the title differs from the short type. For example, a registry
        // title "Banner Ad" with reference "Shop.Widgets.Banner" shows the badge "Banner", while
        // an unmatched instance, whose title is its short type, shows none.
        if (!string.IsNullOrEmpty(_shortType) && _shortType != _title)
        {
            builder.OpenElement(seq++, "span");
            builder.AddAttribute(seq++, "class", "sb-preview-placeholder-badge");
            builder.AddContent(seq++, _shortType);
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.CloseElement();

        builder.CloseElement();
    }

    protected override void OnParametersSet()
    {
        // The first registry widget whose component type full name or Id equals the reference
        // under ordinal, case-sensitive comparison wins; with no match, _widget is null and the
        // fallbacks below apply.
        _widget = Registry.GetAllWidgets()
            .FirstOrDefault(w =>
                (w.ComponentType?.FullName is not null &&
                 string.Equals(w.ComponentType.FullName, Instance.WidgetTypeRef, StringComparison.Ordinal)) ||
                string.Equals(w.Id, Instance.WidgetTypeRef, StringComparison.Ordinal));

        _title = _widget?.Title ?? ShortType(Instance.WidgetTypeRef);
        _icon = _widget?.Icon ?? "widgets";
        _shortType = ShortType(Instance.WidgetTypeRef);
    }

    private async Task ConfirmDelete()
    {
        // The flag is cleared before awaiting the parent, so a card the parent keeps shows its
        // normal buttons again.
        _confirmingDelete = false;
        await OnDelete.InvokeAsync(Instance);
    }

    private static string ShortType(string typeRef)
    {
        // Returns the last dot-separated segment: "A.B.Card" gives "Card", a reference without
        // dots comes back unchanged, and a trailing dot gives an empty string.
        if (string.IsNullOrEmpty(typeRef)) return string.Empty;
        var parts = typeRef.Split('.');
        return parts.Length > 1 ? parts[^1] : typeRef;
    }
}
