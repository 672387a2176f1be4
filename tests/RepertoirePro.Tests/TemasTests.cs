/*
 * Exercises the songs page and the services behind it: listing and filtering on the page and from
 * query-string parameters, the add and edit form with validation, duration normalisation and
 * multi-select links, quick-add of catalogue entries from the form, copying the AI prompt, and
 * Excel import with its review dialog. Most tests first seed catalogue rows and two songs. Rows
 * are compared as their first four cells joined by bars. The last tests call the import service
 * and the song repository directly to check similarity matching and paging.
 */
using Bunit;
using Microsoft.AspNetCore.Components;
using MiniExcelLibs;
using RepertoirePro.Application.Services;
using RepertoirePro.Components.Pages;
using RepertoirePro.Domain.Entities;
using RepertoirePro.Domain.Interfaces;
using RepertoirePro.Infrastructure.Repositories;
using Xunit;

namespace RepertoirePro.Tests;

public class TemasTests : PruebaBase
{
    /// <summary>
    /// Seeded entities are kept so tests can use their database-assigned ids in filters and
    /// expected values.
    /// </summary>
    private Idioma español = null!;
    private BandaInterprete soda = null!, prisioneros = null!;
    private Genero rock = null!, pop = null!;
    private ConfigBandum trio = null!;
    private Proyecto gira = null!;
    private Locale terraza = null!;

    /// <summary>
    /// Seeds two Spanish songs with different bands and genres: the 1986 one is mounted and linked
    /// to a band configuration and a project, the 1990 one is pending and linked to a venue, so
    /// band, genre, state, configuration, project, venue and year filters each keep one.
    /// </summary>
    private async Task Sembrar()
    {
        español = await Agregar(new Idioma { Idioma1 = "Español" });
        soda = await Agregar(new BandaInterprete { Nombre = "Soda Stereo" });
        prisioneros = await Agregar(new BandaInterprete { Nombre = "Los Prisioneros" });
        rock = await Agregar(new Genero { Genero1 = "Rock" });
        pop = await Agregar(new Genero { Genero1 = "Pop" });
        trio = await Agregar(new ConfigBandum { Configuracion = "Trío" });
        gira = await Agregar(new Proyecto { Nombre = "Gira" });
        terraza = await Agregar(new Locale { Nombre = "Terraza" });
        var temas = Servicio<ITemaRepository>();
        await temas.AddAsync(new Tema
        {
            Nombre = "Tren al sur", IdBandaInterprete = prisioneros.IdBandaInterprete, IdGenero = pop.IdGenero, IdIdioma = español.IdIdioma,
            Año = "1990", Tonalidad = "", Duracion = "04:00", TemaLocales = [new TemaLocal { IdLocal = terraza.IdLocal }]
        });
        await temas.AddAsync(new Tema
        {
            Nombre = "Persiana americana", IdBandaInterprete = soda.IdBandaInterprete, IdGenero = rock.IdGenero, IdIdioma = español.IdIdioma,
            Año = "1986", Tonalidad = "", Duracion = "04:00", TemaMontado = true,
            TemaConfigBandas = [new TemaConfigBanda { IdConf = trio.IdConf }], TemaProyectos = [new TemaProyecto { IdProyecto = gira.IdProyecto }]
        });
    }

    /// <summary>
    /// A row becomes its first four cells joined by '|': name, band, genre and state, as in the
    /// expected strings.
    /// </summary>
    private static List<string> Filas(IRenderedComponent<Temas> cut) =>
        cut.FindAll("tbody tr").Select(tr => string.Join("|", tr.QuerySelectorAll("td").Take(4).Select(td => td.TextContent.Trim()))).ToList();

    private IRenderedComponent<Temas> Abrir(string consulta = "")
    {
        // Navigating first lets the page read its filters from the query string when it
        // initialises.
        Servicio<NavigationManager>().NavigateTo("temas" + consulta);
        var cut = Render<Temas>();
        cut.WaitForElement(".filter-box");
        return cut;
    }

