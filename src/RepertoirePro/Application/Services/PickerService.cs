using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;

namespace RepertoirePro.Application.Services;

public class PickerService : IPickerService
{
    // Ruta en la carpeta de datos de la app: nombre sugerido, fecha y hora, y extensión
    public Task<string> SaveFileAsync(string suggestedName, string extension)
    {
        // No dialog is shown; the timestamp down to the second keeps repeated saves apart:
        // "respaldo" and ".db" give respaldo_yyyyMMdd_HHmmss.db.
        var nombre = $"{suggestedName}_{DateTime.Now:yyyyMMdd_HHmmss}{extension}";
        return Task.FromResult(Path.Combine(FileSystem.AppDataDirectory, nombre));
    }

    // Ruta del archivo elegido, o null si se cancela
    public async Task<string?> PickFileAsync(string[] extensions)
    {
        // File types are registered only for WinUI, and extensions are passed as given.
        var opciones = new PickOptions
        {
            FileTypes = new FilePickerFileType(new Dictionary<DevicePlatform, IEnumerable<string>>
            {
                { DevicePlatform.WinUI, extensions }
            })
        };
        var resultado = await FilePicker.Default.PickAsync(opciones);
        return resultado?.FullPath;
    }
}
