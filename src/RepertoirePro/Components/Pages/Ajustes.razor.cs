/*
 * Settings screen logic for a Blazor component hosted in .NET MAUI, covering update checks,
 * language switching, database backup, restore and wipe, and purchase. Every action that needs a
 * yes/no answer or a result message shows a native alert on the first window's page through that
 * page's dispatcher. The loading and loadingMessage fields drive a busy state; each maintenance
 * action sets them before its service call and clears loading in a finally block. Three service
 * events re-render the page; they are subscribed on initialization and must be removed in Dispose.
 */
using Microsoft.AspNetCore.Components;
using RepertoirePro.Application.Services;
using RepertoirePro.Resources.Localization;
using Microsoft.Maui.Dispatching;

namespace RepertoirePro.Components.Pages;

public partial class Ajustes : IDisposable
{
    [Inject] private NavigationManager NavigationManager { get; set; } = null!;
    [Inject] private ThemeService ThemeSvc { get; set; } = null!;
    [Inject] private LanguageService LangSvc { get; set; } = null!;
    [Inject] private Microsoft.Extensions.Localization.IStringLocalizer<AppResources> L { get; set; } = null!;
    [Inject] private ILicensingService LicSvc { get; set; } = null!;
    [Inject] private Microsoft.JSInterop.IJSRuntime JS { get; set; } = null!;
    [Inject] private IPickerService PickerService { get; set; } = null!;
    [Inject] private IDatabaseMaintenanceService MaintenanceService { get; set; } = null!;

    /// <summary>
    /// Set by backup, restore and clear around their maintenance call and reset in each finally
    /// block, so an exception cannot leave it stuck on.
    /// </summary>
    private bool loading;
    private string loadingMessage = "";
    private bool isCheckingUpdate = false;
    private string updateStatus = string.Empty;
    private UpdateInfo? updateFound = null;

    protected override async Task OnInitializedAsync()
    {
        // Replaced with a more specific text by each maintenance action before loading is turned
        // on.
        loadingMessage = L["Processing"];
        // All three events share one handler that only re-renders. Dispose removes the same three,
        // so the services do not keep calling a disposed component.
        LicSvc.OnStatusChanged += HandleStatusChanged;
        ThemeSvc.OnThemeChanged += HandleStatusChanged;
        LangSvc.OnLanguageChanged += HandleStatusChanged;

        // Si ya hay info de actualización, mostrarla
        if (LicSvc.AvailableUpdate != null)
        {
            updateFound = LicSvc.AvailableUpdate;
            updateStatus = string.Format(L["UpdateAvailableFormat"], updateFound.LatestVersion);
        }

        await LicSvc.SyncStatusAsync();
    }

    private async Task HandleCheckUpdate()
    {
        isCheckingUpdate = true;
        updateStatus = string.Empty;
        // Clearing the previous result first means a failed or empty check never shows a stale
        // update.
        updateFound = null;
        try
        {
            var info = await LicSvc.CheckForUpdatesAsync();
            // The result counts as an update only when it is the same object the service now holds
            // as AvailableUpdate; a null result, or one the service did not store, falls to the
            // up-to-date branch.
            if (info != null && info == LicSvc.AvailableUpdate) // El servicio la guarda solo si es más nueva
            {
                updateStatus = string.Format(L["UpdateAvailableFormat"], info.LatestVersion);
                updateFound = info;
                // Ending the checking state and re-rendering before the modal alert lets the
                // status text appear while the dialog waits for an answer.
                isCheckingUpdate = false;
                StateHasChanged();

                var message = $"{updateStatus}\n\n{L["Changelog"]}: {info.Changelog}\n\n{L["DownloadUpdatePrompt"]}";
                
                bool confirm = false;
                // With no window or page, confirm stays false, so the download URL is never
                // opened.
                var page = Microsoft.Maui.Controls.Application.Current?.Windows.FirstOrDefault()?.Page;
                if (page != null)
                {
                    // DispatchAsync runs the alert on the page's UI dispatcher and hands back the
                    // user's yes/no as the awaited bool.
                    confirm = await page.Dispatcher.DispatchAsync(() => page.DisplayAlertAsync("RepertoirePro", message, L["Yes"], L["No"]));
                }
                
                if (confirm)
                {
                    await LicSvc.OpenUpdateDownloadUrlAsync(info.DownloadUrl);
                }
            }
            else
            {
                updateStatus = L["SoftwareUpToDate"];
            }
        }
        catch
        {
            updateStatus = L["UpdateCheckError"];
        }
        finally
        {
            isCheckingUpdate = false;
        }
    }