    /// <summary>
    /// Loads with relations so link collections are filled; Single throws unless exactly one song
    /// has that name.
    /// </summary>
    private async Task<Tema> Buscar(string nombre) =>
        (await Servicio<ITemaRepository>().GetAllWithRelationsAsync()).Single(t => t.Nombre == nombre);

    [Fact]
    public async Task La_lista_se_ordena_y_los_filtros_la_reducen()
    {
        await Sembrar();
        var cut = Abrir();
        // Rows sort by name; the mounted song shows "Montado" and the pending one "Pendiente".
        Assert.Equal(["Persiana americana|Soda Stereo|Rock|Montado", "Tren al sur|Los Prisioneros|Pop|Pendiente"], Filas(cut));

        // Uppercase text still matches, so the name search ignores case.
        await cut.Find(".filter-box input").Escribir("TREN");
        Assert.Equal(["Tren al sur|Los Prisioneros|Pop|Pendiente"], Filas(cut));
        await cut.Find(".btn-clear").Clic();
        // The filter selects are band, genre and mounted state in that order, each taking an id or
        // "true"/"false"; Clear brings back both songs.
        await cut.FindAll(".filter-box select")[0].Cambiar(soda.IdBandaInterprete.ToString());
        Assert.Equal(["Persiana americana|Soda Stereo|Rock|Montado"], Filas(cut));
        await cut.Find(".btn-clear").Clic();
        await cut.FindAll(".filter-box select")[1].Cambiar(pop.IdGenero.ToString());
        Assert.Equal(["Tren al sur|Los Prisioneros|Pop|Pendiente"], Filas(cut));
        await cut.Find(".btn-clear").Clic();
        await cut.FindAll(".filter-box select")[2].Cambiar("true");
        Assert.Equal(["Persiana americana|Soda Stereo|Rock|Montado"], Filas(cut));
        await cut.Find(".btn-clear").Clic();
        Assert.Equal(2, Filas(cut).Count);
    }

    [Fact]
    public async Task Los_filtros_de_la_direccion_reducen_la_lista_y_editId_abre_el_tema()
    {
        await Sembrar();
        // Each address parameter alone narrows the list to its song; the language id matches both.
        Assert.Equal(["Tren al sur"], Nombres(Abrir($"?bandaId={prisioneros.IdBandaInterprete}")));
        Assert.Equal(["Persiana americana"], Nombres(Abrir($"?generoId={rock.IdGenero}")));
        Assert.Equal(["Persiana americana"], Nombres(Abrir($"?configId={trio.IdConf}")));
        Assert.Equal(["Persiana americana"], Nombres(Abrir($"?proyectoId={gira.IdProyecto}")));
        // El estado montado de la dirección queda en su selector: el usuario lo cambia o lo limpia
        var montados = Abrir("?montado=true");
        Assert.Equal(["Persiana americana"], Nombres(montados));
        // Changing the selector overrides the address state, and Clear removes it as well.
        await montados.FindAll(".filter-box select")[2].Cambiar("false");
        Assert.Equal(["Tren al sur"], Nombres(montados));
        await montados.Find(".btn-clear").Clic();
        Assert.Equal(2, Nombres(montados).Count);
        // Year and a lowercase partial name filter too.
        Assert.Equal(["Tren al sur"], Nombres(Abrir("?año=1990")));
        Assert.Equal(["Persiana americana"], Nombres(Abrir("?nombre=persiana")));
        Assert.Equal(2, Nombres(Abrir($"?idiomaId={español.IdIdioma}")).Count);

        var persiana = await Buscar("Persiana americana");
        // The form opens for that song once data has loaded, hence the retry.
        var cut = Abrir($"?editId={persiana.IdTema}");
        cut.WaitForAssertion(() => Assert.Equal("Persiana americana", cut.Find(".modal-box input").GetAttribute("value")));

        static List<string> Nombres(IRenderedComponent<Temas> cut) => Filas(cut).Select(f => f.Split('|')[0]).ToList();
    }

