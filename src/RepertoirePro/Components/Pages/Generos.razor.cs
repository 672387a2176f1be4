/*
 * Renders the genre management page at /generos: on startup it loads every genre from the
 * repository, sorts them by name and shows them in a table that a search box filters as the user
 * types. Creating and editing both go through one modal dialog whose form edits the working copy
 * held in model, and Save picks add or update by whether IdGenero is 0. Save and Delete both write
 * through the repository and then reload the whole list. All state lives in the private fields,
 * which the handlers change. Because every EventCallback is created with this as receiver, Blazor
 * re-renders the component after each handler finishes.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using RepertoirePro.Domain.Entities;
using RepertoirePro.Domain.Interfaces;
using RepertoirePro.Application.Helpers;
using RepertoirePro.Resources.Localization;


namespace RepertoirePro.Components.Pages;

[Route ("/generos")]
public class Generos: ComponentBase
{
    /// <summary>
    /// Attribute name added with no value to every element, so the page's scoped styles match them;
    /// the same text also appears inside the raw markup strings below, so changing it means
    /// changing those literals too.
    /// </summary>
    private const string Scope = "b-jw3anpuk5s";

    [Inject]  private IStringLocalizer<AppResources> L { get; set; } = null!;
    [Inject] private IBaseRepository<Genero> GeneroRepo { get; set; } = null!;


    /// <summary>
    /// Full sorted list from the last successful LoadData; rows are never edited in place, and the
    /// table shows FilteredList, which is derived from this list on each render.
    /// </summary>
    private List<Genero> allItems = new();
    /// <summary>
    /// Starts true so the first render, which can happen before OnInitializedAsync finishes, shows
    /// the spinner instead of an empty table.
    /// </summary>
    private bool loading = true;
    private string searchTerm = "";
    private bool showModal = false;
    /// <summary>
    /// Working copy bound to the modal input; an IdGenero of 0 marks a genre that is not yet
    /// stored.
    /// </summary>
    private Genero model = new();

    /// <summary>
    /// Sequence numbers are fixed per position in the markup, not per element produced: every row
    /// in the loop reuses 75–106, which lets the diff match rows across renders. Each OpenElement
    /// must be paired with a CloseElement in the same branch, or the tree is left unbalanced.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Closes just before the modal block, so the overlay is a sibling of the page content and
        // can appear whether or not loading is set.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "page-container");
        builder.AddAttribute(2, Scope);

        // Header with title and "new" button
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "header-section");
        builder.AddAttribute(5, Scope);
        builder.OpenElement(6, "h1");
        builder.AddAttribute(7, "class", "page-title");
        builder.AddAttribute(8, Scope);
        builder.AddContent(9, L["GenresMusical"]);
        builder.CloseElement();
        builder.AddMarkupContent(10, "\r\n        ");
        builder.OpenElement(11, "button");
        builder.AddAttribute(12, "class", "btn-main btn-add");
        builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PrepareNew));
        builder.AddAttribute(14, Scope);
        builder.AddMarkupContent(15, "<span b-jw3anpuk5s>+</span> ");
        builder.AddContent(16, L["New"]);
        builder.AddContent(17, " ");
        builder.AddContent(18, L["Genre"]);
        builder.CloseElement();
        builder.CloseElement();

        // While loading, the filter and the table are left out entirely and only the spinner is
        // drawn.
        if (loading)
        {
            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "loading-box");
            builder.AddAttribute(21, Scope);
            builder.AddMarkupContent(22, "<div class=\"spinner\" b-jw3anpuk5s></div>\r\n            ");
            builder.OpenElement(23, "p");
            builder.AddAttribute(24, Scope);
            builder.AddContent(25, L["LoadingGenres"]);
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            // Filter
            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "filter-box");
            builder.AddAttribute(28, Scope);
            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "class", "filter-grid");
            builder.AddAttribute(31, Scope);
            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "form-item");
            builder.AddAttribute(34, Scope);
            builder.OpenElement(35, "label");
            builder.AddAttribute(36, Scope);
            builder.AddContent(37, L["SearchByName"]);
            builder.CloseElement();
            builder.AddMarkupContent(38, "\r\n                    ");
            builder.OpenElement(39, "input");
            builder.AddAttribute(40, "class", "form-input");
            builder.AddAttribute(41, "placeholder", L["SearchGenrePlaceholder"]);
            builder.AddAttribute(42, "value", BindConverter.FormatValue(searchTerm));
            // Bound on oninput, so searchTerm changes on every keystroke and the table is
            // re-filtered on the re-render that follows each one; SetUpdatesAttributeName marks
            // value as the attribute this event keeps in sync.
            builder.AddAttribute(43, "oninput", EventCallback.Factory.CreateBinder(this, (string value) => searchTerm = value, searchTerm));
            builder.SetUpdatesAttributeName("value");
            builder.AddAttribute(44, Scope);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(45, "\r\n                ");
            builder.OpenElement(46, "div");
            builder.AddAttribute(47, "class", "form-item");
            builder.AddAttribute(48, Scope);
            builder.OpenElement(49, "button");
            builder.AddAttribute(50, "class", "btn-main btn-clear");
            // Emptying searchTerm both clears the input on the next render and turns the filter
            // off, so every loaded row shows again.
            builder.AddAttribute(51, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { searchTerm = ""; }));
            builder.AddAttribute(52, Scope);
            builder.AddContent(53, L["Clear"]);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Table
            builder.OpenElement(54, "div");
            builder.AddAttribute(55, "class", "table-responsive");
            builder.AddAttribute(56, Scope);
            builder.OpenElement(57, "table");
            builder.AddAttribute(58, Scope);
            builder.OpenElement(59, "thead");
            builder.AddAttribute(60, Scope);
            builder.OpenElement(61, "tr");
            builder.AddAttribute(62, Scope);
            builder.AddMarkupContent(63, "<th b-jw3anpuk5s>ID</th>\r\n                        ");
            builder.OpenElement(64, "th");
            builder.AddAttribute(65, Scope);
            builder.AddContent(66, L["Genre"]);
            builder.CloseElement();
            builder.AddMarkupContent(67, "\r\n                        ");
            builder.OpenElement(68, "th");
            builder.AddAttribute(69, "style", "text-align: right;");
            builder.AddAttribute(70, Scope);
            builder.AddContent(71, L["Actions"]);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(72, "\r\n                ");
            builder.OpenElement(73, "tbody");
            builder.AddAttribute(74, Scope);
            // FilteredList is evaluated here, once per render, over the current allItems.
            foreach (var item in FilteredList)
            {
                builder.OpenElement(75, "tr");
                builder.AddAttribute(76, Scope);
                builder.OpenElement(77, "td");
                builder.AddAttribute(78, "class", "id-td");
                builder.AddAttribute(79, Scope);
                builder.AddContent(80, item.IdGenero);
                builder.CloseElement();
                builder.AddMarkupContent(81, "\r\n                            ");
                builder.OpenElement(82, "td");
                builder.AddAttribute(83, Scope);
                builder.OpenElement(84, "strong");
                builder.AddAttribute(85, "class", "brand-text");
                builder.AddAttribute(86, Scope);
                builder.AddContent(87, item.Genero1);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(88, "\r\n                            ");
                builder.OpenElement(89, "td");
                builder.AddAttribute(90, Scope);
                builder.OpenElement(91, "div");
                builder.AddAttribute(92, "class", "action-group");
                builder.AddAttribute(93, Scope);
                builder.OpenElement(94, "button");
                builder.AddAttribute(95, "class", "btn-table btn-edit");
                // foreach gives each iteration its own item variable, so each row's lambda acts on
                // that row's genre.
                builder.AddAttribute(96, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { PrepareEdit(item); }));
                builder.AddAttribute(97, "title", L["Edit"]);
                builder.AddAttribute(98, Scope);
                builder.AddMarkupContent(99, "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-linecap=\"round\" stroke-linejoin=\"round\" b-jw3anpuk5s><path d=\"M11 4H4a2 2 0 0 0-2 2v14a2 2 0 0 0 2 2h14a2 2 0 0 0 2-2v-7\" b-jw3anpuk5s></path>\r\n                                            <path d=\"M18.5 2.5a2.121 2.121 0 0 1 3 3L12 15l-4 1 1-4 9.5-9.5z\" b-jw3anpuk5s></path></svg>");
                builder.CloseElement();
                builder.AddMarkupContent(100, "\r\n                                    ");
                builder.OpenElement(101, "button");
                builder.AddAttribute(102, "class", "btn-table btn-del");
                // Removes the genre by its id and then reloads, so the row disappears only once
                // the repository call returns.
                builder.AddAttribute(103, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Delete(item)));
                builder.AddAttribute(104, "title", L["Delete"]);
                builder.AddAttribute(105, Scope);
                builder.AddMarkupContent(106, "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-linecap=\"round\" stroke-linejoin=\"round\" b-jw3anpuk5s><polyline points=\"3 6 5 6 21 6\" b-jw3anpuk5s></polyline>\r\n                                            <path d=\"M19 6v14a2 2 0 0 1-2 2H7a2 2 0 0 1-2-2V6m3 0V4a2 2 0 0 1 2-2h4a2 2 0 0 1 2 2v2\" b-jw3anpuk5s></path>\r\n                                            <line x1=\"10\" y1=\"11\" x2=\"10\" y2=\"17\" b-jw3anpuk5s></line>\r\n                                            <line x1=\"14\" y1=\"11\" x2=\"14\" y2=\"17\" b-jw3anpuk5s></line></svg>");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();

        if (showModal)
        {
            // Edit dialog
            builder.OpenElement(107, "div");
            builder.AddAttribute(108, "class", "overlay");
            builder.AddAttribute(109, Scope);
            builder.OpenElement(110, "div");
            builder.AddAttribute(111, "class", "modal-box");
            builder.AddAttribute(112, Scope);
            builder.OpenElement(113, "div");
            builder.AddAttribute(114, "class", "modal-head");
            builder.AddAttribute(115, Scope);
            builder.OpenElement(116, "h3");
            builder.AddAttribute(117, Scope);
            // The same IdGenero == 0 test that Save uses picks the title, so a new genre reads as
            // new and a copied one as an edit.
            builder.AddContent(118, model.IdGenero == 0 ? L["NewGenre"] : L["EditGenre"]);
            builder.CloseElement();
            builder.AddMarkupContent(119, "\r\n                ");
            builder.OpenElement(120, "button");
            // Closing only hides the dialog; model is a copy, so unsaved edits never reach
            // allItems.
            builder.AddAttribute(121, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { showModal = false; }));
            builder.AddAttribute(122, "class", "close-btn");
            builder.AddAttribute(123, Scope);
            builder.AddContent(124, "×");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(125, "\r\n            ");
            builder.OpenElement(126, "form");
            builder.AddAttribute(127, "onsubmit", EventCallback.Factory.Create<EventArgs>(this, Save));
            // Prevents the browser's own form submission, so pressing the Save button or Enter
            // runs Save inside the component instead of posting the page.
            builder.AddEventPreventDefaultAttribute(128, "onsubmit", true);
            builder.AddAttribute(129, Scope);
            builder.OpenElement(130, "div");
            builder.AddAttribute(131, "class", "modal-main");
            builder.AddAttribute(132, Scope);
            builder.OpenElement(133, "div");
            builder.AddAttribute(134, "class", "form-item");
            builder.AddAttribute(135, Scope);
            builder.OpenElement(136, "label");
            builder.AddAttribute(137, Scope);
            builder.AddContent(138, L["GenreDescription"]);
            builder.CloseElement();
            builder.AddMarkupContent(139, "\r\n                        ");
            builder.OpenElement(140, "input");
            builder.AddAttribute(141, "class", "form-input");
            builder.AddAttribute(142, "placeholder", L["EgRockProgressive"]);
            builder.AddAttribute(143, "value", BindConverter.FormatValue(model.Genero1));
            // Bound on onchange rather than oninput, so model.Genero1 takes the typed text when
            // the input commits its change, not on each keystroke.
            builder.AddAttribute(144, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => model.Genero1 = value, model.Genero1));
            builder.SetUpdatesAttributeName("value");
            builder.AddAttribute(145, Scope);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(146, "\r\n                ");
            builder.OpenElement(147, "div");
            builder.AddAttribute(148, "class", "modal-foot");
            builder.AddAttribute(149, Scope);
            builder.OpenElement(150, "button");
            builder.AddAttribute(151, "type", "button");
            // type="button" keeps this button from submitting the form, so Discard only closes the
            // dialog.
            builder.AddAttribute(152, "class", "btn-main btn-cancel");
            builder.AddAttribute(153, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { showModal = false; }));
            builder.AddAttribute(154, Scope);
            builder.AddContent(155, L["Discard"]);
            builder.CloseElement();
            builder.AddMarkupContent(156, "\r\n                    ");
            builder.OpenElement(157, "button");
            builder.AddAttribute(158, "type", "submit");
            builder.AddAttribute(159, "class", "btn-main btn-add");
            builder.AddAttribute(160, Scope);
            builder.AddContent(161, L["Save"]);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
    }

    protected override async Task OnInitializedAsync()
    {
        await LoadData();
    }

    /// <summary>
    /// Shared by startup, Save and Delete to refresh allItems from the repository, with loading set
    /// for the duration.
    /// </summary>
    private async Task LoadData()
    {
        try
        {
            loading = true;
            // Makes sure the method yields at least once, so the loading render can happen even if
            // GetAllAsync completes synchronously.
            await Task.Yield(); // Libera el hilo de la UI
            var data = await GeneroRepo.GetAllAsync();
            // Sorts with the default string comparer, which puts null names first; for example
            // Rock, Blues and Jazz come out as Blues, Jazz, Rock.
            allItems = data.OrderBy(g => g.Genero1).ToList();
        }
        catch (Exception ex) { await Avisos.MostrarErrorAsync(ex); }
        finally { loading = false; }
    }

    /// <summary>
    /// Blank or whitespace-only search means no filter; otherwise the match is a case-insensitive
    /// substring, so "rock" matches "Rock Progresivo", and a genre with a null name never matches.
    /// </summary>
    private IEnumerable<Genero> FilteredList => allItems.Where(i =>
        string.IsNullOrWhiteSpace(searchTerm) ||
        (i.Genero1?.Contains(searchTerm, StringComparison.OrdinalIgnoreCase) ?? false));

    /// <summary>
    /// Starts from a fresh Genero, whose IdGenero the title and Save compare with 0 to take the
    /// new-genre path.
    /// </summary>
    private void PrepareNew()
    {
        model = new Genero();
        showModal = true;
    }

    private void PrepareEdit(Genero item)
    {
        // Copies the two fields into a new object so that typing in the dialog leaves the row
        // shown in the table unchanged until Save reloads the list.
        model = new Genero { IdGenero = item.IdGenero, Genero1 = item.Genero1 };
        showModal = true;
    }

    private async Task Save()
    {
        // An empty or whitespace-only name returns here, before any repository call, and the
        // dialog stays open.
        if (string.IsNullOrWhiteSpace(model.Genero1)) return;
        // An IdGenero of 0 goes to AddAsync and any other value to UpdateAsync.
        if (model.IdGenero == 0)
            await GeneroRepo.AddAsync(model);
        else
            await GeneroRepo.UpdateAsync(model);

        // Closes the dialog before the reload, so the reload's loading render shows the page
        // without the overlay.
        showModal = false;
        // Reloads rather than patching allItems, which brings in the stored values and keeps the
        // list sorted by name.
        await LoadData();
    }

    private async Task Delete(Genero item)
    {
        await GeneroRepo.DeleteAsync(item.IdGenero);
        await LoadData();
    }
}
