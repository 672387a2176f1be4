/*
 * Renders a page that lists BandaInterprete records, with a name search and a modal form to create
 * or edit a record, and builds its markup by hand through RenderTreeBuilder. OnInitializedAsync
 * calls LoadData, which fetches every record from the injected repository, sorts them by Nombre
 * and stores them in allItems. FilteredList narrows that list by searchTerm on each render.
 * PrepareNew and PrepareEdit fill the shared model field and open the modal. Save and Delete write
 * through the repository and then call LoadData again, so the table shows a fresh fetch rather
 * than local edits. The loading and showModal flags decide which blocks BuildRenderTree emits.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using RepertoirePro.Domain.Entities;
using RepertoirePro.Domain.Interfaces;
using RepertoirePro.Application.Helpers;
using Microsoft.Extensions.Localization;
using RepertoirePro.Resources.Localization;

namespace RepertoirePro.Components.Pages
{
    [Route("/bandas")]
    public class Bandas : ComponentBase
    {
        /// <summary>
        /// Added as a valueless attribute on every element so that scoped style rules match it. The
        /// same text is also written literally inside the raw markup strings below (the span, the
        /// spinner, the ID header cell and the SVG icons), so changing only this constant would
        /// leave those elements unmatched.
        /// </summary>
        private const string CssScope = "b-2qmm2p9qlo";

        /// <summary>
        /// Every visible label, title and placeholder comes from this localizer by key. Each is
        /// read through .Value at render time, so the text reflects the current culture on every
        /// render.
        /// </summary>
        [Inject] private IStringLocalizer<AppResources> L { get; set; } = null!;
        /// <summary>
        /// The only data source for the page. GetAllAsync feeds LoadData, Save picks AddAsync or
        /// UpdateAsync from the model's id, and DeleteAsync receives only the id.
        /// </summary>
        [Inject] private IBaseRepository<BandaInterprete> BandaRepo { get; set; } = null!;

        /// <summary>
        /// The full list as last fetched, sorted by Nombre. Each LoadData replaces it wholesale; it
        /// is never edited in place.
        /// </summary>
        private List<BandaInterprete> allItems = new();
        /// <summary>
        /// Starts true so the very first render shows the spinner before any data arrives. LoadData
        /// clears it in its finally block, even when the fetch fails.
        /// </summary>
        private bool loading = true;
        /// <summary>
        /// Bound to the search box on every keystroke. An empty or whitespace-only value means no
        /// filtering.
        /// </summary>
        private string searchTerm = "";
        private bool showModal = false;
        /// <summary>
        /// The working copy shown in the modal. An IdBandaInterprete of 0 marks it as new, and both
        /// the modal title and Save rely on that.
        /// </summary>
        private BandaInterprete model = new();

        /// <summary>
        /// Sequence numbers are fixed per source position rather than per element instance, which
        /// is what lets the diff match elements between renders. Inside the row loop the same
        /// numbers repeat for every row. Any element added here needs its own constant number,
        /// never a computed one.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "page-container");
            builder.AddAttribute(2, CssScope);

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "header-section");
            builder.AddAttribute(5, CssScope);
            builder.OpenElement(6, "h1");
            builder.AddAttribute(7, "class", "page-title");
            builder.AddAttribute(8, CssScope);
            builder.AddContent(9, L["BandsArtists"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(10, "\r\n        ");
            builder.OpenElement(11, "button");
            builder.AddAttribute(12, "class", "btn-main btn-add");
            // Opens an empty modal. The button sits outside the loading check, so it can be
            // clicked even while data is still loading.
            builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PrepareNew));
            builder.AddAttribute(14, CssScope);
            builder.AddMarkupContent(15, "<span b-2qmm2p9qlo>+</span> ");
            builder.AddContent(16, L["New"].Value);
            builder.AddContent(17, " ");
            builder.AddContent(18, L["Band"].Value);
            builder.CloseElement();
            builder.CloseElement();

            // While loading, only the spinner is emitted. The filter box and table are left out
            // entirely and are rebuilt when loading ends.
            if (loading)
            {
                builder.OpenElement(19, "div");
                builder.AddAttribute(20, "class", "loading-box");
                builder.AddAttribute(21, CssScope);
                builder.AddMarkupContent(22, "<div class=\"spinner\" b-2qmm2p9qlo></div>\r\n            ");
                builder.OpenElement(23, "p");
                builder.AddAttribute(24, CssScope);
                builder.AddContent(25, L["LoadingArtists"].Value);
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(26, "div");
                builder.AddAttribute(27, "class", "filter-box");
                builder.AddAttribute(28, CssScope);
                builder.OpenElement(29, "div");
                builder.AddAttribute(30, "class", "filter-grid");
                builder.AddAttribute(31, CssScope);

                builder.OpenElement(32, "div");
                builder.AddAttribute(33, "class", "form-item");
                builder.AddAttribute(34, CssScope);
                builder.OpenElement(35, "label");
                builder.AddAttribute(36, CssScope);
                builder.AddContent(37, L["SearchByName"].Value);
                builder.CloseElement();
                builder.AddMarkupContent(38, "\r\n                    ");
                builder.OpenElement(39, "input");
                builder.AddAttribute(40, "class", "form-input");
                builder.AddAttribute(41, "placeholder", L["SearchBandPlaceholder"].Value);
                builder.AddAttribute(42, "value", BindConverter.FormatValue(searchTerm));
                // Using oninput rather than onchange makes the table refilter as each character is
                // typed, because each handled event rerenders and reruns FilteredList.
                // SetUpdatesAttributeName marks value as the attribute this event keeps in sync.
                builder.AddAttribute(43, "oninput", EventCallback.Factory.CreateBinder(this, value => searchTerm = value, searchTerm));
                builder.SetUpdatesAttributeName("value");
                builder.AddAttribute(44, CssScope);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(45, "\r\n                ");

                builder.OpenElement(46, "div");
                builder.AddAttribute(47, "class", "form-item");
                builder.AddAttribute(48, CssScope);
                builder.OpenElement(49, "button");
                builder.AddAttribute(50, "class", "btn-main btn-clear");
                // Clearing only resets searchTerm. The rerender after the click restores the full
                // list and empties the input through its bound value.
                builder.AddAttribute(51, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { searchTerm = ""; }));
                builder.AddAttribute(52, CssScope);
                builder.AddContent(53, L["Clear"].Value);
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(54, "div");
                builder.AddAttribute(55, "class", "table-responsive");
                builder.AddAttribute(56, CssScope);
                builder.OpenElement(57, "table");
                builder.AddAttribute(58, CssScope);

                builder.OpenElement(59, "thead");
                builder.AddAttribute(60, CssScope);
                builder.OpenElement(61, "tr");
                builder.AddAttribute(62, CssScope);
                builder.AddMarkupContent(63, "<th b-2qmm2p9qlo>ID</th>\r\n                        ");
                builder.OpenElement(64, "th");
                builder.AddAttribute(65, CssScope);
                builder.AddContent(66, L["BandArtist"].Value);
                builder.CloseElement();
                builder.AddMarkupContent(67, "\r\n                        ");
                builder.OpenElement(68, "th");
                builder.AddAttribute(69, "style", "text-align: right;");
                builder.AddAttribute(70, CssScope);
                builder.AddContent(71, L["Actions"].Value);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(72, "\r\n                ");

                builder.OpenElement(73, "tbody");
                builder.AddAttribute(74, CssScope);
                // FilteredList is evaluated afresh on each render. With no matches the body is
                // simply empty, with no placeholder row.
                foreach (var item in FilteredList)
                {
                    builder.OpenElement(75, "tr");
                    builder.AddAttribute(76, CssScope);

                    builder.OpenElement(77, "td");
                    builder.AddAttribute(78, "class", "id-td");
                    builder.AddAttribute(79, CssScope);
                    builder.AddContent(80, item.IdBandaInterprete);
                    builder.CloseElement();
                    builder.AddMarkupContent(81, "\r\n                            ");

                    builder.OpenElement(82, "td");
                    builder.AddAttribute(83, CssScope);
                    builder.OpenElement(84, "strong");
                    builder.AddAttribute(85, "class", "brand-text");
                    builder.AddAttribute(86, CssScope);
                    builder.AddContent(87, item.Nombre);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(88, "\r\n                            ");

                    builder.OpenElement(89, "td");
                    builder.AddAttribute(90, CssScope);
                    builder.OpenElement(91, "div");
                    builder.AddAttribute(92, "class", "action-group");
                    builder.AddAttribute(93, CssScope);

                    builder.OpenElement(94, "button");
                    builder.AddAttribute(95, "class", "btn-table btn-edit");
                    // The lambda captures this iteration's item, so each row's button edits its
                    // own record.
                    builder.AddAttribute(96, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PrepareEdit(item)));
                    builder.AddAttribute(97, "title", L["Edit"].Value);
                    builder.AddAttribute(98, CssScope);
                    builder.AddMarkupContent(99, "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-linecap=\"round\" stroke-linejoin=\"round\" b-2qmm2p9qlo><path d=\"M11 4H4a2 2 0 0 0-2 2v14a2 2 0 0 0 2 2h14a2 2 0 0 0 2-2v-7\" b-2qmm2p9qlo></path>\r\n                                            <path d=\"M18.5 2.5a2.121 2.121 0 0 1 3 3L12 15l-4 1 1-4 9.5-9.5z\" b-2qmm2p9qlo></path></svg>");
                    builder.CloseElement();
                    builder.AddMarkupContent(100, "\r\n                                    ");

                    builder.OpenElement(101, "button");
                    builder.AddAttribute(102, "class", "btn-table btn-del");
                    // Passes the row's own item. Only its id reaches the repository, and the list
                    // is then fetched again.
                    builder.AddAttribute(103, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Delete(item)));
                    builder.AddAttribute(104, "title", L["Delete"].Value);
                    builder.AddAttribute(105, CssScope);
                    builder.AddMarkupContent(106, "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-linecap=\"round\" stroke-linejoin=\"round\" b-2qmm2p9qlo><polyline points=\"3 6 5 6 21 6\" b-2qmm2p9qlo></polyline>\r\n                                            <path d=\"M19 6v14a2 2 0 0 1-2 2H7a2 2 0 0 1-2-2V6m3 0V4a2 2 0 0 1 2-2h4a2 2 0 0 1 2 2v2\" b-2qmm2p9qlo></path>\r\n                                            <line x1=\"10\" y1=\"11\" x2=\"10\" y2=\"17\" b-2qmm2p9qlo></line>\r\n                                            <line x1=\"14\" y1=\"11\" x2=\"14\" y2=\"17\" b-2qmm2p9qlo></line></svg>");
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

            // The modal is emitted after the page container closes, as a sibling overlay rather
            // than inside it.
            if (showModal)
            {
                builder.OpenElement(107, "div");
                builder.AddAttribute(108, "class", "overlay");
                builder.AddAttribute(109, CssScope);
                builder.OpenElement(110, "div");
                builder.AddAttribute(111, "class", "modal-box");
                builder.AddAttribute(112, CssScope);

                builder.OpenElement(113, "div");
                builder.AddAttribute(114, "class", "modal-head");
                builder.AddAttribute(115, CssScope);
                builder.OpenElement(116, "h3");
                builder.AddAttribute(117, CssScope);
                // An id of 0 selects the new-record title, matching the add-or-update choice in
                // Save.
                builder.AddContent(118, (model.IdBandaInterprete == 0 ? L["NewArtist"] : L["EditArtist"]).Value);
                builder.CloseElement();
                builder.AddMarkupContent(119, "\r\n                ");
                builder.OpenElement(120, "button");
                // Closing only hides the modal. The unsaved model stays in the field until
                // PrepareNew or PrepareEdit replaces it, and the list is untouched because edits
                // went to a copy.
                builder.AddAttribute(121, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { showModal = false; }));
                builder.AddAttribute(122, "class", "close-btn");
                builder.AddAttribute(123, CssScope);
                builder.AddContent(124, "×");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(125, "\r\n            ");

                builder.OpenElement(126, "form");
                builder.AddAttribute(127, "onsubmit", EventCallback.Factory.Create<EventArgs>(this, Save));
                // Stops the browser's own form submission, so only Save runs and the page is not
                // reloaded.
                builder.AddEventPreventDefaultAttribute(128, "onsubmit", true);
                builder.AddAttribute(129, CssScope);

                builder.OpenElement(130, "div");
                builder.AddAttribute(131, "class", "modal-main");
                builder.AddAttribute(132, CssScope);
                builder.OpenElement(133, "div");
                builder.AddAttribute(134, "class", "form-item");
                builder.AddAttribute(135, CssScope);
                builder.OpenElement(136, "label");
                builder.AddAttribute(137, CssScope);
                builder.AddContent(138, L["FullName"].Value);
                builder.CloseElement();
                builder.AddMarkupContent(139, "\r\n                        ");
                builder.OpenElement(140, "input");
                builder.AddAttribute(141, "class", "form-input");
                builder.AddAttribute(142, "placeholder", L["EgSodaStereo"].Value);
                builder.AddAttribute(143, "value", BindConverter.FormatValue(model.Nombre));
                // Unlike the search box, onchange writes Nombre only when the input commits its
                // value, such as when the user leaves the field.
                builder.AddAttribute(144, "onchange", EventCallback.Factory.CreateBinder(this, value => model.Nombre = value, model.Nombre));
                builder.SetUpdatesAttributeName("value");
                builder.AddAttribute(145, CssScope);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(146, "\r\n                ");

                builder.OpenElement(147, "div");
                builder.AddAttribute(148, "class", "modal-foot");
                builder.AddAttribute(149, CssScope);
                builder.OpenElement(150, "button");
                // The button type keeps Discard from submitting the form and triggering Save.
                builder.AddAttribute(151, "type", "button");
                builder.AddAttribute(152, "class", "btn-main btn-cancel");
                builder.AddAttribute(153, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { showModal = false; }));
                builder.AddAttribute(154, CssScope);
                builder.AddContent(155, L["Discard"].Value);
                builder.CloseElement();
                builder.AddMarkupContent(156, "\r\n                    ");
                builder.OpenElement(157, "button");
                builder.AddAttribute(158, "type", "submit");
                builder.AddAttribute(159, "class", "btn-main btn-add");
                builder.AddAttribute(160, CssScope);
                builder.AddContent(161, L["Save"].Value);
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
            }
        }

        /// <summary>
        /// Runs once when the component is first initialized. The spinner shows meanwhile because
        /// loading starts true.
        /// </summary>
        protected override async Task OnInitializedAsync() => await LoadData();

        private async Task LoadData()
        {
            try
            {
                // Set again here because Save and Delete also call this method. After those
                // actions, the table is swapped for the spinner until the fetch ends.
                loading = true;

                // Cedemos control al hilo de UI para renderizar los estados de carga sin congelar la ventana
                await Task.Yield();

                var data = await BandaRepo.GetAllAsync();

                // Sorts with the default string comparer, so records with a null Nombre come
                // first.
                allItems = data.OrderBy(b => b.Nombre).ToList();
            }
            catch (Exception ex)
            {
                // On failure, allItems keeps whatever it held before (empty on the first load),
                // and the exception is handed to Avisos.MostrarErrorAsync instead of propagating.
                await Avisos.MostrarErrorAsync(ex);
            }
            finally
            {
                loading = false;
            }
        }

        /// <summary>
        /// Recomputed on every access and never cached. A blank term returns every item; otherwise
        /// matching is a case-insensitive substring test, so a term of "ban" keeps a Nombre of
        /// "Banda Norte". A null Nombre is dropped because the null-conditional yields null, which
        /// is not equal to true.
        /// </summary>
        private IEnumerable<BandaInterprete> FilteredList =>
            allItems.Where(i => string.IsNullOrWhiteSpace(searchTerm) || (i.Nombre?.Contains(searchTerm, StringComparison.OrdinalIgnoreCase) == true));

        private void PrepareNew()
        {
            // A fresh instance has IdBandaInterprete 0, which routes Save to AddAsync.
            model = new BandaInterprete();
            showModal = true;
        }

        private void PrepareEdit(BandaInterprete item)
        {
            // Copies the two fields into a new object instead of editing item. Typing in the modal
            // therefore never changes the row shown in the table, and Discard needs no undo.
            model = new BandaInterprete
            {
                IdBandaInterprete = item.IdBandaInterprete,
                Nombre = item.Nombre
            };
            showModal = true;
        }

        private async Task Save()
        {
            // A blank or whitespace-only name makes the submit do nothing: the modal stays open
            // and nothing is written.
            if (string.IsNullOrWhiteSpace(model.Nombre)) return;

            // For example, a model from PrepareNew has id 0 and goes to AddAsync, while one from
            // PrepareEdit with id 7 goes to UpdateAsync.
            if (model.IdBandaInterprete == 0)
                await BandaRepo.AddAsync(model);
            else
                await BandaRepo.UpdateAsync(model);

            // The modal is hidden before the reload. LoadData refetches rather than inserting the
            // model locally, so the row appears in sorted order with the stored values.
            showModal = false;
            await LoadData();
        }

        private async Task Delete(BandaInterprete item)
        {
            // Only the id is sent. The deleted row stays visible until LoadData replaces allItems
            // with the fresh list.
            await BandaRepo.DeleteAsync(item.IdBandaInterprete);
            await LoadData();
        }
    }
}