    [Fact]
    public async Task Agregar_valida_normaliza_la_duracion_y_guarda_las_multiselecciones()
    {
        await Sembrar();
        var cut = Abrir();
        await cut.Find(".header-actions .btn-add").Clic();
        var selects = cut.FindAll(".modal-box select");
        // The form's selects are language, band and genre; the preselected band and genre are the
        // second-seeded ones, which come first by name.
        Assert.Equal([español.IdIdioma.ToString(), prisioneros.IdBandaInterprete.ToString(), pop.IdGenero.ToString()], selects.Select(s => s.GetAttribute("value")));

        // Submitting the empty form reports only the missing name; the empty duration passes.
        await cut.Find("form").Enviar();
        Assert.Equal(["El nombre es obligatorio."], cut.FindAll(".modal-box small").Select(s => s.TextContent));

        // The fourth text input is the duration; its format is checked on blur and still blocks
        // submit once the name is filled.
        var duracion = cut.FindAll(".modal-box input.form-input")[3];
        await duracion.Cambiar("abc");
        // Inputs are looked up again after each event because re-rendering can replace the
        // elements.
        await cut.FindAll(".modal-box input.form-input")[3].Salir();
        Assert.Contains("Formato de duración no válido (use mm:ss).", cut.Find(".modal-box").TextContent);
        await cut.FindAll(".modal-box input.form-input")[0].Cambiar("Cuando pase el temblor");
        await cut.Find("form").Enviar();
        Assert.Equal(["Formato de duración no válido (use mm:ss)."], cut.FindAll(".modal-box small").Select(s => s.TextContent));

        await cut.FindAll(".modal-box input.form-input")[3].Cambiar("3:45");
        await cut.FindAll(".modal-box input.form-input")[3].Salir();
        // On blur "3:45" is normalised to "03:45", the five-character form that is saved.
        Assert.Equal("03:45", cut.FindAll(".modal-box input.form-input")[3].GetAttribute("value"));
        // Ticks the single entry of each multi-select: configuration, project and venue, in the
        // order the assertions below check.
        for (var i = 0; i < 3; i++) await cut.FindAll(".multiselect-item input")[i].Cambiar(true);
        // #chkM is the mounted checkbox.
        await cut.Find("#chkM").Cambiar(true);
        await cut.Find("form").Enviar();
        // The modal closing marks a successful save.
        cut.WaitForAssertion(() => Assert.Empty(cut.FindAll(".modal-box")));

        var tema = await Buscar("Cuando pase el temblor");
        Assert.Equal(("03:45", true, prisioneros.IdBandaInterprete), (tema.Duracion, tema.TemaMontado, tema.IdBandaInterprete));
        Assert.Equal([trio.IdConf], tema.TemaConfigBandas.Select(c => c.IdConf));
        Assert.Equal([gira.IdProyecto], tema.TemaProyectos.Select(p => p.IdProyecto));
        Assert.Equal([terraza.IdLocal], tema.TemaLocales.Select(l => l.IdLocal));

        // The new song is first by name; reopening it shows all three links checked from the
        // database.
        await cut.FindAll("tbody tr")[0].QuerySelector(".btn-edit")!.Clic();
        Assert.Equal(3, cut.FindAll(".multiselect-item input").Count(c => c.HasAttribute("checked")));
    }

