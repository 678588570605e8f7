using Galnovex.Application.Events;

namespace Galnovex.Application.Localization;

/// <summary>DI face of <see cref="GalnovexLocale"/>; applying a locale can raise <see cref="UiLocaleChanged"/>.</summary>
public sealed class GalnovexLocalizer : IGalnovexLocalizer
{
    public string Locale => GalnovexLocale.Locale;

    public bool IsEnglish => GalnovexLocale.IsEnglish;

    public string T(string key, string fallback) => GalnovexLocale.T(key, fallback);

    /// <summary>Activates the locale and, when notify is true, tells open screens to refresh their texts.</summary>
    public void Apply(string locale, bool notify = true)
    {
        GalnovexLocale.Apply(locale);
        if (notify)
            UiLocaleChanged.Notify();
    }
}
