/*
 * Chooses speech recognition locales for the current app language. LanguageTags picks the English
 * or Spanish list from GalnovexLocale.IsEnglish, turns underscores into hyphens and drops
 * duplicates regardless of case. Cultures resolves those tags to CultureInfo objects, and
 * ToAndroidLocaleString turns a tag into the underscore form.
 */
using System.Globalization;
using Galnovex.Application.Localization;

namespace Galnovex.Mobile.Shared.Voice;

/// <summary>
/// Platform speech locales, regional variants first and generic language tags last.
/// </summary>
public static class VoiceSpeechLocale
{
    public static IReadOnlyList<string> SpanishLanguageTags() => new[]
    {
        "es-CO",
        "es-ES",
        "es",
    };

    public static IReadOnlyList<string> EnglishLanguageTags() => new[]
    {
        "en-US",
        "en-GB",
        "en",
    };

    public static IReadOnlyList<string> LanguageTags()
    {
        var tags = new List<string>();
        if (GalnovexLocale.IsEnglish)
        {
            foreach (var bcp47 in EnglishLanguageTags())
            {
                AddTag(bcp47);
            }
        }
        else
        {
            foreach (var bcp47 in SpanishLanguageTags())
            {
                AddTag(bcp47);
            }
        }

        return tags;

        // Ignores blank tags and keeps the first of any tags that differ only in case, so the list
        // order is preserved.
        void AddTag(string bcp47)
        {
            if (string.IsNullOrWhiteSpace(bcp47))
            {
                return;
            }

            var normalized = bcp47.Replace('_', '-');
            if (tags.Any(t => t.Equals(normalized, StringComparison.OrdinalIgnoreCase)))
            {
                return;
            }

            tags.Add(normalized);
        }
    }

    public static IReadOnlyList<CultureInfo> Cultures()
    {
        var cultures = new List<CultureInfo>();
        foreach (var tag in LanguageTags())
        {
            try
            {
                var culture = CultureInfo.GetCultureInfo(tag);
                // Compares resolved culture names, so two tags that resolve to the same culture
                // keep only the first.
                if (cultures.All(c => !string.Equals(c.Name, culture.Name, StringComparison.OrdinalIgnoreCase)))
                {
                    cultures.Add(culture);
                }
            }
            catch (CultureNotFoundException)
            {
                // Skip unsupported tags.
            }
        }

        // If no tag resolves, es-CO or en-US is used so that callers never get an empty list.
        if (cultures.Count == 0)
        {
            cultures.Add(CultureInfo.GetCultureInfo(GalnovexLocale.IsEnglish ? "en-US" : "es-CO"));
        }

        return cultures;
    }

    /// <summary>
    /// For example, "es-CO" becomes "es_CO". A tag the runtime does not know still has its hyphens
    /// turned into underscores.
    /// </summary>
    public static string ToAndroidLocaleString(string languageTag)
    {
        try
        {
            var culture = CultureInfo.GetCultureInfo(languageTag.Replace('_', '-'));
            return culture.Name.Replace('-', '_');
        }
        catch (CultureNotFoundException)
        {
            return languageTag.Replace('-', '_');
        }
    }
}
