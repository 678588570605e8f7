/*
 * Scores how closely recognized speech matches an expected phrase, and cleans transcripts before
 * they are parsed. Score and NormalizeEnglishSynonyms both pass text through Normalize first. That
 * makes every later comparison and replacement work on trimmed, lowercase text with Spanish
 * accents and ñ folded to plain letters. Score tries whole-string equality, then containment, then
 * a per-word overlap ratio. NormalizeEnglishSynonyms rewrites phrases from an English recognizer
 * into Spanish words for kinds and amounts. The class keeps no state.
 */
using System;
using System.Linq;

namespace Galnovex.Mobile.Shared.Voice;

internal static class VoiceTextMatcher
{
    /// <summary>
    /// Returns a value from 0 to 100: 100 for equal normalized text, 80 when either string contains
    /// the other, and otherwise the percentage of needle words that overlap some haystack word. The
    /// word path can also reach 100, for example when the same words come in a different order.
    /// </summary>
    public static int Score(string? haystack, string needle)
    {
        if (string.IsNullOrWhiteSpace(haystack) || string.IsNullOrWhiteSpace(needle))
        {
            return 0;
        }

        var hay = Normalize(haystack);
        var n = Normalize(needle);
        if (hay.Length == 0 || n.Length == 0)
        {
            return 0;
        }

        if (hay == n)
        {
            return 100;
        }

        if (hay.Contains(n, StringComparison.Ordinal) || n.Contains(hay, StringComparison.Ordinal))
        {
            return 80;
        }

        var hTokens = hay.Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        var nTokens = n.Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        // Keeps the division at the end from running with zero needle words.
        if (nTokens.Length == 0)
        {
            return 0;
        }

        // A needle word counts as a hit when it and any haystack word contain one another in
        // either direction. For needle "nuevo gasto comida" and haystack "gasto de comida", two of
        // the three words hit, and integer division gives 200 / 3 = 66.
        var hit = nTokens.Count(token =>
            hTokens.Any(ht => ht.Contains(token, StringComparison.Ordinal) || token.Contains(ht, StringComparison.Ordinal)));
        return hit * 100 / nTokens.Length;
    }

    public static string Normalize(string? text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return "";
        }

        // Lowercasing runs before the accent replacements, so capital accented letters such as Á
        // are folded as well.
        return text
            .Trim()
            .ToLowerInvariant()
            .Replace('á', 'a')
            .Replace('é', 'e')
            .Replace('í', 'i')
            .Replace('ó', 'o')
            .Replace('ú', 'u')
            .Replace('ü', 'u')
            .Replace('ñ', 'n');
    }

    /// <summary>Frases que un motor de reconocimiento en inglés transcribe mal, llevadas al español.</summary>
    public static string NormalizeEnglishSynonyms(string? text)
    {
        // Because the text is normalized first, every pattern below is matched against lowercase
        // text with accents already removed. In the chain, " income ", " expense " and " debt "
        // have a space on each side, so on the trimmed text they are replaced only between words,
        // never as the first or last word. Each Replace works on the output of the ones before it.
        var n = Normalize(text);
        if (n.Length == 0)
        {
            return n;
        }

        if (n.StartsWith("no ingreso", StringComparison.Ordinal))
        {
            // Ten is the length of "no ingreso", so everything spoken after that phrase is kept
            // behind the new prefix.
            n = "nuevo ingreso" + n[10..];
        }

        // Order matters: longer phrases such as "ten thousand" or "twelve thousand" must be
        // replaced before the bare "thousand", or they would become "ten mil".
        return n
            .Replace("no ingreso", "nuevo ingreso", StringComparison.Ordinal)
            .Replace("know ingreso", "nuevo ingreso", StringComparison.Ordinal)
            .Replace("new ingreso", "nuevo ingreso", StringComparison.Ordinal)
            .Replace("new income", "nuevo ingreso", StringComparison.Ordinal)
            .Replace("new expense", "nuevo gasto", StringComparison.Ordinal)
            .Replace("new debt", "nueva deuda", StringComparison.Ordinal)
            .Replace(" income ", " ingreso ", StringComparison.Ordinal)
            .Replace(" expense ", " gasto ", StringComparison.Ordinal)
            .Replace(" debt ", " deuda ", StringComparison.Ordinal)
            .Replace("ten thousand", "diez mil", StringComparison.Ordinal)
            .Replace("five thousand", "cinco mil", StringComparison.Ordinal)
            .Replace("ds mean", "diez mil", StringComparison.Ordinal)
            .Replace("dis mean", "diez mil", StringComparison.Ordinal)
            .Replace("this mean", "diez mil", StringComparison.Ordinal)
            .Replace("ten mean", "diez mil", StringComparison.Ordinal)
            .Replace("12 mean", "doce mil", StringComparison.Ordinal)
            .Replace("15 mean", "quince mil", StringComparison.Ordinal)
            .Replace("20 mean", "veinte mil", StringComparison.Ordinal)
            .Replace("twelve mean", "doce mil", StringComparison.Ordinal)
            .Replace("fifteen mean", "quince mil", StringComparison.Ordinal)
            .Replace("twenty mean", "veinte mil", StringComparison.Ordinal)
            .Replace("twelve thousand", "doce mil", StringComparison.Ordinal)
            .Replace("fifteen thousand", "quince mil", StringComparison.Ordinal)
            .Replace("twenty thousand", "veinte mil", StringComparison.Ordinal)
            .Replace("thousand", "mil", StringComparison.Ordinal)
            .Replace("one hundred", "cien", StringComparison.Ordinal)
            .Replace("two hundred", "doscientos", StringComparison.Ordinal)
            .Replace("three hundred", "trescientos", StringComparison.Ordinal);
    }
}
