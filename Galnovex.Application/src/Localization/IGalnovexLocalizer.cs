/*
 * Returns text for a key, falling back to the given string, and switches the active locale.
 */
namespace Galnovex.Application.Localization;

public interface IGalnovexLocalizer
{
    string Locale { get; }
    bool IsEnglish { get; }
    string T(string key, string fallback);
    void Apply(string locale, bool notify = true);
}
