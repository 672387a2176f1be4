// Sustituto de MAUI para el host web: no es parte de .NET MAUI.
// La página abierta entrega aquí su IJSRuntime (MainLayout, al iniciarse); por él pasan
// los diálogos, el selector de archivos, el portapapeles y el lanzador del sustituto.
using Microsoft.JSInterop;

namespace Microsoft.Maui;

public static class Navegador
{
    public static IJSRuntime JS { get; set; } = null!;
}