    [Fact]
    public async Task Editar_guarda_todo_y_borrar_quita_el_tema_con_sus_enlaces()
    {
        await Sembrar();
        var cut = Abrir();
        // Row 0 is the mounted song: the edit changes year and genre, unticks its configuration
        // and ticks the venue, leaving its project.
        await cut.FindAll("tbody tr")[0].QuerySelector(".btn-edit")!.Clic();
        await cut.FindAll(".modal-box input.form-input")[1].Cambiar("1985");
        await cut.FindAll(".modal-box select")[2].Cambiar(pop.IdGenero.ToString());
        await cut.FindAll(".multiselect-item input")[0].Cambiar(false);
        await cut.FindAll(".multiselect-item input")[2].Cambiar(true);
        await cut.Find("form").Enviar();
        cut.WaitForAssertion(() => Assert.Equal("Persiana americana|Soda Stereo|Pop|Montado", Filas(cut)[0]));

        var persiana = await Buscar("Persiana americana");
        Assert.Equal("1985", persiana.Año);
        Assert.Empty(persiana.TemaConfigBandas);
        Assert.Equal([gira.IdProyecto], persiana.TemaProyectos.Select(p => p.IdProyecto));
        Assert.Equal([terraza.IdLocal], persiana.TemaLocales.Select(l => l.IdLocal));

        // Row 1 is the pending song; after deleting it, one venue link remains, the one just given
        // to the mounted song, so the deleted song's link went too.
        await cut.FindAll("tbody tr")[1].QuerySelector(".btn-del")!.Clic();
        cut.WaitForAssertion(() => Assert.Single(Filas(cut)));
        var restantes = await Servicio<ITemaRepository>().GetAllWithRelationsAsync();
        Assert.Equal(["Persiana americana"], restantes.Select(t => t.Nombre));
        Assert.Equal(1, Servicio<Infrastructure.Data.MusicListDbContext>().TemaLocales.Count());
    }

    [Fact]
    public async Task El_alta_rapida_guarda_y_selecciona_cada_catalogo_en_el_formulario()
    {
        // With an empty database, each quick-add saves an entry that becomes the catalogue's first
        // entry and is selected in the open form.
        var cut = Abrir();
        await cut.Find(".header-actions .btn-add").Clic();
        // Values follow the button order: language, band, genre, configuration, project and venue.
        string[] valores = ["Inglés", "Queen", "Rock", "Cuarteto", "Gira 2026", "Terraza"];
        for (var i = 0; i < valores.Length; i++)
        {
            await cut.FindAll(".btn-quick-add")[i].Clic();
            await cut.Find(".modal-quick input").Cambiar(valores[i]);
            await cut.Find(".modal-quick form").Enviar();
            cut.WaitForAssertion(() => Assert.Empty(cut.FindAll(".modal-quick")));
        }

        // Each catalogue's only entry gets id 1, so all three selects hold "1".
        Assert.Equal(["1", "1", "1"], cut.FindAll(".modal-box select").Select(s => s.GetAttribute("value")));
        Assert.Equal(["Inglés", "Queen", "Rock"], cut.FindAll(".modal-box select option[selected]").Select(o => o.TextContent));
        Assert.Equal(["Cuarteto", "Gira 2026", "Terraza"], cut.FindAll(".multiselect-item").Where(m => m.QuerySelector("input")!.HasAttribute("checked")).Select(m => m.TextContent.Trim()));
    }

    [Fact]
    public async Task El_prompt_de_IA_va_al_portapapeles_con_el_termino_buscado()
    {
        var cut = Abrir();
        // The first click copies the template with a placeholder band; after text is typed into
        // the search box, the second copy names it.
        cut.Find(".btn-prompt").Click();
        await cut.Find(".filter-box input").Escribir("Soda Stereo");
        cut.Find(".btn-prompt").Click();

        cut.WaitForAssertion(() => Assert.Contains("Copiado", cut.Find(".btn-prompt").TextContent));
        var textos = JSInterop.Invocations["navigator.clipboard.writeText"].Select(i => (string)i.Arguments[0]!).ToList();
        Assert.Contains("con los temas de la banda [Banda]. Con las columnas", textos[0]);
        Assert.StartsWith("Genera una TABLA PARA UN ARCHIVO EXCEL con los temas de la banda Soda Stereo.", textos[1]);
        // The four-second limit checks that the "copied" label reverts within that time, shorter
        // than the ten-second default.
        cut.WaitForAssertion(() => Assert.Contains("Prompt IA", cut.Find(".btn-prompt").TextContent), TimeSpan.FromSeconds(4));
    }

