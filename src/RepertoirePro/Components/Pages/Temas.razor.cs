/*
 * Code-behind for the song ("Tema") list page. It loads all songs and their lookup catalogues into
 * memory, filters and sorts them on the client, and edits one song at a time in a modal through a
 * detached copy held in model. Query-string parameters seed the filters once after the first load,
 * and an editId parameter opens the editor directly. Two side flows can add catalogue rows: a
 * quick-add popup for a single name, and an Excel import that creates missing catalogue entries
 * before saving songs. After each write the page reloads everything through LoadData.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using RepertoirePro.Application.Helpers;
using RepertoirePro.Application.Services;
using RepertoirePro.Domain.Entities;
using RepertoirePro.Domain.Interfaces;
using RepertoirePro.Resources.Localization;

namespace RepertoirePro.Components.Pages
{
    [Route("/temas")]
    public partial class Temas : ComponentBase
    {
        [Inject] private IStringLocalizer<AppResources> L { get; set; } = default!;
        [Inject] private NavigationManager Nav { get; set; } = default!;
        [Inject] private IExcelImportService ExcelService { get; set; } = default!;

        [Inject] private IBaseRepository<Proyecto> ProyectoRepo { get; set; } = default!;
        [Inject] private IBaseRepository<ConfigBandum> ConfigBandaRepo { get; set; } = default!;
        [Inject] private IBaseRepository<Locale> LocaleRepo { get; set; } = default!;
        [Inject] private IBaseRepository<Idioma> IdiomaRepo { get; set; } = default!;
        [Inject] private IBaseRepository<Genero> GeneroRepo { get; set; } = default!;
        [Inject] private IBaseRepository<BandaInterprete> BandaRepo { get; set; } = default!;
        [Inject] private ITemaRepository TemaRepo { get; set; } = default!;

        /// <summary>
        /// Holds every song with its relations loaded. CurrentList filters it on each render, so no
        /// further database query happens while the user types or changes filters.
        /// </summary>
        private List<Tema> allTemas = [];
        private List<BandaInterprete> bandas = [];
        private List<Genero> generos = [];
        private List<Idioma> idiomas = [];
        private List<Proyecto> proyectos = [];
        private List<ConfigBandum> configs = [];
        private List<Locale> locales = [];

        /// <summary>
        /// Starts true so the first render shows the loading state before LoadData finishes.
        /// </summary>
        private bool loading = true;
        private string searchTerm = "";

        /// <summary>
        /// Ids are kept as strings because the selects bind to strings. An empty or null value
        /// means "no filter", and CurrentList only parses the value when it is non-empty.
        /// </summary>
        private string? filterBandaId;
        private string? filterGeneroId;

        // Estado para el Filtro Visual de Montado
        private string? filterMontadoState;

        // --- ESTADO DEL MODAL TEMAS ---
        private bool showModal = false;
        /// <summary>
        /// Filled by ValidateModel and cleared at the start of each validation, so it only ever
        /// shows errors from the latest save attempt.
        /// </summary>
        private List<string> validationErrors = [];
        /// <summary>
        /// A detached copy of the song being edited, or a fresh song whose IdTema is 0. Save uses
        /// IdTema == 0 to choose insert over update.
        /// </summary>
        private Tema model = new();
        private string? duracionError;

        // Listas para checkboxes múltiples
        private List<int> selectedConfigIds = [];
        /// <summary>
        /// These lists are treated as sets of ids. The Toggle methods and SaveQuickAdd never add an
        /// id twice, and Save turns each list into join entities.
        /// </summary>
        private List<int> selectedProyectoIds = [];
        private List<int> selectedLocalIds = [];

        // --- ESTADO DEL QUICK-ADD MODAL ---
        private string? quickAddType = null;
        /// <summary>
        /// Bound to the quick-add text box. quickAddType is null while the popup is closed, and its
        /// string value picks which catalogue SaveQuickAdd writes to.
        /// </summary>
        private string quickAddValue = "";

        // --- ESTADO DE IMPORTACIÓN EXCEL ---
        private bool showImportReview = false;
        /// <summary>
        /// Rows parsed from the chosen spreadsheet. They stay here between the review step and
        /// ProcessImportConfirm, which also changes their resolved ids as it creates catalogue
        /// entries.
        /// </summary>
        private List<ExcelTemaImportDto> importedItems = [];
        /// <summary>
        /// Set true for two seconds after CopyAiPrompt so the markup can show a "copied"
        /// confirmation.
        /// </summary>
        private bool promptCopied = false;

        // PARÁMETROS QUERY PARAMS
        [Parameter, SupplyParameterFromQuery(Name = "focus")]
        public string? FocusField { get; set; }

        /// <summary>
        /// When this is positive and matches a loaded song, CheckAutoEdit opens the editor for that
        /// song.
        /// </summary>
        [Parameter, SupplyParameterFromQuery(Name = "editId")]
        public int? EditId { get; set; }

        /// <summary>
        /// Read only once. ApplyQueryParams moves it into filterMontadoState and then nulls it.
        /// </summary>
        [Parameter, SupplyParameterFromQuery(Name = "montado")]
        public bool? FilterMontado { get; set; }

        [Parameter, SupplyParameterFromQuery(Name = "bandaId")]
        public int? FilterBandaIdParam { get; set; }

        [Parameter, SupplyParameterFromQuery(Name = "generoId")]
        public int? FilterGeneroIdParam { get; set; }

        /// <summary>
        /// Unlike banda and género, these parameters are read directly by CurrentList. ClearFilters
        /// does not reset them, so they keep filtering until the query string changes.
        /// </summary>
        [Parameter, SupplyParameterFromQuery(Name = "idiomaId")]
        public int? FilterIdiomaIdParam { get; set; }

        [Parameter, SupplyParameterFromQuery(Name = "configId")]
        public int? FilterConfigIdParam { get; set; }

        [Parameter, SupplyParameterFromQuery(Name = "proyectoId")]
        public int? FilterProyectoIdParam { get; set; }

        [Parameter, SupplyParameterFromQuery(Name = "nombre")]
        public string? FilterNombreParam { get; set; }

        [Parameter, SupplyParameterFromQuery(Name = "año")]
        public string? FilterAñoParam { get; set; }

        /// <summary>
        /// Loads the data before applying query parameters, so the filters and the auto-edit lookup
        /// in OnParametersSetAsync have songs to work on. Blazor waits for this task before calling
        /// OnParametersSetAsync.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await LoadData();
            ApplyQueryParams();
        }

        /// <summary>
        /// Runs on the first render and again whenever the parameters change. Navigating to a new
        /// editId therefore reopens the modal for that song.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            CheckAutoEdit();
            await Task.CompletedTask;
        }

        /// <summary>
        /// Does nothing if the id is not in allTemas, for example when the song was deleted or the
        /// data is still empty.
        /// </summary>
        private void CheckAutoEdit()
        {
            if (EditId.HasValue && EditId.Value > 0)
            {
                var item = allTemas.FirstOrDefault(t => t.IdTema == EditId.Value);
                if (item != null)
                {
                    PrepareEdit(item);
                }
            }
        }

        /// <summary>
        /// Copies query values into the editable filter fields so the user can change or clear them
        /// later. Parameters that are null or empty leave the current filter value unchanged.
        /// </summary>
        private void ApplyQueryParams()
        {
            if (FilterBandaIdParam != null)
            {
                filterBandaId = FilterBandaIdParam.Value.ToString();
            }
            if (FilterGeneroIdParam != null)
            {
                filterGeneroId = FilterGeneroIdParam.Value.ToString();
            }
            if (FilterMontado != null)
            {
                filterMontadoState = FilterMontado.Value ? "true" : "false";
                FilterMontado = null; // Desde aquí filtra el selector de estado, que el usuario puede cambiar o limpiar
            }
            if (!string.IsNullOrEmpty(FilterNombreParam))
            {
                searchTerm = FilterNombreParam;
            }
        }

        /// <summary>
        /// Reloads the six catalogues and then the songs, one after another. If a call throws, the
        /// lists loaded before it keep their new values and the later lists keep their old ones. In
        /// every case loading is reset in finally.
        /// </summary>
        private async Task LoadData()
        {
            try
            {
                loading = true;
                // Forces an asynchronous break so the component can render the loading state
                // before the repository calls start.
                await Task.Yield();

                var bandasData = await BandaRepo.GetAllAsync();
                // Each catalogue is sorted by its display field, so the first item is the
                // alphabetical first. PrepareNew relies on this when it picks defaults.
                bandas = [.. bandasData.OrderBy(b => b.Nombre)];

                var generosData = await GeneroRepo.GetAllAsync();
                generos = [.. generosData.OrderBy(g => g.Genero1)];

                var idiomasData = await IdiomaRepo.GetAllAsync();
                idiomas = [.. idiomasData.OrderBy(i => i.Idioma1)];

                var proyectosData = await ProyectoRepo.GetAllAsync();
                proyectos = [.. proyectosData.OrderBy(p => p.Nombre)];

                var configsData = await ConfigBandaRepo.GetAllAsync();
                configs = [.. configsData.OrderBy(c => c.Configuracion)];

                var localesData = await LocaleRepo.GetAllAsync();
                locales = [.. localesData.OrderBy(l => l.Nombre)];

                // Songs are kept in repository order; CurrentList sorts them by name for display.
                var temasData = await TemaRepo.GetAllWithRelationsAsync();
                allTemas = [.. temasData];
            }
            catch (Exception ex) { await Avisos.MostrarErrorAsync(ex); }
            finally { loading = false; }
        }

        /// <summary>
        /// All conditions are combined with AND, and a condition only applies when its filter has a
        /// value. For example, searchTerm "love" with filterMontadoState "false" keeps songs whose
        /// name contains "love" in any case and that are not marked montado. A null Nombre never
        /// matches a search, and the result is ordered by Nombre.
        /// </summary>
        private IEnumerable<Tema> CurrentList =>
            allTemas.Where(t =>
                (string.IsNullOrWhiteSpace(searchTerm) || (t.Nombre?.Contains(searchTerm, StringComparison.OrdinalIgnoreCase) ?? false)) &&
                (string.IsNullOrEmpty(filterBandaId) || t.IdBandaInterprete == int.Parse(filterBandaId)) &&
                (string.IsNullOrEmpty(filterGeneroId) || t.IdGenero == int.Parse(filterGeneroId)) &&
                (FilterMontado == null || t.TemaMontado == FilterMontado.Value) &&
                (string.IsNullOrEmpty(filterMontadoState) || t.TemaMontado == (filterMontadoState == "true")) &&
                (FilterIdiomaIdParam == null || t.IdIdioma == FilterIdiomaIdParam.Value) &&
                (FilterConfigIdParam == null || t.TemaConfigBandas.Any(tc => tc.IdConf == FilterConfigIdParam.Value)) &&
                (FilterProyectoIdParam == null || t.TemaProyectos.Any(tp => tp.IdProyecto == FilterProyectoIdParam.Value)) &&
                (string.IsNullOrEmpty(FilterAñoParam) || t.Año == FilterAñoParam)
            ).OrderBy(t => t.Nombre);

        /// <summary>
        /// Empty strings count as "no filter" in CurrentList, just like null.
        /// </summary>
        private void ClearFilters()
        {
            searchTerm = "";
            filterBandaId = "";
            filterGeneroId = "";
            filterMontadoState = "";
        }

        /// <summary>
        /// Defaults each required lookup to the first sorted entry. An empty catalogue gives 0,
        /// which ValidateModel then reports as missing.
        /// </summary>
        private void PrepareNew()
        {
            model = new Tema
            {
                IdBandaInterprete = bandas.FirstOrDefault()?.IdBandaInterprete ?? 0,
                IdGenero = generos.FirstOrDefault()?.IdGenero ?? 0,
                IdIdioma = idiomas.FirstOrDefault()?.IdIdioma ?? 0
            };
            selectedConfigIds = [];
            selectedProyectoIds = [];
            selectedLocalIds = [];
            showModal = true;
        }

        /// <summary>
        /// Copies the scalar fields into a new Tema, so edits in the modal leave the instance in
        /// allTemas unchanged until Save and LoadData replace it. Relations are not copied. Their
        /// ids go into the selection lists, and Save rebuilds the collections from those lists.
        /// </summary>
        private void PrepareEdit(Tema item)
        {
            model = new Tema
            {
                IdTema = item.IdTema,
                Nombre = item.Nombre,
                IdBandaInterprete = item.IdBandaInterprete,
                IdGenero = item.IdGenero,
                IdIdioma = item.IdIdioma,
                Año = item.Año,
                Tonalidad = item.Tonalidad,
                Duracion = item.Duracion,
                ProgramaGt = item.ProgramaGt,
                ProgramaVe = item.ProgramaVe,
                TemaMontado = item.TemaMontado
            };

            // Cargar checkboxes seleccionados
            selectedConfigIds = item.TemaConfigBandas?.Select(tc => tc.IdConf).ToList() ?? [];
            selectedProyectoIds = item.TemaProyectos?.Select(tp => tp.IdProyecto).ToList() ?? [];
            selectedLocalIds = item.TemaLocales?.Select(tl => tl.IdLocal).ToList() ?? [];

            showModal = true;
        }

        /// <summary>
        /// Adds the id if it is missing and removes it if it is present, so a second click undoes
        /// the first.
        /// </summary>
        private void ToggleConfig(int id)
        {
            if (selectedConfigIds.Contains(id)) selectedConfigIds.Remove(id);
            else selectedConfigIds.Add(id);
            StateHasChanged();
        }

        private void ToggleProyecto(int id)
        {
            if (selectedProyectoIds.Contains(id)) selectedProyectoIds.Remove(id);
            else selectedProyectoIds.Add(id);
            StateHasChanged();
        }

        private void ToggleLocal(int id)
        {
            if (selectedLocalIds.Contains(id)) selectedLocalIds.Remove(id);
            else selectedLocalIds.Add(id);
            StateHasChanged();
        }

        // --- QUICK ADD METHODS ---
        private void OpenQuickAdd(string type)
        {
            quickAddType = type;
            quickAddValue = "";
        }

        private void CloseQuickAdd()
        {
            quickAddType = null;
            quickAddValue = "";
        }

        /// <summary>
        /// An unknown or null type gives an empty title. GetQuickAddLabel falls back to the generic
        /// "Name" label instead.
        /// </summary>
        private string GetQuickAddTitle()
        {
            return quickAddType switch
            {
                "Banda" => L["BandArtist"],
                "Genero" => L["Genre"],
                "Idioma" => L["Language"],
                "Config" => L["ConfigBand"],
                "Local" => L["Local"],
                "Proyecto" => L["Project"],
                _ => ""
            };
        }

        private string GetQuickAddLabel()
        {
            return quickAddType switch
            {
                "Banda" => L["Name"],
                "Genero" => L["Genre"],
                "Idioma" => L["Language"],
                "Config" => L["ConfigBand"],
                "Local" => L["VenueName"],
                "Proyecto" => L["ProjectName"],
                _ => L["Name"]
            };
        }

        private string GetQuickAddPlaceholder()
        {
            return quickAddType switch
            {
                "Banda" => L["EgSodaStereo"],
                "Genero" => L["EgRock"],
                "Idioma" => L["EgSpanish"],
                "Config" => L["EgTrio"],
                "Local" => L["EgTerrace"],
                "Proyecto" => L["EgTour2026"],
                _ => ""
            };
        }

        /// <summary>
        /// Blank input does nothing. Otherwise the trimmed value is saved to the chosen catalogue,
        /// and the id is read from the entity after AddAsync, so this relies on the repository
        /// filling in the generated key. Single-value lookups set the id straight on model, while
        /// multi-select ones add it to their selection list. An unmatched type saves nothing, but
        /// the data still reloads and the popup still closes.
        /// </summary>
        private async Task SaveQuickAdd()
        {
            if (string.IsNullOrWhiteSpace(quickAddValue)) return;

            int newId = 0;
            if (quickAddType == "Banda")
            {
                var newItem = new BandaInterprete { Nombre = quickAddValue.Trim() };
                await BandaRepo.AddAsync(newItem);
                newId = newItem.IdBandaInterprete;
                model.IdBandaInterprete = newId;
            }
            else if (quickAddType == "Genero")
            {
                var newItem = new Genero { Genero1 = quickAddValue.Trim() };
                await GeneroRepo.AddAsync(newItem);
                newId = newItem.IdGenero;
                model.IdGenero = newId;
            }
            else if (quickAddType == "Idioma")
            {
                var newItem = new Idioma { Idioma1 = quickAddValue.Trim() };
                await IdiomaRepo.AddAsync(newItem);
                newId = newItem.IdIdioma;
                model.IdIdioma = newId;
            }
            else if (quickAddType == "Config")
            {
                var newItem = new ConfigBandum { Configuracion = quickAddValue.Trim() };
                await ConfigBandaRepo.AddAsync(newItem);
                newId = newItem.IdConf;
                if (!selectedConfigIds.Contains(newId)) selectedConfigIds.Add(newId);
            }
            else if (quickAddType == "Local")
            {
                var newItem = new Locale { Nombre = quickAddValue.Trim() };
                await LocaleRepo.AddAsync(newItem);
                newId = newItem.IdLocal;
                if (!selectedLocalIds.Contains(newId)) selectedLocalIds.Add(newId);
            }
            else if (quickAddType == "Proyecto")
            {
                var newItem = new Proyecto { Nombre = quickAddValue.Trim() };
                await ProyectoRepo.AddAsync(newItem);
                newId = newItem.IdProyecto;
                if (!selectedProyectoIds.Contains(newId)) selectedProyectoIds.Add(newId);
            }

            // Reloads so the new entry appears in the dropdowns and checkbox lists before the
            // popup closes. model and the selection lists are not touched by LoadData, so the
            // unsaved form stays intact.
            await LoadData();
            CloseQuickAdd();
            StateHasChanged();
        }

        /// <summary>
        /// An empty duration is allowed. A zero result from ParseDuration counts as unparseable
        /// unless the text is exactly "00:00". Valid input is rewritten in the format
        /// FormatDuration produces.
        /// </summary>
        private void OnDuracionBlur()
        {
            if (string.IsNullOrWhiteSpace(model.Duracion))
            {
                duracionError = null;
                return;
            }

            var parsed = TimeUtils.ParseDuration(model.Duracion);
            if (parsed == TimeSpan.Zero && model.Duracion != "00:00")
            {
                duracionError = L["InvalidDurationFormat"];
            }
            else
            {
                model.Duracion = TimeUtils.FormatDuration(parsed);
                duracionError = null;
            }
        }

        /// <summary>
        /// Ids of 0 mean "not chosen". Every check runs, so the user sees all missing fields at
        /// once.
        /// </summary>
        private bool ValidateModel()
        {
            validationErrors.Clear();
            if (string.IsNullOrWhiteSpace(model.Nombre))
                validationErrors.Add(L["NameRequiredError"]);
            if (model.IdBandaInterprete == 0)
                validationErrors.Add(L["BandRequiredError"]);
            if (model.IdGenero == 0)
                validationErrors.Add(L["GenreRequiredError"]);
            if (model.IdIdioma == 0)
                validationErrors.Add(L["LanguageRequiredError"]);
            return validationErrors.Count == 0;
        }

        /// <summary>
        /// Runs OnDuracionBlur first, because the user may save without ever leaving the duration
        /// field. This normalizes the duration and sets duracionError before the checks.
        /// </summary>
        private async Task Save()
        {
            OnDuracionBlur();
            if (!ValidateModel()) return;
            if (!string.IsNullOrEmpty(duracionError))
                return;

            // Asignar listas de selección múltiple
            model.TemaProyectos = [.. selectedProyectoIds.Select(id => new TemaProyecto { IdProyecto = id })];
            model.TemaLocales = [.. selectedLocalIds.Select(id => new TemaLocal { IdLocal = id })];
            model.TemaConfigBandas = [.. selectedConfigIds.Select(id => new TemaConfigBanda { IdConf = id })];

            if (model.IdTema == 0) await TemaRepo.AddAsync(model);
            else await TemaRepo.UpdateAsync(model);

            showModal = false;
            await LoadData();
        }

        /// <summary>
        /// Deletes by id and reloads. The item passed in is not removed from allTemas directly.
        /// </summary>
        private async Task Delete(Tema item)
        {
            await TemaRepo.DeleteAsync(item.IdTema);
            await LoadData();
        }

        // --- EXCEL IMPORT METHODS ---
        private async Task CopyAiPrompt()
        {
            // The current search text is used as the band name in the prompt, with a bracketed
            // label when the search is empty.
            var banda = string.IsNullOrWhiteSpace(searchTerm) ? "[Banda]" : searchTerm;
            string prompt = L["ExcelAiPromptTemplate", banda];
            // IStringLocalizer returns the key itself when a resource is missing. In that case, or
            // when the string is empty, the built-in Spanish prompt is used instead.
            if (prompt == "ExcelAiPromptTemplate" || string.IsNullOrEmpty(prompt))
            {
                prompt = $"Genera una TABLA PARA UN ARCHIVO EXCEL con los temas de la banda {banda}. Con las columnas: 'Nombre del Tema', 'Idioma', 'Banda o Artista', 'Género', 'Año', 'Tonalidad' y 'Duración' (en formato mm:ss). Asegúrate de completar todos los datos con precisión.";
            }
            await Microsoft.Maui.ApplicationModel.DataTransfer.Clipboard.Default.SetTextAsync(prompt);
            promptCopied = true;
            StateHasChanged();
            // Shows the confirmation for two seconds, then re-renders to hide it.
            await Task.Delay(2000);
            promptCopied = false;
            StateHasChanged();
        }

        private async Task ImportExcel()
        {
            try
            {
                // Limits the picker by extension on Windows and by the xlsx MIME type on Android.
                var pickOptions = new Microsoft.Maui.Storage.PickOptions
                {
                    PickerTitle = L["SelectExcelFile"],
                    FileTypes = new Microsoft.Maui.Storage.FilePickerFileType(
                        new Dictionary<Microsoft.Maui.Devices.DevicePlatform, IEnumerable<string>>
                        {
                            { Microsoft.Maui.Devices.DevicePlatform.WinUI, new[] { ".xlsx" } },
                            { Microsoft.Maui.Devices.DevicePlatform.Android, new[] { "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet" } }
                        })
                };

                var result = await Microsoft.Maui.Storage.FilePicker.Default.PickAsync(pickOptions);
                // A null result means the user cancelled the picker, and nothing else happens.
                if (result != null)
                {
                    loading = true;
                    StateHasChanged();
                    using var stream = await result.OpenReadAsync();
                    importedItems = await ExcelService.ParseExcelAsync(stream);

                    // An empty parse leaves the review dialog closed. importedItems still holds
                    // the empty list.
                    if (importedItems.Any())
                    {
                        showImportReview = true;
                    }
                }
            }
            catch (Exception ex)
            {
                await Avisos.MostrarErrorAsync(ex);
            }
            finally
            {
                loading = false;
                StateHasChanged();
            }
        }

        /// <summary>
        /// Saves the rows in sheet order without a wrapping transaction. Rows saved before an
        /// exception stay saved, and the catch reloads so they appear. Duplicate rows are skipped
        /// unless they differ from the existing song and are not marked "keep".
        /// </summary>
        private async Task ProcessImportConfirm()
        {
            try
            {
                loading = true;
                showImportReview = false;
                StateHasChanged();

                foreach (var item in importedItems)
                {
                    // A duplicate with no differences has nothing to update.
                    if (item.IsDuplicate && !item.HasDiscrepancy) continue;
                    if (item.IsDuplicate && item.HasDiscrepancy && item.ImportAction == "keep") continue;

                    // 1. Resolve Catalogues
                    int bandaId = item.ResolvedBandaId;
                    // The first row that needs a new band creates it. Every row with the same band
                    // name, compared case-insensitively, is then marked as resolved to that id, so
                    // the band is created only once. For example, rows "Muse" and "muse" that are
                    // both new give one insert; the second row picks up the new id and skips
                    // creation.
                    if (item.IsNewBanda)
                    {
                        var newBanda = new BandaInterprete { Nombre = item.Banda };
                        await BandaRepo.AddAsync(newBanda);
                        bandaId = newBanda.IdBandaInterprete;
                        // Las demás filas de esta banda nueva usan la recién creada
                        foreach (var otro in importedItems.Where(o => o.IsNewBanda && o.Banda.Equals(item.Banda, StringComparison.OrdinalIgnoreCase)))
                            (otro.IsNewBanda, otro.ResolvedBandaId) = (false, bandaId);
                    }

                    int generoId = item.ResolvedGeneroId;
                    if (item.IsNewGenero)
                    {
                        var newGenero = new Genero { Genero1 = item.Genero };
                        await GeneroRepo.AddAsync(newGenero);
                        generoId = newGenero.IdGenero;
                        // Las demás filas de este género nuevo usan el recién creado
                        foreach (var otro in importedItems.Where(o => o.IsNewGenero && o.Genero.Equals(item.Genero, StringComparison.OrdinalIgnoreCase)))
                            (otro.IsNewGenero, otro.ResolvedGeneroId) = (false, generoId);
                    }

                    // Resolved the same way as band and genre: one insert per distinct new name,
                    // with the new id pushed to the matching rows.
                    int idiomaId = item.ResolvedIdiomaId;
                    if (item.IsNewIdioma)
                    {
                        var newIdioma = new Idioma { Idioma1 = item.Idioma };
                        await IdiomaRepo.AddAsync(newIdioma);
                        idiomaId = newIdioma.IdIdioma;
                        // Las demás filas de este idioma nuevo usan el recién creado
                        foreach (var otro in importedItems.Where(o => o.IsNewIdioma && o.Idioma.Equals(item.Idioma, StringComparison.OrdinalIgnoreCase)))
                            (otro.IsNewIdioma, otro.ResolvedIdiomaId) = (false, idiomaId);
                    }

                    // 2. Process Tema
                    if (item.IsDuplicate && item.ImportAction == "overwrite")
                    {
                        // On overwrite, only year, key, duration, genre and language of the
                        // existing song change. Name and band stay as they were, so the bandaId
                        // resolved above is not used on this path.
                        var tema = item.ExistingTema!;
                        tema.Año = item.Año;
                        tema.Tonalidad = item.Tonalidad;
                        tema.Duracion = item.Duracion;
                        tema.IdGenero = generoId;
                        tema.IdIdioma = idiomaId;
                        await TemaRepo.UpdateAsync(tema);
                    }
                    else
                    {
                        // Non-duplicates, and duplicates with an action other than "keep" or
                        // "overwrite", become new songs. No relations are set, and TemaMontado
                        // keeps the Tema default.
                        var newTema = new Tema
                        {
                            Nombre = item.Nombre,
                            IdBandaInterprete = bandaId,
                            IdGenero = generoId,
                            IdIdioma = idiomaId,
                            Año = item.Año,
                            Tonalidad = item.Tonalidad,
                            Duracion = item.Duracion
                        };
                        await TemaRepo.AddAsync(newTema);
                    }
                }

                await LoadData();
            }
            catch (Exception ex)
            {
                // Reloads before the error notice so the list already shows the rows saved before
                // the failure.
                await LoadData(); // Muestra lo que sí se guardó antes del error
                await Avisos.MostrarErrorAsync(ex);
            }
            finally
            {
                // Reset here, because the reloads above set loading back through LoadData only on
                // their own paths; this also covers the case where LoadData itself throws.
                loading = false;
                StateHasChanged();
            }
        }
    }
}
