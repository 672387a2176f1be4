/*
 * Renders a routable Blazor page that loads venue records from a repository, filters them by name
 * as the user types, and offers a modal form to add or edit a record and a button to delete one.
 * The render tree is built by hand. The loading flag chooses between a spinner and the filter box
 * with the table. The showModal flag appends an overlay after the main container. Records flow
 * from LocaleRepo through LoadData into allItems, then through FilteredList into table rows. Edits
 * go onto a separate model that Save sends back before reloading the whole list.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using RepertoirePro.Domain.Entities;
using RepertoirePro.Domain.Interfaces;
using RepertoirePro.Application.Helpers;
using Microsoft.Extensions.Localization;
using RepertoirePro.Resources.Localization;

namespace RepertoirePro.Components.Pages;

[Route("/locales")]
public class Locales : ComponentBase
{
    /// <summary>
    /// Attribute name used for isolated CSS. The same literal is also written inside the raw markup
    /// strings below, so changing it means changing those strings too.
    /// </summary>
    private const string Scope = "b-g4x9g5iwtu";

    [Inject] private IStringLocalizer<AppResources> L { get; set; } = default!;

    [Inject] private IBaseRepository<Locale> LocaleRepo { get; set; } = default!;

    /// <summary>
    /// Sorted snapshot of every record from the last successful load. Filtering never modifies it.
    /// </summary>
    private List<Locale> allItems = [];
    /// <summary>
    /// Starts true so the very first render shows the spinner instead of an empty table.
    /// </summary>
    private bool loading = true;
    private bool showModal;
    private string searchTerm = "";
    /// <summary>
    /// Working copy bound to the modal form. An IdLocal of 0 marks it as a record that has not been
    /// saved yet.
    /// </summary>
    private Locale model = new();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Uses the name-only AddAttribute overload, which adds the scope attribute as a boolean
        // true attribute with no value, matching the bare attribute in the markup literals.
        void Scoped(int sequence) => builder.AddAttribute(sequence, Scope);

        // Sequence numbers are fixed literals tied to source position, not counters. The diffing
        // step compares them across renders, so the rows emitted inside the foreach reuse the same
        // numbers 75–106 on every iteration.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "page-container");
        Scoped(2);

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "header-section");
        Scoped(5);
        builder.OpenElement(6, "h1");
        builder.AddAttribute(7, "class", "page-title");
        Scoped(8);
        builder.AddContent(9, L["VenuesEstabl"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(10, "\r\n        ");
        builder.OpenElement(11, "button");
        builder.AddAttribute(12, "class", "btn-main btn-add");
        // Creating the callback with this as receiver makes the component re-render after
        // PrepareNew, which is what makes the modal appear.
        builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PrepareNew));
        Scoped(14);
        builder.AddMarkupContent(15, "<span b-g4x9g5iwtu>+</span> ");
        builder.AddContent(16, L["New"].Value);
        builder.AddContent(17, " ");
        builder.AddContent(18, L["Venue"].Value);
        builder.CloseElement();
        builder.CloseElement();

        if (loading)
        {
            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "loading-box");
            Scoped(21);
            builder.AddMarkupContent(22, "<div class=\"spinner\" b-g4x9g5iwtu></div>\r\n            ");
            builder.OpenElement(23, "p");
            Scoped(24);
            builder.AddContent(25, L["LoadingVenues"].Value);
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "filter-box");
            Scoped(28);
            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "class", "filter-grid");
            Scoped(31);

            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "form-item");
            Scoped(34);
            builder.OpenElement(35, "label");
            Scoped(36);
            builder.AddContent(37, L["SearchByName"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(38, "\r\n                    ");
            builder.OpenElement(39, "input");
            builder.AddAttribute(40, "class", "form-input");
            builder.AddAttribute(41, "placeholder", L["SearchVenuePlaceholder"].Value);
            // Two-way binding by hand: the formatted value is written out, and the oninput binder
            // stores every keystroke in searchTerm. SetUpdatesAttributeName tells the renderer
            // that the browser edits value itself, so diffing stays consistent.
            builder.AddAttribute(42, "value", BindConverter.FormatValue(searchTerm));
            builder.AddAttribute(43, "oninput", EventCallback.Factory.CreateBinder(this, value => searchTerm = value, searchTerm));
            builder.SetUpdatesAttributeName("value");
            Scoped(44);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(45, "\r\n                ");

            builder.OpenElement(46, "div");
            builder.AddAttribute(47, "class", "form-item");
            Scoped(48);
            builder.OpenElement(49, "button");
            builder.AddAttribute(50, "class", "btn-main btn-clear");
            // Emptying searchTerm makes FilteredList return every record on the re-render that
            // follows the click.
            builder.AddAttribute(51, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { searchTerm = ""; }));
            Scoped(52);
            builder.AddContent(53, L["Clear"].Value);
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(54, "div");
            builder.AddAttribute(55, "class", "table-responsive");
            Scoped(56);
            builder.OpenElement(57, "table");
            Scoped(58);

            builder.OpenElement(59, "thead");
            Scoped(60);
            builder.OpenElement(61, "tr");
            Scoped(62);
            builder.AddMarkupContent(63, "<th b-g4x9g5iwtu>ID</th>\r\n                        ");
            builder.OpenElement(64, "th");
            Scoped(65);
            builder.AddContent(66, L["Venue"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(67, "\r\n                        ");
            builder.OpenElement(68, "th");
            builder.AddAttribute(69, "style", "text-align: right;");
            Scoped(70);
            builder.AddContent(71, L["Actions"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(72, "\r\n                ");

            builder.OpenElement(73, "tbody");
            Scoped(74);
            // FilteredList is re-evaluated on every render. Rows have no key, so they are matched
            // by position when the filter changes.
            foreach (var item in FilteredList)
            {
                builder.OpenElement(75, "tr");
                Scoped(76);

                builder.OpenElement(77, "td");
                builder.AddAttribute(78, "class", "id-td");
                Scoped(79);
                builder.AddContent(80, item.IdLocal);
                builder.CloseElement();
                builder.AddMarkupContent(81, "\r\n                            ");

                builder.OpenElement(82, "td");
                Scoped(83);
                builder.OpenElement(84, "strong");
                builder.AddAttribute(85, "class", "brand-text");
                Scoped(86);
                builder.AddContent(87, item.Nombre);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(88, "\r\n                            ");

                builder.OpenElement(89, "td");
                Scoped(90);
                builder.OpenElement(91, "div");
                builder.AddAttribute(92, "class", "action-group");
                Scoped(93);

                builder.OpenElement(94, "button");
                builder.AddAttribute(95, "class", "btn-table btn-edit");
                // Each foreach iteration has its own item variable, so each lambda targets its own
                // row's record.
                builder.AddAttribute(96, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PrepareEdit(item)));
                builder.AddAttribute(97, "title", L["Edit"].Value);
                Scoped(98);
                builder.AddMarkupContent(99, "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-linecap=\"round\" stroke-linejoin=\"round\" b-g4x9g5iwtu><path d=\"M11 4H4a2 2 0 0 0-2 2v14a2 2 0 0 0 2 2h14a2 2 0 0 0 2-2v-7\" b-g4x9g5iwtu></path>\r\n                                            <path d=\"M18.5 2.5a2.121 2.121 0 0 1 3 3L12 15l-4 1 1-4 9.5-9.5z\" b-g4x9g5iwtu></path></svg>");
                builder.CloseElement();
                builder.AddMarkupContent(100, "\r\n                                    ");

                builder.OpenElement(101, "button");
                builder.AddAttribute(102, "class", "btn-table btn-del");
                builder.AddAttribute(103, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Delete(item)));
                builder.AddAttribute(104, "title", L["Delete"].Value);
                Scoped(105);
                builder.AddMarkupContent(106, "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-linecap=\"round\" stroke-linejoin=\"round\" b-g4x9g5iwtu><polyline points=\"3 6 5 6 21 6\" b-g4x9g5iwtu></polyline>\r\n                                            <path d=\"M19 6v14a2 2 0 0 1-2 2H7a2 2 0 0 1-2-2V6m3 0V4a2 2 0 0 1 2-2h4a2 2 0 0 1 2 2v2\" b-g4x9g5iwtu></path>\r\n                                            <line x1=\"10\" y1=\"11\" x2=\"10\" y2=\"17\" b-g4x9g5iwtu></line>\r\n                                            <line x1=\"14\" y1=\"11\" x2=\"14\" y2=\"17\" b-g4x9g5iwtu></line></svg>");
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        // Closes the page container, so the modal below is a sibling rendered after the page, not
        // nested inside it.
        builder.CloseElement();

        if (showModal)
        {
            builder.OpenElement(107, "div");
            builder.AddAttribute(108, "class", "overlay");
            Scoped(109);
            builder.OpenElement(110, "div");
            builder.AddAttribute(111, "class", "modal-box");
            Scoped(112);

            builder.OpenElement(113, "div");
            builder.AddAttribute(114, "class", "modal-head");
            Scoped(115);
            builder.OpenElement(116, "h3");
            Scoped(117);
            // The title is chosen from the model's id: PrepareNew leaves it 0 and shows the
            // new-venue text, while PrepareEdit copies a non-zero id and shows the edit text.
            builder.AddContent(118, (model.IdLocal == 0 ? L["NewVenue"] : L["EditVenue"]).Value);
            builder.CloseElement();
            builder.AddMarkupContent(119, "\r\n                ");
            builder.OpenElement(120, "button");
            // Only hides the overlay. The model stays as it was until the next PrepareNew or
            // PrepareEdit replaces it, and the list is not touched.
            builder.AddAttribute(121, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { showModal = false; }));
            builder.AddAttribute(122, "class", "close-btn");
            Scoped(123);
            builder.AddContent(124, "×");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(125, "\r\n            ");

            builder.OpenElement(126, "form");
            // The prevent-default flag stops the browser's own form submission, so only Save runs
            // when the submit button is pressed.
            builder.AddAttribute(127, "onsubmit", EventCallback.Factory.Create<EventArgs>(this, Save));
            builder.AddEventPreventDefaultAttribute(128, "onsubmit", true);
            Scoped(129);

            builder.OpenElement(130, "div");
            builder.AddAttribute(131, "class", "modal-main");
            Scoped(132);
            builder.OpenElement(133, "div");
            builder.AddAttribute(134, "class", "form-item");
            Scoped(135);
            builder.OpenElement(136, "label");
            Scoped(137);
            builder.AddContent(138, L["VenueNameLabel"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(139, "\r\n                        ");
            builder.OpenElement(140, "input");
            builder.AddAttribute(141, "class", "form-input");
            builder.AddAttribute(142, "placeholder", L["EgCentralTerrace"].Value);
            builder.AddAttribute(143, "value", BindConverter.FormatValue(model.Nombre));
            // Bound to onchange rather than oninput, so Nombre is updated when the browser commits
            // the edit, not on each keystroke as the search box is.
            builder.AddAttribute(144, "onchange", EventCallback.Factory.CreateBinder(this, value => model.Nombre = value, model.Nombre));
            builder.SetUpdatesAttributeName("value");
            Scoped(145);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(146, "\r\n                ");

            builder.OpenElement(147, "div");
            builder.AddAttribute(148, "class", "modal-foot");
            Scoped(149);
            builder.OpenElement(150, "button");
            // Explicit type button keeps Discard from submitting the form and triggering Save.
            builder.AddAttribute(151, "type", "button");
            builder.AddAttribute(152, "class", "btn-main btn-cancel");
            builder.AddAttribute(153, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { showModal = false; }));
            Scoped(154);
            builder.AddContent(155, L["Discard"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(156, "\r\n                    ");
            builder.OpenElement(157, "button");
            builder.AddAttribute(158, "type", "submit");
            builder.AddAttribute(159, "class", "btn-main btn-add");
            Scoped(160);
            builder.AddContent(161, L["Save"].Value);
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
    }

    protected override async Task OnInitializedAsync()
    {
        // The component renders once with loading true while this awaits, then again when it
        // completes.
        await LoadData();
    }

    private async Task LoadData()
    {
        try
        {
            // Setting the flag and yielding forces an incomplete await. For reloads started from
            // Save or Delete, the component can then render the spinner before the repository call
            // finishes.
            loading = true;
            await Task.Yield();
            var locales = await LocaleRepo.GetAllAsync();
            // Sorts by name using the default string comparer, so the table order stays stable
            // between reloads.
            allItems = locales.OrderBy(l => l.Nombre).ToList();
        }
        catch (Exception ex) { await Avisos.MostrarErrorAsync(ex); }
        finally { loading = false; }
    }

    /// <summary>
    /// Shows all records when the term is empty or only whitespace. Otherwise it keeps records
    /// whose name contains the term ignoring case. For example, "TER" matches "Central Terrace". A
    /// record with a null name is dropped by the ?? false whenever a term is set.
    /// </summary>
    private IEnumerable<Locale> FilteredList => allItems.Where(i =>
        string.IsNullOrWhiteSpace(searchTerm) ||
        (i.Nombre?.Contains(searchTerm, StringComparison.OrdinalIgnoreCase) ?? false));

    /// <summary>
    /// Assigns a fresh Locale whose IdLocal is 0, which sends Save down the add path.
    /// </summary>
    private void PrepareNew() { model = new Locale(); showModal = true; }
    /// <summary>
    /// Copies the two fields into a new object rather than binding the row itself. Typing in the
    /// modal therefore leaves the listed record unchanged until Save and the reload.
    /// </summary>
    private void PrepareEdit(Locale item) { model = new Locale { IdLocal = item.IdLocal, Nombre = item.Nombre }; showModal = true; }

    private async Task Save()
    {
        // A blank or whitespace name ends Save silently. The modal stays open and nothing is sent.
        if (string.IsNullOrWhiteSpace(model.Nombre)) return;

        // An id of 0 means the record has never been stored, so it is added. Any other id updates
        // the existing record.
        if (model.IdLocal == 0)
            await LocaleRepo.AddAsync(model);
        else
            await LocaleRepo.UpdateAsync(model);

        // The modal is closed before reloading. The reload then replaces allItems with the stored
        // state, including the id of a newly added record.
        showModal = false;
        await LoadData();
    }

    private async Task Delete(Locale item)
    {
        // Removes the record by id alone, then reloads the whole list instead of removing the row
        // locally.
        await LocaleRepo.DeleteAsync(item.IdLocal);
        await LoadData();
    }
}
