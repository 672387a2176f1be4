// Sustituto de Microsoft.Maui.Storage para el host web: no es parte de .NET MAUI.
// Preferencias y SecureStorage en archivos JSON de AppDataDirectory; FilePicker con el selector del navegador.
using System.Globalization;
using System.Text.Json;
using Microsoft.JSInterop;

namespace Microsoft.Maui.Storage;

public static class FileSystem
{
    // Carpeta RepertoirePro bajo LocalApplicationData (sigue a XDG_DATA_HOME), creada al primer uso
    public static string AppDataDirectory => Directory.CreateDirectory(Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create),
        "RepertoirePro")).FullName;
}

internal static class AlmacenJson
{
    private static readonly object Candado = new();

    public static string? Leer(string archivo, string clave)
    {
        lock (Candado)
            return Cargar(archivo).TryGetValue(clave, out var valor) ? valor : null;
    }

    public static void Escribir(string archivo, string clave, string valor)
    {
        lock (Candado)
        {
            var datos = Cargar(archivo);
            datos[clave] = valor;
            File.WriteAllText(Ruta(archivo), JsonSerializer.Serialize(datos));
        }
    }

    private static string Ruta(string archivo) => Path.Combine(FileSystem.AppDataDirectory, archivo);

    private static Dictionary<string, string> Cargar(string archivo)
    {
        var ruta = Ruta(archivo);
        return File.Exists(ruta) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(ruta)) ?? new() : new();
    }
}

public static class Preferences
{
    private const string Archivo = "preferences.json";

    public static string Get(string key, string defaultValue) => AlmacenJson.Leer(Archivo, key) ?? defaultValue;

    public static double Get(string key, double defaultValue) =>
        double.TryParse(AlmacenJson.Leer(Archivo, key), NumberStyles.Float, CultureInfo.InvariantCulture, out var valor) ? valor : defaultValue;

    public static bool Get(string key, bool defaultValue) =>
        bool.TryParse(AlmacenJson.Leer(Archivo, key), out var valor) ? valor : defaultValue;

    public static void Set(string key, string value) => AlmacenJson.Escribir(Archivo, key, value);

    public static void Set(string key, double value) => AlmacenJson.Escribir(Archivo, key, value.ToString(CultureInfo.InvariantCulture));

    public static void Set(string key, bool value) => AlmacenJson.Escribir(Archivo, key, value.ToString());
}

public static class SecureStorage
{
    /// <summary>
    /// Unlike MAUI, which keeps these values in the platform's encrypted key store, this stub
    /// writes them as plain text to a JSON file.
    /// </summary>
    private const string Archivo = "securestorage.json";

    public static Task<string?> GetAsync(string key) => Task.FromResult(AlmacenJson.Leer(Archivo, key));

    public static Task SetAsync(string key, string value)
    {
        AlmacenJson.Escribir(Archivo, key, value);
        return Task.CompletedTask;
    }
}

public class FilePickerFileType
{
    /// <summary>
    /// This stub merges the extensions of every platform into one list, whereas MAUI uses only the
    /// entry for the platform it is running on.
    /// </summary>
    public FilePickerFileType(IDictionary<Devices.DevicePlatform, IEnumerable<string>> fileTypes) => Tipos = fileTypes.Values.SelectMany(t => t).ToList();

    internal List<string> Tipos { get; }
}

public class PickOptions
{
    public string? PickerTitle { get; set; }
    public FilePickerFileType? FileTypes { get; set; }
}

public class FileResult(string fullPath)
{
    public string FullPath { get; } = fullPath;

    public Task<Stream> OpenReadAsync() => Task.FromResult<Stream>(File.OpenRead(FullPath));
}

public class FilePicker
{
    public static FilePicker Default { get; } = new();

    // Abre el selector del navegador; el archivo elegido se copia a una carpeta de caché (como MAUI en Android). Cancelar da null.
    public async Task<FileResult?> PickAsync(PickOptions? options = null)
    {
        await using var modulo = await Navegador.JS.InvokeAsync<IJSObjectReference>("import", "./_content/Maui/maui.js");
        // PickerTitle is ignored here, while MAUI shows it as the picker's title on platforms that
        // support one.
        var nombre = await modulo.InvokeAsync<string?>("elegirArchivo", string.Join(",", options?.FileTypes?.Tipos ?? []));
        if (nombre == null) return null;

        var cache = Directory.CreateDirectory(Path.Combine(FileSystem.AppDataDirectory, "cache")).FullName;
        var ruta = Path.Combine(cache, Path.GetFileName(nombre));
        var datos = await modulo.InvokeAsync<IJSStreamReference>("leerArchivo");
        await using (var origen = await datos.OpenReadStreamAsync(long.MaxValue))
        await using (var destino = File.Create(ruta))
            await origen.CopyToAsync(destino);
        return new FileResult(ruta);
    }
}
