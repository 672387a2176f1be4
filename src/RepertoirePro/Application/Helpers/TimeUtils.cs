/*
 * Converts between "mm:ss" text and TimeSpan; malformed text becomes TimeSpan.Zero instead of
 * throwing.
 */
using System.Globalization;

namespace RepertoirePro.Application.Helpers;

public static class TimeUtils
{
    // "3:45" o "03:45" -> 00:03:45; TimeSpan.Zero si el texto no es una duración mm:ss (la columna guarda 5 caracteres)
    public static TimeSpan ParseDuration(string texto)
    {
        var partes = (texto ?? "").Trim().Split(':');
        // NumberStyles.None refuses signs and spaces, so "99:59" parses but "100:00", "3:60" or
        // "3: 45" give zero.
        if (partes.Length == 2
            && int.TryParse(partes[0], NumberStyles.None, CultureInfo.InvariantCulture, out var minutos) && minutos < 100
            && int.TryParse(partes[1], NumberStyles.None, CultureInfo.InvariantCulture, out var segundos) && segundos < 60)
            return new TimeSpan(0, minutos, segundos);
        return TimeSpan.Zero;
    }

    /// <summary>
    /// Minutes are padded to two digits, so 3 min 45 s gives "03:45".
    /// </summary>
    public static string FormatDuration(TimeSpan duracion) => $"{(int)duracion.TotalMinutes:00}:{duracion.Seconds:00}";
}
