// Sustituto de Microsoft.Maui.Devices para el host web: no es parte de .NET MAUI.
namespace Microsoft.Maui.Devices;

/// <summary>
/// Only WinUI and Android exist here, while .NET MAUI's DevicePlatform also has iOS, MacCatalyst
/// and others.
/// </summary>
public readonly record struct DevicePlatform(string Nombre)
{
    public static DevicePlatform WinUI { get; } = new("WinUI");
    public static DevicePlatform Android { get; } = new("Android");
}
