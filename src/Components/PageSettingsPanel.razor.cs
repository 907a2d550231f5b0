/*
 * Edits page-level settings in a Blazor component whose markup is built by hand in a
 * RenderTreeBuilder. OnParametersSet copies the incoming CanvasPageDetail into private fields. The
 * text boxes bind two-way to those fields, and the save handler trims them into an
 * UpdateCanvasPageRequest that it passes to OnSave. The thumbnail section appears only when the
 * host supplies PickThumbnailAsync. Picking or removing a thumbnail changes only the local asset
 * id and URL until Save is clicked. _saving and _saveSuccess are set by the save handler and read
 * by the render code to drive the busy button and the confirmation message.
 */
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using Radzen.Blazor;
using MelnoLia.SiteBuilder.Models;

namespace MelnoLia.SiteBuilder.Components;

/// <summary>
/// Inspector panel for page-level settings.
/// Provides form fields for page title, slug, thumbnail and SEO metadata.
/// Save button emits OnSave with the edited values.
/// </summary>
public class PageSettingsPanel : ComponentBase
{
    // ─── Parameters ───────────────────────────────────────────────────

    [Parameter, EditorRequired]
    public CanvasPageDetail Page { get; set; } = null!;

    /// <summary>
    /// Awaited by OnSaveClicked. If the awaited task throws, the success message stays hidden and
    /// the exception leaves the handler after _saving is reset.
    /// </summary>
    [Parameter]
    public EventCallback<UpdateCanvasPageRequest> OnSave { get; set; }

    /// <summary>
    /// Optional callback that opens the Media Library in picker mode. Returns the picked asset info,
    /// or null if cancelled. Provided by the consumer hosting the overlay.
    /// </summary>
    [Parameter]
    public Func<Guid?, Task<ThumbnailPickResult?>>? PickThumbnailAsync { get; set; }

    // ─── State ────────────────────────────────────────────────────────

    /// <summary>The page value the edit fields were last copied from.</summary>
    private CanvasPageDetail? _editedPage;
    /// <summary>
    /// Starts empty but is overwritten from Page in OnParametersSet, which Blazor runs before the
    /// first render, so Trim on save has a string to work on.
    /// </summary>
    private string _title = string.Empty;
    private string _slug = string.Empty;
    /// <summary>
    /// The optional SEO fields are sent as null on save when they are null, empty or whitespace.
    /// </summary>
    private string? _seoTitle;
    private string? _seoDescription;
    private string? _ogImage;
    /// <summary>
    /// The asset id and the URL always change as a pair: a pick sets both and a removal clears
    /// both. Whether _thumbnailUrl is null decides which thumbnail buttons render.
    /// </summary>
    private Guid? _thumbnailAssetId;
    private string? _thumbnailUrl;
    /// <summary>
    /// _saving feeds the save button's IsBusy, and _saveSuccess controls the "Settings saved"
    /// message below it.
    /// </summary>
    private bool _saving;
    private bool _saveSuccess;

    // ─── Rendering ────────────────────────────────────────────────────

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed literals that Blazor's diffing uses to match render frames
        // between renders. Each one must stay unique and constant per source position, so new
        // markup needs new numbers, not reused or computed ones.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "sb-page-settings");
        builder.AddAttribute(2, "data-testid", "sb-page-settings");

