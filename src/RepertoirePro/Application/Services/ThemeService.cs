/*
 * Keeps the dark-mode flag, loaded from Preferences at construction and saved on every change.
 */
using Microsoft.Maui.Storage;

namespace RepertoirePro.Application.Services;

public class ThemeService
{
    private const string ThemeKey = "IsDarkMode";
    private bool _isDarkMode;

    public bool IsDarkMode 
    { 
        get => _isDarkMode;
        set 
        {
            // Assigning the current value skips the save and the event, so OnThemeChanged fires
            // only on real changes.
            if (_isDarkMode != value)
            {
                _isDarkMode = value;
                Preferences.Set(ThemeKey, value);
                OnThemeChanged?.Invoke();
            }
        }
    }

    public event Action? OnThemeChanged;

    public ThemeService()
    {
        _isDarkMode = Preferences.Get(ThemeKey, false);
    }

    public void ToggleTheme()
    {
        IsDarkMode = !IsDarkMode;
    }
}