    private async Task HandleLanguageChange(string code)
    {
        // Choosing the already active language does nothing.
        if (LangSvc.CurrentLanguage != code)
        {
            // The language is applied before asking, so answering No keeps the new setting and
            // only skips the restart.
            LangSvc.SetLanguage(code);

            bool confirm = false;
            var page = Microsoft.Maui.Controls.Application.Current?.Windows.FirstOrDefault()?.Page;
            if (page != null)
            {
                confirm = await page.Dispatcher.DispatchAsync(() =>
                    page.DisplayAlertAsync("RepertoirePro", L["LanguageChangeRestartConfirm"].Value, L["Yes"], L["No"])
                );
            }

            if (confirm)
            {
                LangSvc.RestartApp();
            }
        }
    }

    private void HandleStatusChanged()
    {
        // Service events may fire off the renderer's thread, so the re-render is marshalled
        // through InvokeAsync. The returned task is discarded, so the handler does not wait for
        // the render.
        _ = InvokeAsync(StateHasChanged);
    }

    public void Dispose()
    {
        LicSvc.OnStatusChanged -= HandleStatusChanged;
        ThemeSvc.OnThemeChanged -= HandleStatusChanged;
        LangSvc.OnLanguageChanged -= HandleStatusChanged;
    }

    private async Task HandleBackup()
    {
        try
        {
            var path = await PickerService.SaveFileAsync("RepertoirePro_Backup", ".bak");
            // A cancelled save dialog returns null or empty and ends the method before loading is
            // set.
            if (string.IsNullOrEmpty(path)) return;
            loadingMessage = L["BackingUp"];
            loading = true;

            // The short delay lets the component render with loading set before the maintenance
            // call begins.
            await Task.Delay(100);
            var result = await MaintenanceService.BackupDatabaseAsync(path);
            var page = Microsoft.Maui.Controls.Application.Current?.Windows.FirstOrDefault()?.Page;
            if (page != null)
            {
                // The service reports success with the exact string SUCCESS; any other string is
                // shown verbatim as the error.
                if (result == "SUCCESS")
                {
                    await page.Dispatcher.DispatchAsync(() => page.DisplayAlertAsync(LicSvc.ProductId, $"Respaldo creado con éxito en: {path}", "OK"));
                }
                else
                {
                    await page.Dispatcher.DispatchAsync(() => page.DisplayAlertAsync(LicSvc.ProductId, $"Error al respaldar: {result}", "OK"));
                }
            }
        }
        catch (Exception ex)
        {
            // The page is looked up again because the try block's variable is out of scope here.
            var page = Microsoft.Maui.Controls.Application.Current?.Windows.FirstOrDefault()?.Page;
            if (page != null)
                await page.Dispatcher.DispatchAsync(() => page.DisplayAlertAsync(LicSvc.ProductId, $"Error inesperado: {ex.Message}", "OK"));
        }
        finally
        {
            loading = false;
        }
    }

