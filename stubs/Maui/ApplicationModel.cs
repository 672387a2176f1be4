// Sustituto de Microsoft.Maui.ApplicationModel para el host web: no es parte de .NET MAUI.
// Versión del ensamblado de entrada; lanzador y portapapeles en el navegador de la página abierta.
using System.Reflection;
using Microsoft.JSInterop;

namespace Microsoft.Maui.ApplicationModel
{
    public class AppInfo
    {
        public static AppInfo Current { get; } = new();

        public Version Version => Assembly.GetEntryAssembly()?.GetName().Version ?? new Version(1, 0, 0);
    }

    public class Launcher
    {
        public static Launcher Default { get; } = new();

        // Abre la dirección en una pestaña nueva
        public async Task<bool> OpenAsync(Uri uri)
        {
            await Navegador.JS.InvokeVoidAsync("open", uri.ToString(), "_blank");
            return true;
        }
    }
}

namespace Microsoft.Maui.ApplicationModel.DataTransfer
{
    public class Clipboard
    {
        public static Clipboard Default { get; } = new();

        public Task SetTextAsync(string? text) => Navegador.JS.InvokeVoidAsync("navigator.clipboard.writeText", text ?? "").AsTask();
    }
}
