/*
 * Runs one shared add, edit, search, delete and blank-name scenario on each of the six
 * single-field catalogue pages, and checks the generic repository across an add, an update and a
 * full wipe.
 */
using Bunit;
using Microsoft.AspNetCore.Components;
using RepertoirePro.Application.Services;
using RepertoirePro.Components.Pages;
using RepertoirePro.Domain.Entities;
using RepertoirePro.Domain.Interfaces;
using Xunit;

namespace RepertoirePro.Tests;

public class CatalogosTests : PruebaBase
{
    [Fact] public Task Bandas_agrega_edita_busca_borra_y_rechaza_vacio() => ProbarCatalogo<Bandas>();
    [Fact] public Task Generos_agrega_edita_busca_borra_y_rechaza_vacio() => ProbarCatalogo<Generos>();
    [Fact] public Task Idiomas_agrega_edita_busca_borra_y_rechaza_vacio() => ProbarCatalogo<Idiomas>();
    [Fact] public Task Locales_agrega_edita_busca_borra_y_rechaza_vacio() => ProbarCatalogo<Locales>();
    [Fact] public Task Proyectos_agrega_edita_busca_borra_y_rechaza_vacio() => ProbarCatalogo<Proyectos>();
    [Fact] public Task Configuraciones_agrega_edita_busca_borra_y_rechaza_vacio() => ProbarCatalogo<Configuraciones>();

    [Fact]
    public async Task El_repositorio_edita_lo_recien_agregado_y_agrega_tras_borrar_todo_en_el_mismo_contexto()
    {
        var repo = Servicio<IBaseRepository<BandaInterprete>>();
        var banda = new BandaInterprete { Nombre = "Antes" };
        await repo.AddAsync(banda);
        // The update uses a separate instance carrying the just-added id rather than the added
        // object itself.
        await repo.UpdateAsync(new BandaInterprete { IdBandaInterprete = banda.IdBandaInterprete, Nombre = "Editada" });
        Assert.Equal("SUCCESS", await Servicio<IDatabaseMaintenanceService>().ClearDatabaseAsync());

        var nueva = new BandaInterprete { Nombre = "Después" };
        await repo.AddAsync(nueva);

        // Id 1 shows the wipe reset the counters, and the same repository instance can still add
        // after it.
        Assert.Equal(1, nueva.IdBandaInterprete);
        Assert.Equal(["Después"], await NombresDeBandas());
    }

    /// <summary>
    /// Adds two names and expects the lowercase one first, so sorting ignores case; then edits the
    /// first row, filters, clears, deletes the second row and submits a blank name.
    /// </summary>
    private async Task ProbarCatalogo<TPagina>() where TPagina : IComponent
    {
        var cut = Render<TPagina>();
        // Waits for the loaded page before clicking.
        cut.WaitForElement(".filter-box");
        foreach (var nombre in new[] { "Zeta", "alfa" })
        {
            await cut.Find(".header-section .btn-add").Clic();
            await cut.Find(".modal-box input").Cambiar(nombre);
            await cut.Find("form").Enviar();
            cut.WaitForAssertion(() => Assert.Contains(nombre, Nombres(cut)));
        }
        Assert.Equal(["alfa", "Zeta"], Nombres(cut));

        await cut.FindAll(".btn-edit")[0].Clic();
        Assert.Equal("alfa", cut.Find(".modal-box input").GetAttribute("value"));
        await cut.Find(".modal-box input").Cambiar("Beta");
        await cut.Find("form").Enviar();
        cut.WaitForAssertion(() => Assert.Equal(["Beta", "Zeta"], Nombres(cut)));

        // "zET" matching "Zeta" shows the filter ignores case.
        await cut.Find(".filter-box input").Escribir("zET");
        Assert.Equal(["Zeta"], Nombres(cut));
        await cut.Find(".btn-clear").Clic();
        Assert.Equal(["Beta", "Zeta"], Nombres(cut));

        await cut.FindAll(".btn-del")[1].Clic();
        cut.WaitForAssertion(() => Assert.Equal(["Beta"], Nombres(cut)));

        await cut.Find(".header-section .btn-add").Clic();
        // Whitespace only counts as empty: the modal stays open and nothing is saved.
        await cut.Find(".modal-box input").Cambiar("  ");
        await cut.Find("form").Enviar();
        Assert.NotEmpty(cut.FindAll(".modal-box"));
        Assert.Equal(["Beta"], Nombres(cut));
    }

    /// <summary>
    /// Reads the second cell of each body row, where these pages show the name.
    /// </summary>
    private static List<string> Nombres<TPagina>(IRenderedComponent<TPagina> cut) where TPagina : IComponent =>
        cut.FindAll("tbody tr td:nth-child(2)").Select(td => td.TextContent.Trim()).ToList();
}
