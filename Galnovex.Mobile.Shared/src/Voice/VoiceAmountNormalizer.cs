/*
 * Cleans up a speech-to-text transcript of a spoken peso amount using fixed regex rules. It also
 * builds the spoken labels and confirmation questions used when an amount may be off by a factor
 * of a thousand. Normalize runs its rewrites in a fixed order and reports, through an out flag,
 * whether a misheard word for «mil» was fixed. BuildAmountConfirmationQuestion relies on
 * ToSpokenAmountLabel, which uses ToSpanishCardinal for whole thousands.
 */
using System.Globalization;
using System.Text.RegularExpressions;

namespace Galnovex.Mobile.Shared.Voice;

/// <summary>
/// Normalización determinística de montos hablados (cierre ADR-009).
/// Corrige errores comunes de reconocimiento: «meal» → «mil», «12 meal» → «12 mil».
/// Sin IA: reglas explícitas en cliente.
/// </summary>
public static class VoiceAmountNormalizer
{
    /// <summary>
    /// Whole-word misrecognitions of «mil» are replaced by «mil» wherever they stand, with or
    /// without a number before them. The \b anchors leave longer words that merely contain these
    /// letters untouched.
    /// </summary>
    private static readonly Regex MilTypoRegex = new(
        @"\b(meal|meel|mill|mail|mils|mile|milz|meer|mel)\b",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant | RegexOptions.Compiled);

    /// <summary>
    /// A number word or digit run followed by «mean», «men» or «me». Only in that position are
    /// these words rewritten, so «dos me» becomes «dos mil» while a lone «me» is kept.
    /// </summary>
    private static readonly Regex NumberThenMeanRegex = new(
        @"\b(un|una|uno|dos|tres|cuatro|cinco|seis|siete|ocho|nueve|diez|once|doce|trece|catorce|quince|veinte|treinta|cuarenta|cincuenta|sesenta|setenta|ochenta|noventa|cien|ciento|doscientos|trescientos|cuatrocientos|quinientos|\d+)\s+(mean|men|me)\b",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant | RegexOptions.Compiled);

    /// <summary>
    /// Digits joined to «mil»/«mils» or separated by any spacing, e.g. «12mil» or «12 mils» → «12
    /// mil». «12mils» has no word boundary before the m, so only this rule catches it.
    /// </summary>
    private static readonly Regex DigitMilCompactRegex = new(
        @"\b(\d+)\s*mils?\b",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant | RegexOptions.Compiled);

    /// <summary>
    /// Number words fused to «mil», e.g. «docemil» → «doce mil»; only the listed words are split.
    /// </summary>
    private static readonly Regex WordMilCompactRegex = new(
        @"\b(doce|diez|veinte|treinta|cuarenta|cincuenta|sesenta|setenta|ochenta|noventa|cien|ciento|doscientos|trescientos|quinientos)mils?\b",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant | RegexOptions.Compiled);