        // Header
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "sb-page-settings-header");
        // Markup content is inserted as raw HTML, so these fragments are static and never carry
        // user input.
        builder.AddMarkupContent(5, "<span class=\"material-symbols-outlined\">article</span>\n        ");
        builder.OpenComponent<RadzenText>(6);
        builder.AddComponentParameter(7, "TextStyle", TextStyle.Body2);
        builder.AddComponentParameter(8, "Style", "margin:0; font-weight:600; color:var(--ss-text-primary);");
        builder.AddComponentParameter(9, "ChildContent", (RenderFragment)(content =>
            content.AddMarkupContent(10, "\n            Page Settings\n        ")));
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(11, "\n\n    ");

        // Identity section
        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "sb-page-settings-section");
        builder.AddMarkupContent(14, "<div class=\"sb-page-settings-section-label\">Identity</div>\n\n        ");

        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "sb-page-settings-field");
        builder.AddMarkupContent(17, "<label>Page Title</label>\n            ");
        builder.OpenComponent<RadzenTextBox>(18);
        builder.AddComponentParameter(19, "Style", "width:100%; font-size:0.82rem;");
        builder.AddComponentParameter(20, "data-testid", "ps-title");
        // Value, ValueChanged and ValueExpression together make a two-way binding. ValueChanged
        // writes the typed text back into the field, and because the callback is created with this
        // as receiver, the component re-renders afterwards.
        builder.AddComponentParameter(21, "Value", _title);
        builder.AddComponentParameter(22, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { _title = value; }));
        // ValueExpression gives Radzen an expression pointing at the bound field, which it uses to
        // identify that field.
        builder.AddComponentParameter(23, "ValueExpression", (Expression<Func<string>>)(() => _title));
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(24, "\n\n        ");

        builder.OpenElement(25, "div");
        builder.AddAttribute(26, "class", "sb-page-settings-field");
        builder.AddMarkupContent(27, "<label>Slug</label>\n            ");
        builder.OpenComponent<RadzenTextBox>(28);
        builder.AddComponentParameter(29, "Style", "width:100%; font-size:0.78rem; font-family:monospace;");
        builder.AddComponentParameter(30, "Placeholder", "e.g. about-us");
        builder.AddComponentParameter(31, "data-testid", "ps-slug");
        // Bound the same way as the title. The slug is saved only trimmed; no other shaping is
        // applied here.
        builder.AddComponentParameter(32, "Value", _slug);
        builder.AddComponentParameter(33, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { _slug = value; }));
        builder.AddComponentParameter(34, "ValueExpression", (Expression<Func<string>>)(() => _slug));
        builder.CloseComponent();
        builder.AddMarkupContent(35, "\n            ");
        builder.AddMarkupContent(36, "<div style=\"font-size:0.66rem; color:var(--ss-text-muted); margin-top:0.2rem;\">\n                Changing the slug will break existing external links.\n            </div>");
        builder.CloseElement();

        // The layout is shown read-only and only when LayoutCode is non-empty. It is not part of
        // the save request, so this panel cannot change it.
        if (!string.IsNullOrEmpty(Page.LayoutCode))
        {
            builder.OpenElement(37, "div");
            builder.AddAttribute(38, "class", "sb-page-settings-field");
            builder.AddMarkupContent(39, "<label>Layout</label>\n                ");
            builder.OpenElement(40, "div");
            builder.AddAttribute(41, "class", "sb-page-settings-readonly");
            builder.AddAttribute(42, "data-testid", "ps-layout");
            builder.AddContent(43, Page.LayoutCode);
            builder.CloseElement();
            builder.CloseElement();
        }

        // Without a picker delegate there is no way to choose an asset, so the whole thumbnail
        // field is omitted. Any thumbnail already on the page is still sent back unchanged on
        // save.
        if (PickThumbnailAsync != null)
        {
            builder.OpenElement(44, "div");
            builder.AddAttribute(45, "class", "sb-page-settings-field");
            builder.AddAttribute(46, "data-testid", "ps-thumbnail-section");
            builder.AddMarkupContent(47, "<label>Thumbnail</label>");

            // Any non-null URL shows a preview with Change and Remove buttons; null shows a single
            // Choose button. Both Change and Choose call the same pick handler.
            if (_thumbnailUrl != null)
            {
                builder.OpenElement(48, "div");
                builder.AddAttribute(49, "style", "margin-bottom:0.4rem; border-radius:4px; overflow:hidden; border:1px solid var(--ss-border-subtle);");
                builder.OpenElement(50, "img");
                builder.AddAttribute(51, "src", _thumbnailUrl);
                builder.AddAttribute(52, "alt", "Page thumbnail");
                builder.AddAttribute(53, "style", "width:100%; max-height:72px; object-fit:cover; display:block;");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(54, "\n                    ");

                builder.OpenElement(55, "div");
                builder.AddAttribute(56, "style", "display:flex; gap:4px;");

                builder.OpenComponent<RadzenButton>(57);
                builder.AddComponentParameter(58, "Text", "Change");
                builder.AddComponentParameter(59, "Icon", "photo_library");
                builder.AddComponentParameter(60, "Size", ButtonSize.ExtraSmall);
                builder.AddComponentParameter(61, "ButtonStyle", ButtonStyle.Light);
                // Change passes the current asset id to the picker, so the host can use the
                // existing selection.
                builder.AddComponentParameter(62, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, OnPickThumbnailAsync));
                builder.AddComponentParameter(63, "Style", "flex:1; font-size:0.74rem;");
                builder.AddComponentParameter(64, "data-testid", "ps-thumbnail-change");
                builder.CloseComponent();
                builder.AddMarkupContent(65, "\n                        ");

                builder.OpenComponent<RadzenButton>(66);
                builder.AddComponentParameter(67, "Icon", "delete_outline");
                builder.AddComponentParameter(68, "Size", ButtonSize.ExtraSmall);
                builder.AddComponentParameter(69, "ButtonStyle", ButtonStyle.Danger);
                // Removing clears the local id and URL, and the re-render that follows the
                // callback swaps the preview for the Choose button.
                builder.AddComponentParameter(70, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, OnRemoveThumbnail));
                builder.AddComponentParameter(71, "data-testid", "ps-thumbnail-remove");
                builder.CloseComponent();

                builder.CloseElement();
            }
            else
            {
                builder.OpenComponent<RadzenButton>(72);
                builder.AddComponentParameter(73, "Text", "Choose Thumbnail");
                builder.AddComponentParameter(74, "Icon", "photo_library");
                builder.AddComponentParameter(75, "Size", ButtonSize.ExtraSmall);
                builder.AddComponentParameter(76, "ButtonStyle", ButtonStyle.Light);
                builder.AddComponentParameter(77, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, OnPickThumbnailAsync));
                builder.AddComponentParameter(78, "Style", "width:100%; font-size:0.74rem;");
                builder.AddComponentParameter(79, "data-testid", "ps-thumbnail-pick");
                builder.CloseComponent();
            }

            builder.CloseElement();
        }

        // Closes the Identity section div, which wraps the title, slug, optional layout and
        // optional thumbnail fields.
        builder.CloseElement();
        builder.AddMarkupContent(80, "\n\n    ");

        // SEO section
        builder.OpenElement(81, "div");
        builder.AddAttribute(82, "class", "sb-page-settings-section");
        builder.AddMarkupContent(83, "<div class=\"sb-page-settings-section-label\">SEO</div>\n\n        ");

        builder.OpenElement(84, "div");
        builder.AddAttribute(85, "class", "sb-page-settings-field");
        builder.AddMarkupContent(86, "<label>SEO Title <span style=\"color:var(--ss-text-muted);font-size:0.62rem;\">(max 70 chars)</span></label>\n            ");
        builder.OpenComponent<RadzenTextBox>(87);
        builder.AddComponentParameter(88, "Style", "width:100%; font-size:0.82rem;");
        // The cast boxes the limit as long? for the MaxLength parameter; a plain int literal would
        // box as a different type than the one passed here.
        builder.AddComponentParameter(89, "MaxLength", (long?)70L);
        builder.AddComponentParameter(90, "Placeholder", "Falls back to page title");
        builder.AddComponentParameter(91, "data-testid", "ps-seo-title");
        builder.AddComponentParameter(92, "Value", _seoTitle);
        builder.AddComponentParameter(93, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { _seoTitle = value; }));
        // The null-forgiving operator lets the nullable field fit the Func<string> expression
        // type; the bound value itself can still be null.
        builder.AddComponentParameter(94, "ValueExpression", (Expression<Func<string>>)(() => _seoTitle!));
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(95, "\n\n        ");

        builder.OpenElement(96, "div");
        builder.AddAttribute(97, "class", "sb-page-settings-field");
        builder.AddMarkupContent(98, "<label>Meta Description <span style=\"color:var(--ss-text-muted);font-size:0.62rem;\">(max 160 chars)</span></label>\n            ");
        builder.OpenComponent<RadzenTextArea>(99);
        builder.AddComponentParameter(100, "Style", "width:100%; font-size:0.82rem; min-height:70px; resize:vertical;");
        builder.AddComponentParameter(101, "MaxLength", (long?)160L);
        builder.AddComponentParameter(102, "Placeholder", "Brief page summary for search engines");
        builder.AddComponentParameter(103, "data-testid", "ps-seo-desc");
        builder.AddComponentParameter(104, "Value", _seoDescription);
        builder.AddComponentParameter(105, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { _seoDescription = value; }));
        // Same binding pattern as the SEO title. The 160 limit is enforced by the text area's
        // MaxLength, not by the save handler.
        builder.AddComponentParameter(106, "ValueExpression", (Expression<Func<string>>)(() => _seoDescription!));
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(107, "\n\n        ");

        builder.OpenElement(108, "div");
        builder.AddAttribute(109, "class", "sb-page-settings-field");
        builder.AddMarkupContent(110, "<label>OG Image URL</label>\n            ");
        builder.OpenComponent<RadzenTextBox>(111);
        builder.AddComponentParameter(112, "Style", "width:100%; font-size:0.78rem;");
        builder.AddComponentParameter(113, "Placeholder", "https://...");
        builder.AddComponentParameter(114, "data-testid", "ps-og-image");
        builder.AddComponentParameter(115, "Value", _ogImage);
        builder.AddComponentParameter(116, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { _ogImage = value; }));
        // The OG image URL is only trimmed and blank-checked on save, with no format check here.
        builder.AddComponentParameter(117, "ValueExpression", (Expression<Func<string>>)(() => _ogImage!));
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
        builder.AddMarkupContent(118, "\n\n    ");

        // Save row
        builder.OpenElement(119, "div");
        builder.AddAttribute(120, "class", "sb-page-settings-save-row");
        builder.OpenComponent<RadzenButton>(121);
        builder.AddComponentParameter(122, "Text", "Save Page Settings");
        builder.AddComponentParameter(123, "Icon", "save");
        builder.AddComponentParameter(124, "ButtonStyle", ButtonStyle.Primary);
        builder.AddComponentParameter(125, "Size", ButtonSize.Small);
        builder.AddComponentParameter(126, "Style", "width:100%;");
        // While a save is awaited, IsBusy shows the button's busy state.
        builder.AddComponentParameter(127, "IsBusy", _saving);
        // Clicks run OnSaveClicked, which sets the flags read by this button and the success
        // message.
        builder.AddComponentParameter(128, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, OnSaveClicked));
        builder.AddComponentParameter(129, "data-testid", "ps-save");
        builder.CloseComponent();

        // Shown only after a save that did not throw, and only until the next save click or
        // new page value.
        if (_saveSuccess)
        {
            builder.AddMarkupContent(130, "<div class=\"sb-page-settings-save-success\"><span class=\"material-symbols-outlined\">check_circle</span>\n                Settings saved\n            </div>");
        }

        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Copies the page into local edit fields when a different page value arrives, such as another
    /// page or the page as saved. A parent re-render with the same page keeps unsaved edits,
    /// including a thumbnail picked or removed here. A new page value also hides the success
    /// message.
    /// </summary>
    protected override void OnParametersSet()
    {
        // Reference equality, not value equality, decides whether to reload. A parent re-render
        // passing the same instance returns here and keeps edits. A new object with identical
        // values still overwrites every field.
        if (ReferenceEquals(Page, _editedPage)) return;
        _editedPage = Page;
        _title = Page.Title;
        _slug = Page.Slug;
        _seoTitle = Page.SeoTitle;
        _seoDescription = Page.SeoDescription;
        _ogImage = Page.OgImage;
        _thumbnailAssetId = Page.ThumbnailAssetId;
        _thumbnailUrl = Page.ThumbnailUrl;
        // This clears the saved confirmation whenever a new page value arrives, such as a different
        // page or the parent's copy after saving.
        _saveSuccess = false;
    }

    private async Task OnSaveClicked()
    {
        // Clears any previous confirmation before the new attempt, so a failed save never leaves
        // an old "Settings saved" showing.
        _saving = true;
        _saveSuccess = false;
        // Queues a render now, so the busy state and the hidden message appear before OnSave is
        // awaited.
        StateHasChanged();

        try
        {
            // Text fields are trimmed; for example, "  About Us " becomes "About Us". Optional
            // fields that are blank or whitespace, such as "   ", become null. The thumbnail URL
            // is not trimmed, only sent as null when blank.
            await OnSave.InvokeAsync(new UpdateCanvasPageRequest(
                _title.Trim(),
                _slug.Trim(),
                string.IsNullOrWhiteSpace(_seoTitle) ? null : _seoTitle.Trim(),
                string.IsNullOrWhiteSpace(_seoDescription) ? null : _seoDescription.Trim(),
                string.IsNullOrWhiteSpace(_ogImage) ? null : _ogImage.Trim(),
                _thumbnailAssetId, string.IsNullOrWhiteSpace(_thumbnailUrl) ? null : _thumbnailUrl));

            // Reached only when the OnSave task completes without throwing.
            _saveSuccess = true;
        }
        finally
        {
            // Runs on success and on failure, so the button never stays busy. The event callback's
            // completion triggers the re-render that shows the result.
            _saving = false;
        }
    }

    private async Task OnPickThumbnailAsync()
    {
        // The pick buttons render only when the delegate is set, but the handler still returns
        // early if it is null.
        if (PickThumbnailAsync == null) return;

        // A null result means the picker was cancelled, and the current thumbnail is kept
        // unchanged.
        var result = await PickThumbnailAsync(_thumbnailAssetId);
        if (result != null)
        {
            // Both values come from the same result, so the preview URL always matches the asset
            // id sent on save.
            _thumbnailAssetId = result.AssetId;
            _thumbnailUrl = result.Url;
        }
    }

    /// <summary>
    /// Clears the thumbnail only in local state. It is persisted only when Save is clicked, and a
    /// different page value before that restores the page's thumbnail.
    /// </summary>
    private void OnRemoveThumbnail()
    {
        _thumbnailAssetId = null;
        _thumbnailUrl = null;
    }
}
