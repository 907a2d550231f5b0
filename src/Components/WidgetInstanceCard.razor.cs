/*
 * Renders a card for one canvas widget instance with a drag handle, an icon, a title, the short
 * type name and action buttons. OnParametersSet looks up the instance's widget type in the
 * injected registry and caches the title, icon and short type in fields that BuildRenderTree then
 * reads. The remove button does not raise OnDelete; it sets a private flag that swaps the buttons
 * for an inline confirm and cancel pair, and only confirm passes the instance up.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MelnoLia.AMS.Services;
using MelnoLia.SiteBuilder.Models;

namespace MelnoLia.SiteBuilder.Components;

/// <summary>
/// Code-behind for the widget instance management canvas.
/// Resolves display metadata from the Module Registry and forwards configure / delete
/// requests up to the host page via callbacks.
/// </summary>
public class WidgetInstanceCard : ComponentBase
{
    /// <summary>
    /// Id feeds the card's test id and WidgetTypeRef drives the registry lookup; both are read
    /// without a null check, so the host must always supply an instance.
    /// </summary>
    [Parameter, EditorRequired]
    public CanvasWidgetInstance Instance { get; set; } = null!;

    /// <summary>Raised when the user clicks the Configure button.</summary>
    [Parameter]
    public EventCallback<CanvasWidgetInstance> OnConfigure { get; set; }

    /// <summary>Raised when the user confirms deletion inline.</summary>
    [Parameter]
    public EventCallback<CanvasWidgetInstance> OnDelete { get; set; }

    [Inject]
    private ModuleRegistry Registry { get; set; } = null!;

    /// <summary>
    /// These display values are cached by OnParametersSet, and the initial icon matches the
    /// fallback used when no registry widget matches.
    /// </summary>
    private string _title = string.Empty;
    private string _icon = "widgets";
    private string _shortType = string.Empty;
    /// <summary>
    /// True while the inline remove confirmation replaces the configure and remove buttons.
    /// </summary>
    private bool _confirmingDelete;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers come from a running counter, so the frames before the action branch
        // always get 0 to 20.
        var seq = 0;

        builder.OpenElement(seq++, "div");
        builder.AddAttribute(seq++, "class", "sb-widget-card");
        builder.AddAttribute(seq++, "data-testid", $"widget-card-{Instance.Id}");
        builder.AddMarkupContent(seq++,
            "<span class=\"material-symbols-outlined sb-drag-handle\" title=\"Drag to reorder\">drag_indicator</span>");

        // Icon
        builder.OpenElement(seq++, "div");
        builder.AddAttribute(seq++, "class", "sb-widget-card-icon");
        builder.OpenElement(seq++, "span");
        builder.AddAttribute(seq++, "class", "material-symbols-outlined");
        builder.AddContent(seq++, _icon);
        builder.CloseElement();
        builder.CloseElement();

        // Title and type
        builder.OpenElement(seq++, "div");
        builder.AddAttribute(seq++, "class", "sb-widget-card-label");
        builder.OpenElement(seq++, "div");
        builder.AddAttribute(seq++, "class", "sb-widget-card-title");
        builder.AddAttribute(seq++, "data-testid", "widget-card-title");
        builder.AddContent(seq++, _title);
        builder.CloseElement();
        builder.OpenElement(seq++, "div");
        builder.AddAttribute(seq++, "class", "sb-widget-card-type");
        builder.AddAttribute(seq++, "data-testid", "widget-card-type");
        builder.AddContent(seq++, _shortType);
        builder.CloseElement();
        builder.CloseElement();

        // Actions
        builder.OpenElement(seq++, "div");
        builder.AddAttribute(seq++, "class", "sb-widget-card-actions");
        // The confirm branch continues from 21, while the else branch jumps to 100, so the two
        // button sets never share sequence numbers and the diff swaps one set for the other
        // instead of patching attributes across them.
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
            builder.AddAttribute(seq++, "data-testid", "widget-card-delete-confirm");
            builder.AddMarkupContent(seq++, "<span class=\"material-symbols-outlined\">check</span>");
            builder.CloseElement();

            builder.OpenElement(seq++, "button");
            builder.AddAttribute(seq++, "class", "sb-widget-action-btn");
            builder.AddAttribute(seq++, "title", "Cancel");
            // Handlers are created with this component as receiver, so Blazor re-renders the card
            // after the flag changes without an explicit StateHasChanged.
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
            builder.AddAttribute(seq++, "class", "sb-widget-action-btn config");
            builder.AddAttribute(seq++, "title", "Configure widget");
            builder.AddAttribute(seq++, "onclick",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => OnConfigure.InvokeAsync(Instance)));
            builder.AddAttribute(seq++, "data-testid", "widget-card-config");
            builder.AddMarkupContent(seq++, "<span class=\"material-symbols-outlined\">settings</span>");
            builder.CloseElement();

            builder.OpenElement(seq++, "button");
            builder.AddAttribute(seq++, "class", "sb-widget-action-btn danger");
            builder.AddAttribute(seq++, "title", "Remove widget");
            builder.AddAttribute(seq++, "onclick",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => { _confirmingDelete = true; }));
            builder.AddAttribute(seq++, "data-testid", "widget-card-delete");
            builder.AddMarkupContent(seq++, "<span class=\"material-symbols-outlined\">delete</span>");
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.CloseElement();
    }

    protected override void OnParametersSet()
    {
        // The first registry widget whose component type full name or Id equals the reference
        // under ordinal, case-sensitive comparison wins; with no match, widget stays null.
        var widget = Registry.GetAllWidgets()
            .FirstOrDefault(w =>
                (w.ComponentType?.FullName is not null &&
                 string.Equals(w.ComponentType.FullName, Instance.WidgetTypeRef, StringComparison.Ordinal)) ||
                string.Equals(w.Id, Instance.WidgetTypeRef, StringComparison.Ordinal));

        // With no match the title falls back to the short type, so "Shop.Widgets.Banner" shows
        // "Banner" as both title and type.
        _title = widget?.Title ?? ShortType(Instance.WidgetTypeRef);
        _icon = widget?.Icon ?? "widgets";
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
        // dots comes back unchanged, and a trailing dot as in "A.B." gives an empty string.
        if (string.IsNullOrEmpty(typeRef)) return string.Empty;
        var parts = typeRef.Split('.');
        return parts.Length > 1 ? parts[^1] : typeRef;
    }
}
