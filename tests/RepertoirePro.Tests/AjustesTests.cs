/*
 * Tests the settings page inside the main layout, together with the licensing and database
 * maintenance services it uses. Each test starts on a fresh empty database. Confirm dialogs are
 * answered through JS interop setups, while alert, open and clipboard calls are read back from
 * recorded invocations. With no licensing server reachable, the device shows as an expired trial,
 * and backup, restore and wipe are checked against the SQLite file or through the generic
 * repository.
 */
using Bunit;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Maui.Storage;
using RepertoirePro.Application.Services;
using RepertoirePro.Components.Layout;
using RepertoirePro.Components.Pages;
using RepertoirePro.Domain.Entities;
using Xunit;

namespace RepertoirePro.Tests;

public class AjustesTests : PruebaBase
{
    /// <summary>
    /// Puts Ajustes in the layout's Body so assertions can reach the shell classes, navigation
    /// links and headings that theme and language changes affect.
    /// </summary>
    private IRenderedComponent<MainLayout> AbrirAjustes()
    {
        var cut = Render<MainLayout>(p => p.Add(l => l.Body, b => { b.OpenComponent<Ajustes>(0); b.CloseComponent(); }));
        // Segundo render: OnInitializedAsync terminó (sincronizó la licencia)
        cut.WaitForState(() => cut.FindComponent<Ajustes>().RenderCount >= 2);
        return cut;
    }

    /// <summary>
    /// Every confirm whose message contains the given text returns the given answer; in loose mode
    /// any other confirm gets false.
    /// </summary>
    private void Responder(string mensaje, bool respuesta) =>
        JSInterop.Setup<bool>("confirm", i => ((string)i.Arguments[0]!).Contains(mensaje)).SetResult(respuesta);

    [Fact]
    public async Task El_tema_oscuro_se_aplica_a_toda_la_app_y_se_guarda()
    {
        var cut = AbrirAjustes();
        await cut.Find(".btn-action").Clic();

        Assert.Contains("dark-theme", cut.Find(".app-shell").ClassName);
        Assert.Equal("Modo claro", cut.Find(".btn-action strong").TextContent);
        // A new ThemeService reading dark mode shows the choice was persisted, not only held by
        // the singleton.
        Assert.True(new ThemeService().IsDarkMode);
    }

    [Fact]
    public async Task El_ingles_cambia_los_textos_al_instante_se_guarda_y_con_No_no_reinicia()
    {
        var cut = AbrirAjustes();
        try
        {
            // The restart question has no setup, so loose interop answers false and no restart
            // happens; the texts still switch to English at once.
            await cut.FindAll(".btn-action").Single(b => b.TextContent.Contains("English")).Clic();

            Assert.Equal("Settings", cut.Find("h1").TextContent);
            Assert.Equal("Song management", cut.Find("nav a").TextContent);
            Assert.Contains("Do you want to restart", (string)JSInterop.VerifyInvoke("confirm").Arguments[0]!);
            Assert.Equal("en-US", new LanguageService().CurrentLanguage);
        }
        finally
        {
            // The chosen language persists, so Spanish is set back even when an assertion fails.
            Servicio<LanguageService>().SetLanguage("es-ES");
        }
    }

    [Fact]
    public async Task La_tarjeta_muestra_la_prueba_vencida_y_Obtener_licencia_abre_el_portal_de_pago()
    {
        var cut = AbrirAjustes();
        var tarjeta = cut.Find(".licensing-card");
        // A fresh device with no server is shown as an expired trial, with the plan price on the
        // card.
        Assert.Contains("expired", tarjeta.ClassName);
        Assert.Contains("Periodo de prueba vencido", tarjeta.TextContent);
        Assert.Contains("19.99", tarjeta.TextContent);

        await cut.Find(".licensing-card .btn-main").Clic();
        // The page opens the payment address through the JS open call; its device id must match
        // the singleton licensing service.
        var direccion = (string)JSInterop.VerifyInvoke("open").Arguments[0]!;
        Assert.Equal($"https://licensing.example/Pagos?DeviceId={Servicio<ILicensingService>().DeviceId}&ProductId=RepertoirePro&PlanId=lifetime_plan", direccion);
    }

    [Fact]
    public async Task La_licencia_sigue_en_vigor_sin_servidor_y_detecta_el_reloj_atrasado()
    {
        var licencia = Servicio<ILicensingService>();
        // State after startup: not premium, trial expired, zero days left, and a sync error asking
        // to connect for the first time.
        Assert.Equal((false, true, 0), (licencia.IsPremium, licencia.IsTrialExpired, licencia.DaysRemaining));
        Assert.Contains("conectarse a internet por primera vez", licencia.LastSyncError);
        // Without a server, activating or recovering a reference fails and premium stays off.
        Assert.False(await licencia.ActivateLicenseAsync("REF-123"));
        Assert.False(await licencia.RecoverPremiumAsync("REF-123"));
        Assert.False(licencia.IsPremium);
        await licencia.OpenFeedbackPageAsync();
        Assert.Contains("/calificar/RepertoirePro?DeviceId=", (string)JSInterop.VerifyInvoke("open").Arguments[0]!);

        // A last-seen date three days ahead makes the clock look turned back; a new instance reads
        // it while initialising and flags clock tampering while staying non-premium.
        await SecureStorage.SetAsync("rp_last_seen_date", DateTime.UtcNow.AddDays(3).ToString("o"));
        var otraVez = new LicensingService(NullLogger<LicensingService>.Instance);
        await otraVez.InitializeAsync();
        Assert.Equal((false, true), (otraVez.IsPremium, otraVez.IsTrialExpired));
        Assert.Contains("Manipulación del reloj", otraVez.LastSyncError);
    }

