using Galnovex.Application.Localization;

namespace Galnovex.Application.Localization.UiStrings;

/// <summary>Settings screen texts (appearance); the second argument is the Spanish default.</summary>
public static class SettingsUiStrings
{
    public static string AppearanceTitle => GalnovexLocale.T("settings.appearanceTitle", "Apariencia");
    public static string FullValue => GalnovexLocale.T("settings.fullValue", "Valor completo");
    public static string AbbreviatedValue => GalnovexLocale.T("settings.abbreviatedValue", "Valor abreviado");
}
