using Microsoft.EntityFrameworkCore;
using Microsoft.Maui.Storage;
using RepertoirePro.Application.Services;
using RepertoirePro.Domain.Interfaces;
using RepertoirePro.Infrastructure.Data;
using RepertoirePro.Infrastructure.Repositories;

namespace RepertoirePro;

// Registro de servicios y arranque de la app, en un solo lugar (el host web y las pruebas lo usan)
public static class MauiProgram
{
    public static IServiceCollection RegistrarServicios(this IServiceCollection services)
    {
        // Contexto, repositorios y servicios con contexto son transitorios: cada página tiene su propio contexto
        var dbPath = Path.Combine(FileSystem.AppDataDirectory, "RepertoirePro.db");
        services.AddDbContext<MusicListDbContext>(o => o.UseSqlite($"Data Source={dbPath}"), ServiceLifetime.Transient, ServiceLifetime.Singleton);
        services.AddTransient(typeof(IBaseRepository<>), typeof(BaseRepository<>));
        services.AddTransient<ITemaRepository, TemaRepository>();
        services.AddTransient<IExcelImportService, ExcelImportService>();
        services.AddTransient<IDatabaseMaintenanceService, DatabaseMaintenanceService>();
        services.AddTransient<IPickerService, PickerService>();

        services.AddSingleton<ThemeService>();
        services.AddSingleton<LanguageService>();
        services.AddSingleton<ILicensingService, LicensingService>();
        services.AddLocalization();
        return services;
    }

    public static async Task IniciarAsync(IServiceProvider services)
    {
        using (var scope = services.CreateScope())
            scope.ServiceProvider.GetRequiredService<MusicListDbContext>().Database.Migrate();

        // Aplica el idioma guardado y carga el estado de la licencia
        services.GetRequiredService<LanguageService>();
        await services.GetRequiredService<ILicensingService>().InitializeAsync();
        _ = new Microsoft.Maui.Controls.Application();
    }
}
