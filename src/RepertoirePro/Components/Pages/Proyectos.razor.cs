/*
 * Renders a page at /proyectos that lists projects from a repository, filters them by name, and
 * adds, edits or deletes them through a modal form. The markup is built by hand from a few pieces
 * of state: the loaded list, a loading flag, the search text, and the modal's working model with
 * its visibility flag. The list is loaded on initialization and again after a save or delete
 * completes, each time replaced by a fresh copy sorted by name. Edits go to a detached copy of the
 * row, so the table only changes after the repository stores it and the list is reloaded.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using RepertoirePro.Resources.Localization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RepertoirePro.Domain.Entities;
using RepertoirePro.Domain.Interfaces;
using RepertoirePro.Application.Helpers;

namespace RepertoirePro.Components.Pages
{
    /// <summary>
    /// Routes /proyectos to this component, whose whole markup comes from the BuildRenderTree
    /// override below.
    /// </summary>
    [Route("/proyectos")]
    public class Proyectos : ComponentBase
    {
        /// <summary>
        /// Every visible label is looked up here by key, and its Value is read on each render.
        /// </summary>
        [Inject]
        private IStringLocalizer<AppResources> L { get; set; } = null!;

        /// <summary>
        /// Does all reads and writes for the page, and every call is awaited before the list is
        /// reloaded.
        /// </summary>
        [Inject]
        private IBaseRepository<Proyecto> ProyectoRepo { get; set; } = null!;

        /// <summary>
        /// Holds the full list as last loaded, already sorted by Nombre; it is never filtered in
        /// place, because FilteredList derives the visible rows on each render.
        /// </summary>
        private List<Proyecto> allItems = new();
        /// <summary>
        /// Starts true so the first render shows the spinner before OnInitializedAsync has
        /// finished.
        /// </summary>
        private bool loading = true;
        private string searchTerm = "";

        /// <summary>
        /// Working copy bound to the modal; an IdProyecto of 0 marks a new project, which picks
        /// both the modal title and whether Save adds or updates.
        /// </summary>
        private Proyecto model = new();
        private bool showModal;

        /// <summary>
        /// Sequence numbers are fixed literals tied to each source position so the diff can match
        /// nodes between renders, which is why every table row reuses the same numbers inside the
        /// loop.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "page-container");

            // Cabecera
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "header-section");
            builder.OpenElement(4, "h1");
            builder.AddAttribute(5, "class", "page-title");
            builder.AddContent(6, L["ProjectsEvents"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(7, "\n");
            builder.OpenElement(8, "button");
            builder.AddAttribute(9, "class", "btn-main btn-add");
            // Opens the modal with an empty model, so the form starts blank and saves as a new
            // project.
            builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PrepareNew));
            builder.AddMarkupContent(11, "<span>+</span> ");
            builder.AddContent(12, L["New"].Value);
            builder.AddContent(13, " ");
            builder.AddContent(14, L["Project"].Value);
            builder.CloseElement();
            builder.CloseElement();

            // While loading, the filter and table are left out entirely, so the search box only
            // appears once data has arrived.
            if (loading)
            {
                builder.OpenElement(15, "div");
                builder.AddAttribute(16, "class", "loading-box");
                builder.AddMarkupContent(17, "<div class=\"spinner\"></div>\n");
                builder.OpenElement(18, "p");
                builder.AddContent(19, L["LoadingProjects"].Value);
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                // Filtro
                builder.OpenElement(20, "div");
                builder.AddAttribute(21, "class", "filter-box");
                builder.OpenElement(22, "div");
                builder.AddAttribute(23, "class", "filter-grid");

                builder.OpenElement(24, "div");
                builder.AddAttribute(25, "class", "form-item");
                builder.OpenElement(26, "label");
                builder.AddContent(27, L["SearchByName"].Value);
                builder.CloseElement();
                builder.AddMarkupContent(28, "\n");
                builder.OpenElement(29, "input");
                builder.AddAttribute(30, "class", "form-input");
                builder.AddAttribute(31, "placeholder", L["SearchProjectPlaceholder"].Value);
                // The value attribute, the oninput binder and SetUpdatesAttributeName together
                // make a two-way binding that updates searchTerm on every keystroke and re-renders
                // the filtered table at once.
                builder.AddAttribute(32, "value", BindConverter.FormatValue(searchTerm));
                builder.AddAttribute(33, "oninput", EventCallback.Factory.CreateBinder(this, value => searchTerm = value, searchTerm));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();

                builder.AddMarkupContent(34, "\n");
                builder.OpenElement(35, "div");
                builder.AddAttribute(36, "class", "form-item");
                builder.OpenElement(37, "button");
                builder.AddAttribute(38, "class", "btn-main btn-clear");
                // Clearing the term makes FilteredList return every loaded row on the re-render
                // that follows the click.
                builder.AddAttribute(39, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => searchTerm = ""));
                builder.AddContent(40, L["Clear"].Value);
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();

                // Tabla
                builder.OpenElement(41, "div");
                builder.AddAttribute(42, "class", "table-responsive");
                builder.OpenElement(43, "table");

                builder.OpenElement(44, "thead");
                builder.OpenElement(45, "tr");
                builder.AddMarkupContent(46, "<th>ID</th>\n");
                builder.OpenElement(47, "th");
                builder.AddContent(48, L["Project"].Value);
                builder.CloseElement();
                builder.AddMarkupContent(49, "\n");
                builder.OpenElement(50, "th");
                builder.AddAttribute(51, "style", "text-align: right;");
                builder.AddContent(52, L["Actions"].Value);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                builder.AddMarkupContent(53, "\n");
                builder.OpenElement(54, "tbody");
                // Rows come from FilteredList, not allItems; with searchTerm "tour", a project
                // named "Europe Tour" is shown and one named "Recital" is hidden.
                foreach (var item in FilteredList)
                {
                    builder.OpenElement(55, "tr");

                    builder.OpenElement(56, "td");
                    builder.AddAttribute(57, "class", "id-td");
                    builder.AddContent(58, item.IdProyecto);
                    builder.CloseElement();

                    builder.AddMarkupContent(59, "\n");
                    builder.OpenElement(60, "td");
                    builder.OpenElement(61, "strong");
                    builder.AddAttribute(62, "class", "brand-text");
                    builder.AddContent(63, item.Nombre);
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.AddMarkupContent(64, "\n");
                    builder.OpenElement(65, "td");
                    builder.OpenElement(66, "div");
                    builder.AddAttribute(67, "class", "action-group");

                    builder.OpenElement(68, "button");
                    builder.AddAttribute(69, "class", "btn-table btn-edit");
                    // Each loop iteration has its own item variable, so every row's edit and
                    // delete handlers act on that row's project.
                    builder.AddAttribute(70, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PrepareEdit(item)));
                    builder.AddAttribute(71, "title", L["Edit"].Value);
                    builder.AddMarkupContent(72,
                        "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-linecap=\"round\" stroke-linejoin=\"round\">" +
                        "<path d=\"M11 4H4a2 2 0 0 0-2 2v14a2 2 0 0 0 2 2h14a2 2 0 0 0 2-2v-7\"></path>\n" +
                        "<path d=\"M18.5 2.5a2.121 2.121 0 0 1 3 3L12 15l-4 1 1-4 9.5-9.5z\"></path></svg>");
                    builder.CloseElement();

                    builder.AddMarkupContent(73, "\n");
                    builder.OpenElement(74, "button");
                    builder.AddAttribute(75, "class", "btn-table btn-del");
                    // Deletes as soon as the button is clicked, with no confirmation step, and
                    // then reloads the list.
                    builder.AddAttribute(76, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Delete(item)));
                    builder.AddAttribute(77, "title", L["Delete"].Value);
                    builder.AddMarkupContent(78,
                        "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-linecap=\"round\" stroke-linejoin=\"round\">" +
                        "<polyline points=\"3 6 5 6 21 6\"></polyline>\n" +
                        "<path d=\"M19 6v14a2 2 0 0 1-2 2H7a2 2 0 0 1-2-2V6m3 0V4a2 2 0 0 1 2-2h4a2 2 0 0 1 2 2v2\"></path>\n" +
                        "<line x1=\"10\" y1=\"11\" x2=\"10\" y2=\"17\"></line>\n" +
                        "<line x1=\"14\" y1=\"11\" x2=\"14\" y2=\"17\"></line></svg>");
                    builder.CloseElement();

                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
            }

            // Closes the page container before the modal, so the overlay is rendered as a sibling
            // after the page content.
            builder.CloseElement();

            if (showModal)
            {
                builder.OpenElement(79, "div");
                builder.AddAttribute(80, "class", "overlay");
                builder.OpenElement(81, "div");
                builder.AddAttribute(82, "class", "modal-box");

                builder.OpenElement(83, "div");
                builder.AddAttribute(84, "class", "modal-head");
                builder.OpenElement(85, "h3");
                // A zero id means the model came from PrepareNew, so the title reads as a new
                // project; anything else is an edit.
                builder.AddContent(86, model.IdProyecto == 0 ? L["NewProject"].Value : L["EditProject"].Value);
                builder.CloseElement();
                builder.AddMarkupContent(87, "\n");
                builder.OpenElement(88, "button");
                builder.AddAttribute(89, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => showModal = false));
                builder.AddAttribute(90, "class", "close-btn");
                builder.AddContent(91, "×");
                builder.CloseElement();
                builder.CloseElement();

                builder.AddMarkupContent(92, "\n");
                builder.OpenElement(93, "form");
                // Submitting the form runs Save, and preventDefault keeps the browser from doing
                // its own form submission.
                builder.AddAttribute(94, "onsubmit", EventCallback.Factory.Create<EventArgs>(this, Save));
                builder.AddEventPreventDefaultAttribute(95, "onsubmit", true);

                builder.OpenElement(96, "div");
                builder.AddAttribute(97, "class", "modal-main");
                builder.OpenElement(98, "div");
                builder.AddAttribute(99, "class", "form-item");
                builder.OpenElement(100, "label");
                builder.AddContent(101, L["ProjectNameLabel"].Value);
                builder.CloseElement();
                builder.AddMarkupContent(102, "\n");
                builder.OpenElement(103, "input");
                builder.AddAttribute(104, "class", "form-input");
                builder.AddAttribute(105, "placeholder", L["EgEuropeTour"].Value);
                builder.AddAttribute(106, "value", BindConverter.FormatValue(model.Nombre));
                // Binds on change rather than on input, so model.Nombre is written when the
                // field's value is committed, not on each keystroke.
                builder.AddAttribute(107, "onchange", EventCallback.Factory.CreateBinder(this, value => model.Nombre = value, model.Nombre));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                builder.AddMarkupContent(108, "\n");
                builder.OpenElement(109, "div");
                builder.AddAttribute(110, "class", "modal-foot");
                builder.OpenElement(111, "button");
                // type="button" stops Discard from submitting the form; it only hides the modal,
                // and the next PrepareNew or PrepareEdit replaces the model.
                builder.AddAttribute(112, "type", "button");
                builder.AddAttribute(113, "class", "btn-main btn-cancel");
                builder.AddAttribute(114, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => showModal = false));
                builder.AddContent(115, L["Discard"].Value);
                builder.CloseElement();
                builder.AddMarkupContent(116, "\n");
                builder.OpenElement(117, "button");
                builder.AddAttribute(118, "type", "submit");
                builder.AddAttribute(119, "class", "btn-main btn-add");
                builder.AddContent(120, L["Save"].Value);
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
            }
        }

        protected override async Task OnInitializedAsync()
        {
            // The page has no data until this first load finishes, and the spinner stays up
            // meanwhile.
            await LoadData();
        }

        private async Task LoadData()
        {
            try
            {
                loading = true;
                // Forces an asynchronous break so the component renders with loading set to true
                // before the repository call, even when GetAllAsync completes synchronously,
                // including reloads after Save and Delete.
                await Task.Yield();
                var data = await ProyectoRepo.GetAllAsync();
                // Sorting here, once per load, keeps the table in name order without sorting on
                // every render.
                allItems = data.OrderBy(p => p.Nombre).ToList();
            }
            catch (Exception ex) { await Avisos.MostrarErrorAsync(ex); }
            finally { loading = false; }
        }

        /// <summary>
        /// A blank or whitespace-only term matches everything; otherwise the match is a
        /// case-insensitive substring, and projects with a null Nombre are excluded.
        /// </summary>
        private IEnumerable<Proyecto> FilteredList => allItems.Where(i =>
            string.IsNullOrWhiteSpace(searchTerm) ||
            (i.Nombre != null && i.Nombre.Contains(searchTerm, StringComparison.OrdinalIgnoreCase)));

        /// <summary>
        /// A new Proyecto has the default IdProyecto of 0, which Save later treats as an insert.
        /// </summary>
        private void PrepareNew() { model = new Proyecto(); showModal = true; }
        /// <summary>
        /// Copies only the id and name into a fresh object, so typing in the modal never changes
        /// the row shown in the table, and discarding leaves it untouched.
        /// </summary>
        private void PrepareEdit(Proyecto item) { model = new Proyecto { IdProyecto = item.IdProyecto, Nombre = item.Nombre }; showModal = true; }

        private async Task Save()
        {
            // A blank or whitespace-only name saves nothing and leaves the modal open.
            if (string.IsNullOrWhiteSpace(model.Nombre)) return;
            if (model.IdProyecto == 0) await ProyectoRepo.AddAsync(model);
            else await ProyectoRepo.UpdateAsync(model);

            // The modal is hidden before the reload, so the spinner is shown rather than the form
            // while data is fetched again.
            showModal = false;
            await LoadData();
        }

        private async Task Delete(Proyecto item)
        {
            // Deletes by id only, then reloads so the row disappears from allItems.
            await ProyectoRepo.DeleteAsync(item.IdProyecto);
            await LoadData();
        }
    }
}