    [Fact]
    public async Task Buscar_actualizaciones_sin_servidor_dice_que_esta_al_dia()
    {
        var cut = AbrirAjustes();
        await cut.Find(".update-section button").Clic();
        cut.WaitForAssertion(() => Assert.Equal("El software está actualizado.", cut.Find(".update-status-msg").TextContent));
    }

    [Fact]
    public async Task El_respaldo_copia_la_base_a_la_ruta_del_selector()
    {
        await Agregar(new BandaInterprete { Nombre = "Soda Stereo" });
        var cut = AbrirAjustes();
        await cut.FindAll(".btn-action").Single(b => b.TextContent.Contains("Respaldar")).Clic();

        var aviso = "";
        // Polled until the alert is recorded; its message ends with the backup path, which the
        // split extracts.
        cut.WaitForAssertion(() => aviso = (string)JSInterop.VerifyInvoke("alert").Arguments[0]!);
        var ruta = aviso.Split("Respaldo creado con éxito en: ")[1];
        Assert.StartsWith(Path.Combine(FileSystem.AppDataDirectory, "RepertoirePro_Backup_"), ruta);
        // Pooling=False closes the file on dispose, so no pooled handle outlives the test.
        using var copia = new SqliteConnection($"Data Source={ruta};Pooling=False");
        copia.Open();
        using var consulta = new SqliteCommand("SELECT Nombre FROM Banda_interprete", copia);
        Assert.Equal("Soda Stereo", consulta.ExecuteScalar());
    }

    [Fact]
    public async Task Restaurar_devuelve_las_filas_del_respaldo_y_rechaza_un_archivo_que_no_existe()
    {
        var mantenimiento = Servicio<IDatabaseMaintenanceService>();
        await Agregar(new BandaInterprete { Nombre = "Del respaldo" });
        // SaveFileAsync only builds a timestamped path in the app data folder; BackupDatabaseAsync
        // writes the file there.
        var respaldo = await Servicio<IPickerService>().SaveFileAsync("prueba", ".bak");
        Assert.Equal("SUCCESS", await mantenimiento.BackupDatabaseAsync(respaldo));
        // Added after the backup, so a successful restore must remove it.
        await Agregar(new BandaInterprete { Nombre = "Posterior" });

        // A missing file yields an error string rather than an exception.
        Assert.Equal("ERROR: El archivo de respaldo no existe.", await mantenimiento.RestoreDatabaseAsync(respaldo + ".no"));
        Assert.Equal("SUCCESS", await mantenimiento.RestoreDatabaseAsync(respaldo));
        Assert.Equal(["Del respaldo"], await NombresDeBandas());
    }

    [Theory]
    [InlineData(null, false)]
    [InlineData("respaldo.bak", true)]
    public async Task Restaurar_desde_la_pagina_cancelado_o_con_No_no_cambia_nada(string? elegido, bool preguntado)
    {
        await Agregar(new BandaInterprete { Nombre = "Actual" });
        ElegirArchivo(elegido, [1, 2, 3]);
        var cut = AbrirAjustes();
        await cut.FindAll(".btn-action").Single(b => b.TextContent.Contains("Restaurar")).Clic();

        cut.WaitForAssertion(() => Assert.Equal(preguntado ? 1 : 0, JSInterop.Invocations["confirm"].Count));
        Assert.Empty(JSInterop.Invocations["alert"]);
        Assert.Equal(["Actual"], await NombresDeBandas());
    }

    [Theory]
    [InlineData(false, false, "Soda Stereo")]
    [InlineData(true, false, "Soda Stereo")]
    [InlineData(true, true, null)]
    public async Task Borrar_todo_pide_dos_confirmaciones_y_reinicia_los_ids(bool primera, bool segunda, string? queda)
    {
        // The song needs its band, genre and language rows, so the wipe has linked data to remove.
        await Agregar(new Tema
        {
            Nombre = "Tema", IdBandaInterprete = (await Agregar(new BandaInterprete { Nombre = "Soda Stereo" })).IdBandaInterprete,
            IdGenero = (await Agregar(new Genero { Genero1 = "Rock" })).IdGenero, IdIdioma = (await Agregar(new Idioma { Idioma1 = "Español" })).IdIdioma
        });
        // Each prompt is matched by a phrase of its own message, so the two can be answered
        // differently.
        Responder("CAUCIÓN", primera);
        Responder("COMPLETAMENTE SEGURO", segunda);
        var cut = AbrirAjustes();
        await cut.FindAll(".btn-action").Single(b => b.TextContent.Contains("Borrar todos")).Clic();
        cut.WaitForAssertion(() => Assert.Equal(primera ? 2 : 1, JSInterop.Invocations["confirm"].Count));

        Assert.Equal(queda is null ? [] : [queda], await NombresDeBandas());
        Assert.Equal(queda is null ? 0 : 1, (await Servicio<Domain.Interfaces.ITemaRepository>().GetAllAsync()).Count());
        var nueva = await Agregar(new BandaInterprete { Nombre = "Nueva" });
        // After a wipe the next band gets id 1, showing identity counters were reset; when data is
        // kept it follows the kept band as id 2.
        Assert.Equal(queda is null ? 1 : 2, nueva.IdBandaInterprete);
    }
}
