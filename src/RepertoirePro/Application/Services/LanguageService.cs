/*
 * Holds the app's UI language. At construction it reads the saved culture code (Spanish by
 * default) and applies it process-wide. SetLanguage saves each new choice in Preferences and
 * raises OnLanguageChanged so listeners can re-render. RestartApp starts the executable again and
 * quits the running app.
 */
using System.Globalization;
using Microsoft.Maui.Storage;

namespace RepertoirePro.Application.Services;

public class LanguageService
{
    private const string LanguageKey = "SelectedLanguage";
    private const string DefaultLanguage = "es-ES";

    public event Action? OnLanguageChanged;

    public LanguageService()
    {
        InitializeLanguage();
    }

    private void InitializeLanguage()
    {
        var savedLang = Preferences.Get(LanguageKey, DefaultLanguage);
        // Runs inside the constructor, so an invalid saved code makes CultureInfo throw
        // CultureNotFoundException when the service is created.
        SetLanguage(savedLang);
    }

    public string CurrentLanguage => System.Globalization.CultureInfo.CurrentUICulture.Name;

    public void SetLanguage(string languageCode)
    {
        var culture = new CultureInfo(languageCode);
        
        // Sincronización real de .NET para MAUI/WebView
        System.Globalization.CultureInfo.DefaultThreadCurrentCulture = culture;
        System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = culture;
        System.Globalization.CultureInfo.CurrentCulture = culture;
        System.Globalization.CultureInfo.CurrentUICulture = culture;
        
        // The choice is saved before listeners run, so anything they read from Preferences already
        // reflects it.
        Preferences.Set(LanguageKey, languageCode);
        OnLanguageChanged?.Invoke();
    }

    public void RestartApp()
    {
        var exePath = Environment.ProcessPath;
        // Does nothing when the runtime cannot report the process path, so the app keeps running.
        if (!string.IsNullOrEmpty(exePath))
        {
            System.Diagnostics.Process.Start(exePath);
            Microsoft.Maui.Controls.Application.Current?.Quit();
        }
    }

    public List<LanguageOption> GetAvailableLanguages()
    {
        return new List<LanguageOption>
        {
            new LanguageOption { Name = "Español", Code = "es-ES" },
            new LanguageOption { Name = "English", Code = "en-US" }
        };
    }
}

public class LanguageOption
{
    public string Name { get; set; } = string.Empty;
    public string Code { get; set; } = string.Empty;
}
