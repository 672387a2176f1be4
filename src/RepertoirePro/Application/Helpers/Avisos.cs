namespace RepertoirePro.Application.Helpers;

public static class Avisos
{
    // Muestra al usuario un error inesperado en el diálogo de la app, como lo hace Ajustes
    public static async Task MostrarErrorAsync(Exception ex)
    {
        // Uses the first window's page; when no window or page exists, the error is dropped
        // without any message.
        var page = Microsoft.Maui.Controls.Application.Current?.Windows.FirstOrDefault()?.Page;
        // The alert goes through the page's dispatcher, so callers off the UI thread can use this
        // helper.
        if (page != null)
            await page.Dispatcher.DispatchAsync(() => page.DisplayAlertAsync("RepertoirePro", $"Error inesperado: {ex.GetBaseException().Message}", "OK"));
    }
}