    /// <summary>
    /// Devuelve transcripción normalizada y si se recuperó «mil» desde un error de STT.
    /// </summary>
    public static string Normalize(string raw, out bool recoveredMilTypo)
    {
        // Null or blank input returns an empty string with the flag false.
        recoveredMilTypo = false;
        var text = raw?.Trim() ?? "";
        if (text.Length == 0)
            return text;

        // The trimmed input is kept for the change check and typo detection after the rewrites.
        var original = text;

        // Order matters: the typo list runs first, so «12 meal» is already «12 mil» before the
        // number-then-«mean» rule, which only handles forms the list lacks.
        text = MilTypoRegex.Replace(text, "mil");
        text = NumberThenMeanRegex.Replace(text, "$1 mil");
        text = DigitMilCompactRegex.Replace(text, "$1 mil");
        text = WordMilCompactRegex.Replace(text, "$1 mil");
        // Any case of «peso» or «pesos» becomes lowercase «pesos».
        text = Regex.Replace(text, @"\bpesos?\b", "pesos", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        // Replacements can leave double spaces, so runs of whitespace collapse to one space.
        text = Regex.Replace(text, @"\s+", " ").Trim();

        // The flag is only considered when the matcher-normalized forms differ, so rewrites that
        // VoiceTextMatcher.Normalize maps to the same text do not count.
        if (!string.Equals(
                VoiceTextMatcher.Normalize(original),
                VoiceTextMatcher.Normalize(text),
                StringComparison.Ordinal))
        {
            // A change alone is not enough: the original must also contain a typo pattern. «12mil»
            // → «12 mil» changes the text but matches none of them, so the flag stays false.
            recoveredMilTypo = MilTypoRegex.IsMatch(original)
                               || NumberThenMeanRegex.IsMatch(original)
                               || original.Contains("meal", StringComparison.OrdinalIgnoreCase)
                               || original.Contains(" mean", StringComparison.OrdinalIgnoreCase);
        }

        return text;
    }

    /// <summary>Pregunta de confirmación por TTS cuando el monto fue corregido o es ambiguo.</summary>
    public static string BuildAmountConfirmationQuestion(decimal amount, string? normalizedTranscript = null)
    {
        var t = VoiceTextMatcher.Normalize(normalizedTranscript);
        // The «"doce" or "12"» pattern applies to t only, and both checks must hold. Example: an
        // amount of 12 heard as «doce» asks between doce pesos and diez mil pesos.
        if (amount == 12m && t is "doce" or "12")
            return "¿Dijiste doce pesos o diez mil pesos?";
        if (amount == 10m && t is "diez" or "10")
            return "¿Dijiste diez pesos o diez mil pesos?";
        // Other amounts from 11 to 19 with a short transcript (at most 12 characters) offer the
        // amount and its thousandfold. Example: 15 gives «¿Dijiste 15 pesos o quince mil pesos?»,
        // since 15 is below 1000 and 15000 is 15 whole thousands.
        if (amount >= 11m && amount <= 19m && t.Length <= 12)
        {
            var thousand = amount * 1000m;
            return $"¿Dijiste {ToSpokenAmountLabel(amount)} o {ToSpokenAmountLabel(thousand)}?";
        }

        return $"¿Dijiste {ToSpokenAmountLabel(amount)}?";
    }

    /// <summary>Monto en español para TTS (montos redondos en miles de pesos).</summary>
    public static string ToSpokenAmountLabel(decimal amount)
    {
        // Whole millions use digits for the count: 2_000_000 → «2 millones de pesos»; exactly
        // 1_000_000 → «un millón de pesos».
        if (amount >= 1_000_000m && amount % 1_000_000m == 0)
        {
            var millions = (long)(amount / 1_000_000m);
            return millions == 1 ? "un millón de pesos" : $"{millions} millones de pesos";
        }

        // Whole thousands not caught above, e.g. 25_000 → «25 mil pesos» because 25 has no word
        // below, and 1_500_000 → 1500 units → «1500 mil pesos».
        if (amount >= 1_000m && amount % 1_000m == 0)
        {
            var units = (long)(amount / 1_000m);
            return $"{ToSpanishCardinal(units)} mil pesos";
        }

        // Everything else is written with no decimal places.
        return $"{amount:0} pesos";
    }

    /// <summary>Números en español para montos de voz en miles; el resto se devuelve en cifras.</summary>
    private static string ToSpanishCardinal(long n)
    {
        // Only the listed values get words; any other count, such as 25, falls back to
        // invariant-culture digits.
        return n switch
        {
            1 => "un",
            2 => "dos",
            3 => "tres",
            4 => "cuatro",
            5 => "cinco",
            6 => "seis",
            7 => "siete",
            8 => "ocho",
            9 => "nueve",
            10 => "diez",
            11 => "once",
            12 => "doce",
            13 => "trece",
            14 => "catorce",
            15 => "quince",
            20 => "veinte",
            30 => "treinta",
            40 => "cuarenta",
            50 => "cincuenta",
            60 => "sesenta",
            70 => "setenta",
            80 => "ochenta",
            90 => "noventa",
            100 => "cien",
            200 => "doscientos",
            300 => "trescientos",
            400 => "cuatrocientos",
            500 => "quinientos",
            _ => n.ToString(CultureInfo.InvariantCulture)
        };
    }
}