    /// <summary>
    /// Builds an in-memory .xlsx whose header row uses the column names the importer reads;
    /// tonality is blank and duration fixed at "04:00".
    /// </summary>
    private static byte[] Excel(params (string Nombre, string Idioma, string Banda, string Genero, string Año)[] filas)
    {
        var datos = filas.Select(f => new Dictionary<string, object>
        {
            ["NOMBRE DEL TEMA"] = f.Nombre, ["Idioma"] = f.Idioma, ["Banda o Artista"] = f.Banda, ["Genero"] = f.Genero,
            ["Año"] = f.Año, ["Tonalidad"] = "", ["Duracion"] = "04:00"
        });
        using var flujo = new MemoryStream();
        flujo.SaveAs(datos);
        return flujo.ToArray();
    }

    [Fact]
    public async Task Importar_revisa_nuevos_duplicados_y_diferencias_y_confirma_lo_elegido()
    {
        await Sembrar();
        // Six rows: two new songs sharing a new band and genre, one with no name, one identical to
        // a seeded song except for an unaccented language, one with a changed year, and a
        // lowercase copy of a seeded song with another changed year.
        ElegirArchivo("temas.xlsx", Excel(
            ("Lamento boliviano", "Español", "Enanitos Verdes", "Rock en español", "1994"),
            ("Tus viejas cartas", "Español", "Enanitos Verdes", "Rock en español", "1996"),
            ("", "Español", "Nadie", "Rock", ""),
            ("Tren al sur", "Espanol", "Los Prisioneros", "Pop", "1990"),
            ("Persiana americana", "Español", "Soda Stereo", "Rock", "1987"),
            ("tren al sur", "Español", "los prisioneros", "Pop", "1991")));
        var cut = Abrir();

        await cut.Find(".btn-import").Clic();
        cut.WaitForElement(".modal-xl");
        var filas = cut.FindAll(".modal-xl tbody tr");
        // The nameless row is dropped, leaving five; the unaccented language still counts as
        // identical.
        Assert.Equal(5, filas.Count);
        Assert.Contains("Nuevo tema", filas[0].TextContent);
        Assert.Contains("Ya existe (idéntico)", filas[2].TextContent);
        Assert.Contains("Año: 1986 -> 1987", filas[3].TextContent);
        Assert.Contains("Año: 1990 -> 1991", filas[4].TextContent);
        // "keep" on the second select leaves year 1990 in place, while the other changed row, left
        // at its default, is updated to 1987.
        await cut.FindAll(".modal-xl select")[1].Cambiar("keep");
        await cut.Find(".modal-xl .modal-foot .btn-main").Clic();

        // Four songs: the two seeded plus the two new; duplicates and differences add no rows.
        cut.WaitForAssertion(() => Assert.Equal(4, Filas(cut).Count));
        Assert.Equal("Lamento boliviano|Enanitos Verdes|Rock en español|Pendiente", Filas(cut)[0]);
        Assert.Equal("1987", (await Buscar("Persiana americana")).Año);
        Assert.Equal("1990", (await Buscar("Tren al sur")).Año);
        // Una banda y un género nuevos nombrados en dos filas se crean una sola vez
        Assert.Single(await NombresDeBandas(), "Enanitos Verdes");
        Assert.Single((await Servicio<IBaseRepository<Genero>>().GetAllAsync()).Select(g => g.Genero1), "Rock en español");
        var (lamento, cartas) = (await Buscar("Lamento boliviano"), await Buscar("Tus viejas cartas"));
        // Both new songs point to the same created band and genre.
        Assert.Equal((lamento.IdBandaInterprete, lamento.IdGenero), (cartas.IdBandaInterprete, cartas.IdGenero));

        // Si la base falla a medias (un género borrado tras la revisión), avisa y lista lo que sí se guardó
        var balada = await Agregar(new Genero { Genero1 = "Balada" });
        ElegirArchivo("temas.xlsx", Excel(("Signos", "Español", "Soda Stereo", "Rock", "1986"), ("Zoom", "Español", "Soda Stereo", "Balada", "1995")));
        await cut.Find(".btn-import").Clic();
        cut.WaitForElement(".modal-xl");
        // The genre is removed after the review read it, so saving the second row breaks its
        // foreign key.
        await Servicio<IBaseRepository<Genero>>().DeleteAsync(balada.IdGenero);
        await cut.Find(".modal-xl .modal-foot .btn-main").Clic();
        // The first row is still saved and listed, and exactly one alert carries the foreign key
        // error.
        cut.WaitForAssertion(() => Assert.Contains("Signos|Soda Stereo|Rock|Pendiente", Filas(cut)));
        Assert.Contains("FOREIGN KEY", (string)Assert.Single(JSInterop.Invocations["alert"]).Arguments[0]!);
    }