    private async Task HandleRestore()
    {
        try
        {
            var path = await PickerService.PickFileAsync(new[] { ".bak" });
            // A cancelled pick ends the method without any prompt.
            if (string.IsNullOrEmpty(path)) return;

            bool confirm = false;
            var page = Microsoft.Maui.Controls.Application.Current?.Windows.FirstOrDefault()?.Page;
            if (page != null)
            {
                confirm = await page.Dispatcher.DispatchAsync(() => page.DisplayAlertAsync(LicSvc.ProductId, $"ATENCIÓN: Se restaurarán los datos desde:\n{path}\n\nEsto sobreescribirá todos los datos actuales e interrumpirá la conexión temporalmente. ¿Desea continuar?", L["Yes"], L["No"]));
            }
            // If no page was found, confirm is still false, so nothing is restored without an
            // explicit Yes.
            if (!confirm) return;

            loadingMessage = L["Restoring"];
            loading = true;

            // Same short delay as backup, so the restoring overlay renders before the call starts.
            await Task.Delay(100);
            var result = await MaintenanceService.RestoreDatabaseAsync(path);
            if (page != null)
            {
                if (result == "SUCCESS")
                {
                    await page.Dispatcher.DispatchAsync(() => page.DisplayAlertAsync(LicSvc.ProductId, "Base de datos restaurada con éxito. La aplicación se reiniciará para aplicar los cambios.", "OK"));
                    // The restart comes only after the user dismisses the success alert, because
                    // that alert is awaited first.
                    LangSvc.RestartApp();
                }
                else
                {
                    await page.Dispatcher.DispatchAsync(() => page.DisplayAlertAsync(LicSvc.ProductId, $"Error al restaurar: {result}", "OK"));
                }
            }
        }
        catch (Exception ex)
        {
            var page = Microsoft.Maui.Controls.Application.Current?.Windows.FirstOrDefault()?.Page;
            if (page != null)
                await page.Dispatcher.DispatchAsync(() => page.DisplayAlertAsync(LicSvc.ProductId, $"Error inesperado: {ex.Message}", "OK"));
        }
        finally
        {
            loading = false;
        }
    }

    private async Task HandleClear()
    {
        try
        {
            bool confirm = false;
            // Two separate answers are needed; the second question is asked only after a Yes to
            // the first.
            bool finalConfirm = false;

            var page = Microsoft.Maui.Controls.Application.Current?.Windows.FirstOrDefault()?.Page;
            if (page != null)
            {
                confirm = await page.Dispatcher.DispatchAsync(() => page.DisplayAlertAsync(LicSvc.ProductId, "CAUCIÓN: Esta acción borrará permanentemente TODA la información de la base de datos.", L["Yes"], L["No"]));
                if (confirm)
                {
                    finalConfirm = await page.Dispatcher.DispatchAsync(() => page.DisplayAlertAsync(LicSvc.ProductId, "¿ESTÁ COMPLETAMENTE SEGURO? Esta operación no se puede deshacer.", L["Yes"], L["No"]));
                }
            }

            // Both must be Yes; with no page, both stay false and the database is left untouched.
            if (confirm && finalConfirm)
            {
                loadingMessage = L["Clearing"];
                loading = true;

                // Unlike backup and restore, no delay precedes this call, so the busy state can
                // appear only once the call yields.
                var result = await MaintenanceService.ClearDatabaseAsync();
                if (page != null)
                {
                    if (result == "SUCCESS")
                    {
                        await page.Dispatcher.DispatchAsync(() => page.DisplayAlertAsync(LicSvc.ProductId, "La base de datos se ha limpiado correctamente.", "OK"));
                    }
                    else
                    {
                        await page.Dispatcher.DispatchAsync(() => page.DisplayAlertAsync(LicSvc.ProductId, $"Error al limpiar base de datos: {result}", "OK"));
                    }
                }
            }
        }
        catch (Exception ex)
        {
            var page = Microsoft.Maui.Controls.Application.Current?.Windows.FirstOrDefault()?.Page;
            if (page != null)
                await page.Dispatcher.DispatchAsync(() => page.DisplayAlertAsync(LicSvc.ProductId, $"Error inesperado: {ex.Message}", "OK"));
        }
        finally
        {
            loading = false;
        }
    }

    private void HandlePurchase()
    {
        // Starts the purchase flow synchronously and does not wait for a result.
        LicSvc.Purchase();
    }
}
