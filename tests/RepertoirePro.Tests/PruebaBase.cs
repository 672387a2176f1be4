/*
 * Gives each test the app's own startup, its service registrations and IniciarAsync, on an emptied
 * temporary data folder. bUnit's loose JS interop is plugged into the browser bridge so dialogs
 * and file picks can be scripted or recorded. Tests run one at a time because they share that
 * folder and static state.
 */
using System.Runtime.CompilerServices;
using AngleSharp.Dom;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;
using Microsoft.Maui;
using Microsoft.Maui.Storage;
using RepertoirePro.Domain.Entities;
using RepertoirePro.Domain.Interfaces;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RepertoirePro.Tests;

// Cada prueba arranca como el programa: sus registros y su inicio, sobre una carpeta de datos temporal vacía
public abstract class PruebaBase : BunitContext
{
    /// <summary>
    /// Runs once when the assembly loads: sets XDG_DATA_HOME to a new temporary directory and
    /// raises waits to ten seconds.
    /// </summary>
    [ModuleInitializer]
    internal static void CarpetaTemporal()
    {
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory("repertoirepro-pruebas").FullName);
        DefaultWaitTimeout = TimeSpan.FromSeconds(10);
    }

    protected PruebaBase()
    {
        // Releasing pooled SQLite connections lets the previous test's database file be deleted.
        SqliteConnection.ClearAllPools();
        foreach (var archivo in Directory.GetFiles(FileSystem.AppDataDirectory)) File.Delete(archivo);

        Services.RegistrarServicios();
        // Loose mode answers unplanned JS calls with defaults, such as false for confirm, instead
        // of failing.
        JSInterop.Mode = JSRuntimeMode.Loose;
        Navegador.JS = JSInterop.JSRuntime;
        // A constructor cannot await, so startup runs synchronously and migrates the empty
        // database.
        MauiProgram.IniciarAsync(Services).GetAwaiter().GetResult();
    }

    protected T Servicio<T>() where T : notnull => Services.GetRequiredService<T>();

    /// <summary>
    /// Returns the entity so callers can read the id the database assigned.
    /// </summary>
    protected async Task<T> Agregar<T>(T entidad) where T : class
    {
        await Servicio<IBaseRepository<T>>().AddAsync(entidad);
        return entidad;
    }

    protected async Task<List<string>> NombresDeBandas() =>
        (await Servicio<IBaseRepository<BandaInterprete>>().GetAllAsync()).Select(b => b.Nombre).ToList();

    // Archivo que el selector del navegador entrega al sustituto de MAUI
    protected void ElegirArchivo(string? nombre, byte[] datos)
    {
        // Both calls match any arguments; a null name acts as a cancelled pick.
        var modulo = JSInterop.SetupModule("./_content/Maui/maui.js");
        modulo.Setup<string?>("elegirArchivo", _ => true).SetResult(nombre);
        modulo.Setup<IJSStreamReference>("leerArchivo", _ => true).SetResult(new ArchivoJs(datos));
    }

    private sealed class ArchivoJs(byte[] datos) : IJSStreamReference
    {
        public long Length => datos.Length;

        public ValueTask<Stream> OpenReadStreamAsync(long maxAllowedSize = 512000, CancellationToken cancellationToken = default) =>
            ValueTask.FromResult<Stream>(new MemoryStream(datos));

        public ValueTask DisposeAsync() => ValueTask.CompletedTask;
    }
}

// Eventos del navegador que esperan a que la página termine de atenderlos
internal static class Eventos
{
    public static Task Clic(this IElement elemento) => elemento.ClickAsync(new MouseEventArgs());

    public static Task Cambiar(this IElement elemento, object valor) => elemento.ChangeAsync(new ChangeEventArgs { Value = valor });

    public static Task Escribir(this IElement elemento, string valor) => elemento.InputAsync(new ChangeEventArgs { Value = valor });

    public static Task Enviar(this IElement elemento) => elemento.SubmitAsync();

    public static Task Salir(this IElement elemento) => elemento.BlurAsync(new FocusEventArgs());
}