    [Fact]
    public async Task La_importacion_reconoce_catalogos_por_similitud_sin_acentos_con_95_para_bandas_y_85_para_generos_e_idiomas()
    {
        await Sembrar();
        await Agregar(new Genero { Genero1 = "Rock progresivo" });
        using var flujo = new MemoryStream(Excel(
            ("A", "ESPAÑOL", "Soda Stéreo", "Rock progresiv", ""),
            ("B", "Espanol", "Los Prisionero", "Rok", ""),
            ("Persiana Americana", "Español", "Soda Stereo", "Rock", "1986")));

        var filas = await Servicio<IExcelImportService>().ParseExcelAsync(flujo);

        // Accent and case differences still match the seeded band and language, and "Rock
        // progresiv" is near enough to the added "Rock progresivo".
        Assert.Equal((soda.IdBandaInterprete, false, español.IdIdioma), (filas[0].ResolvedBandaId, filas[0].IsNewGenero, filas[0].ResolvedIdiomaId));
        // A band one letter short counts as new, as does "Rok"; the unaccented language still
        // matches.
        Assert.Equal((true, true, false), (filas[1].IsNewBanda, filas[1].IsNewGenero, filas[1].IsNewIdioma));
        Assert.False(filas[0].IsDuplicate);
        // A title differing only in case, with equal fields, is a duplicate without discrepancy.
        Assert.Equal((true, false), (filas[2].IsDuplicate, filas[2].HasDiscrepancy));
    }

    [Fact]
    public async Task TemaRepository_pagina_filtra_cuenta_y_da_los_recientes()
    {
        await Sembrar();
        var repo = (TemaRepository)Servicio<ITemaRepository>();

        // Arguments are page number then size: page 2 of size 1 holds the second song by name,
        // while the total counts every match.
        var (pagina, total) = await repo.GetPagedAsync(2, 1);
        Assert.Equal((2, "Tren al sur"), (total, pagina.Single().Nombre));
        (pagina, total) = await repo.GetPagedAsync(1, 10, "Persiana", soda.IdBandaInterprete, rock.IdGenero, español.IdIdioma, "1986");
        Assert.Equal((1, "Soda Stereo"), (total, pagina.Single().IdBandaInterpreteNavigation.Nombre));
        (_, total) = await repo.GetPagedAsync(1, 10, año: "2000");
        // A year with no songs gives a zero total.
        Assert.Equal(0, total);

        // With a count of 1, the song added last comes back.
        Assert.Equal(["Persiana americana"], (await repo.GetRecientesAsync(1)).Select(t => t.Nombre));
        Assert.Equal(2, await repo.GetCountAsync());
    }
}
