/*
 * Checks that startup created the database file and that each page renders in the main layout with
 * eight navigation links, the light theme and its Spanish title.
 */
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Maui.Storage;
using RepertoirePro.Components.Layout;
using RepertoirePro.Components.Pages;
using Xunit;

namespace RepertoirePro.Tests;

public class InicioTests : PruebaBase
{
    [Theory]
    [InlineData(typeof(Temas), "Gestión de temas")]
    [InlineData(typeof(Bandas), "Bandas y artistas")]
    [InlineData(typeof(Generos), "Géneros musicales")]
    [InlineData(typeof(Idiomas), "Idiomas")]
    [InlineData(typeof(Locales), "Locales")]
    [InlineData(typeof(Proyectos), "Proyectos y eventos")]
    [InlineData(typeof(Configuraciones), "Configuración de banda")]
    [InlineData(typeof(Ajustes), "Ajustes")]
    public void El_programa_arranca_y_muestra_cada_pagina_en_su_layout(Type pagina, string titulo)
    {
        // The file exists because the base constructor ran the migrations in IniciarAsync.
        Assert.True(File.Exists(Path.Combine(FileSystem.AppDataDirectory, "RepertoirePro.db")));

        var cut = Render<MainLayout>(p => p.Add(l => l.Body, b => { b.OpenComponent(0, pagina); b.CloseComponent(); }));

        Assert.Equal(8, cut.FindAll("nav a").Count);
        Assert.Contains("light-theme", cut.Find(".app-shell").ClassName);
        // Retried because the title may only appear after the page's async initialisation.
        cut.WaitForAssertion(() => Assert.Equal(titulo, cut.Find("h1").TextContent.Trim()));
    }
}
