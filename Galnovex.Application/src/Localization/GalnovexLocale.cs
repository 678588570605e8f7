using System.Globalization;

namespace Galnovex.Application.Localization;

/// <summary>Active UI locale and its loaded texts; T falls back to the Spanish text given by the caller.</summary>
public static class GalnovexLocale
{
    private static IReadOnlyDictionary<string, string> _entries = new Dictionary<string, string>();

    /// <summary>Active locale code: "es" (default) or "en".</summary>
    public static string Locale { get; private set; } = "es";

    /// <summary>True when the active locale is English.</summary>
    public static bool IsEnglish => Locale == "en";

    /// <summary>Culture of the active locale: en-US or es-CO.</summary>
    public static CultureInfo Culture => CultureInfo.GetCultureInfo(IsEnglish ? "en-US" : "es-CO");

    /// <summary>Returns the loaded text for the key in the active locale, or the fallback when none is loaded.</summary>
    public static string T(string key, string fallback) =>
        _entries.TryGetValue(key, out var text) && !string.IsNullOrEmpty(text) ? text : fallback;

    /// <summary>Makes a locale active together with its texts (none when null).</summary>
    public static void Apply(string? locale, IReadOnlyDictionary<string, string>? entries = null)
    {
        Locale = Normalize(locale);
        _entries = entries ?? new Dictionary<string, string>();
    }

    /// <summary>Maps "en", "en-US"… to "en" and anything else, blank included, to "es".</summary>
    public static string Normalize(string? locale) =>
        (locale ?? "").Trim().StartsWith("en", StringComparison.OrdinalIgnoreCase) ? "en" : "es";
}
