/*
 * Pulls a money amount, and its position, out of recognized Spanish text. TryFindAmountSpan first
 * rewrites the text with VoiceAmountNormalizer and VoiceTextMatcher, then tries the regex parsers
 * and returns the first that succeeds. The start and length it returns index into that rewritten
 * text, not the caller's string. ParseBlock turns runs of number words into an integer using the
 * Units, Tens and Hundreds tables, and TryParseDigitToken turns digit strings into positive
 * decimals. The lowConfidence flag is raised for amounts produced by spoken-form normalization and
 * for small plain numbers below 1000.
 */
using System.Globalization;
using System.Text.RegularExpressions;

namespace Galnovex.Mobile.Shared.Voice;

/// <summary>
/// Finds a money amount in recognized text. Parsers run from most to least explicit: separated
/// digits, plain digits with an optional multiplier, number words around "mil", number words before
/// "millon", then a short phrase made only of number words.
/// </summary>
internal static class VoiceSpanishAmountParser
{
    /// <summary>
    /// Values from one to nineteen, looked up with ordinal comparison, so tokens must already be in
    /// this exact lowercase spelling. Both spellings of sixteen are listed.
    /// </summary>
    private static readonly Dictionary<string, long> Units = new(StringComparer.Ordinal)
    {
        ["un"] = 1,
        ["uno"] = 1,
        ["una"] = 1,
        ["dos"] = 2,
        ["tres"] = 3,
        ["cuatro"] = 4,
        ["cinco"] = 5,
        ["seis"] = 6,
        ["siete"] = 7,
        ["ocho"] = 8,
        ["nueve"] = 9,
        ["diez"] = 10,
        ["once"] = 11,
        ["doce"] = 12,
        ["trece"] = 13,
        ["catorce"] = 14,
        ["quince"] = 15,
        ["dieciseis"] = 16,
        ["dieciséis"] = 16,
        ["diecisiete"] = 17,
        ["dieciocho"] = 18,
        ["diecinueve"] = 19,
    };

    /// <summary>
    /// "veinti" maps to 20 so that ParseBlock can combine a split form such as "veinti tres" with
    /// the following unit to give 23.
    /// </summary>
    private static readonly Dictionary<string, long> Tens = new(StringComparer.Ordinal)
    {
        ["veinte"] = 20,
        ["veinti"] = 20,
        ["treinta"] = 30,
        ["cuarenta"] = 40,
        ["cincuenta"] = 50,
        ["sesenta"] = 60,
        ["setenta"] = 70,
        ["ochenta"] = 80,
        ["noventa"] = 90,
    };

    /// <summary>
    /// Masculine and feminine forms share a value. Because ParseBlock adds values, "ciento cinco"
    /// gives 100 + 5 = 105.
    /// </summary>
    private static readonly Dictionary<string, long> Hundreds = new(StringComparer.Ordinal)
    {
        ["cien"] = 100,
        ["ciento"] = 100,
        ["doscientos"] = 200,
        ["doscientas"] = 200,
        ["trescientos"] = 300,
        ["trescientas"] = 300,
        ["cuatrocientos"] = 400,
        ["cuatrocientas"] = 400,
        ["quinientos"] = 500,
        ["quinientas"] = 500,
        ["seiscientos"] = 600,
        ["seiscientas"] = 600,
        ["setecientos"] = 700,
        ["setecientas"] = 700,
        ["ochocientos"] = 800,
        ["ochocientas"] = 800,
        ["novecientos"] = 900,
        ["novecientas"] = 900,
    };

    /// <summary>
    /// Needs at least one three-digit group after a point, a whitespace or a comma, so "1.250.000",
    /// "1 250 000" and "1,250,000" match but "1500" does not.
    /// </summary>
    private static readonly Regex DigitWithThousandsRegex = new(
        @"\b(?<amount>\d{1,3}(?:[.\s]\d{3})+|\d{1,3}(?:,\d{3})+)\b",
        RegexOptions.Compiled | RegexOptions.CultureInvariant);

    /// <summary>
    /// A bare "m" suffix counts as thousands, so "50m" reads as 50000. One or two decimals after a
    /// comma or point are kept, so "2,5 millones" and "2.5 millones" read as 2500000.
    /// </summary>
    private static readonly Regex DigitPlainOrMilRegex = new(
        @"\b(?<amount>\d+(?:[.,]\d{1,2})?)\s*(?<mult>mil|millones|millon|m)?\b",
        RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    /// <summary>Number words from "uno" to "novecientos", as the word patterns below take them.</summary>
    private const string NumberWords = @"uno|dos|tres|cuatro|cinco|seis|siete|ocho|nueve|diez|once|doce|trece|catorce|quince|dieciseis|diecisiete|dieciocho|diecinueve|veinte|veinti\w*|treinta|cuarenta|cincuenta|sesenta|setenta|ochenta|noventa|cien|ciento|doscientos|trescientos|cuatrocientos|quinientos|seiscientos|setecientos|ochocientos|novecientos";

    /// <summary>
    /// Number words before "mil", with any words for millions before them and any number words
    /// after, so "un millon doscientos mil" gives 1200000 and "dos mil quinientos" gives 2500. "un"
    /// and "una" are not taken after "mil", so "veinte mil un almuerzo" stays 20000.
    /// </summary>
    private static readonly Regex WordMilRegex = new(
        $@"\b(?:(?<millions>(?:un|una|{NumberWords}|y|\s)+)\s+mill(?:on|ones)\s+)?(?<head>(?:un|una|{NumberWords}|y|\s)+)\s+mil(?:es)?(?<tail>(?:\s+(?:y\s+)?(?:{NumberWords})\b)*)(?:\s+pesos)?\b",
        RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    /// <summary>
    /// The word list is the one for "mil", so "quince millones" and "sesenta y cinco millones" read
    /// in full.
    /// The singular "millon" counts too ("un millón" is a recognition hint).
    /// </summary>
    private static readonly Regex WordMillonRegex = new(
        $@"\b(?<head>(?:un|una|{NumberWords}|y|\s)+)\s+mill(?:on|ones)(?:\s+de)?(?:\s+pesos)?\b",
        RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    /// <summary>
    /// Same as the overload below, with the confidence flag discarded.
    /// </summary>
    public static decimal? TryParse(string normalizedText)
    {
        return TryParse(normalizedText, out _);
    }

    /// <summary>
    /// Returns null for blank text or when no parser finds an amount.
    /// </summary>
    public static decimal? TryParse(string normalizedText, out bool lowConfidence)
    {
        lowConfidence = false;
        if (string.IsNullOrWhiteSpace(normalizedText))
        {
            return null;
        }

        if (TryFindAmountSpan(normalizedText, out var amount, out _, out _, out lowConfidence))
        {
            return amount;
        }

        return null;
    }

    public static bool TryFindAmountSpan(string text, out decimal amount, out int start, out int length)
        => TryFindAmountSpan(text, out amount, out start, out length, out _);

    /// <summary>
    /// On failure, start is -1 and length is 0.
    /// </summary>
    public static bool TryFindAmountSpan(string text, out decimal amount, out int start, out int length, out bool lowConfidence)
    {
        amount = 0;
        start = -1;
        length = 0;
        lowConfidence = false;
        if (string.IsNullOrWhiteSpace(text))
        {
            return false;
        }

        // The normalizer's fromSpoken result sets the starting confidence flag, and later branches
        // can override it.
        var normalized = VoiceAmountNormalizer.Normalize(text, out var fromSpoken);
        normalized = VoiceTextMatcher.Normalize(normalized);
        lowConfidence = fromSpoken;

        // Prefer explicit digits with thousands separators.
        var digitMatch = DigitWithThousandsRegex.Match(normalized);
        // Only the first thousands-separated match is tried. If it does not parse, control falls
        // through to the plain-digit parser rather than to the next such match.
        if (digitMatch.Success && TryParseDigitToken(digitMatch.Groups["amount"].Value, out amount))
        {
            start = digitMatch.Index;
            length = digitMatch.Length;
            return true;
        }

        foreach (Match match in DigitPlainOrMilRegex.Matches(normalized))
        {
            // A point becomes a comma so that the es-CO parse reads it as the decimal mark: "2.5
            // millones" becomes "2,5", which parses to 2.5 and is multiplied to 2500000.
            if (!TryParseDigitToken(match.Groups["amount"].Value.Replace('.', ','), out var parsed))
            {
                continue;
            }

            var mult = match.Groups["mult"].Value;
            // "millon" is tested first because "millones" also starts with "mil" and would
            // otherwise be taken as thousands.
            if (mult.StartsWith("millon", StringComparison.Ordinal))
            {
                amount = parsed * 1_000_000m;
            }
            else if (mult.StartsWith("mil", StringComparison.Ordinal) || mult == "m")
            {
                amount = parsed * 1000m;
            }
            else
            {
                // Plain digits only count as an amount if the utterance has at most three words.
                if (normalized.Split(' ', StringSplitOptions.RemoveEmptyEntries).Length > 3)
                {
                    continue;
                }

                amount = parsed;
                if (amount > 0 && amount < 1000)
                {
                    lowConfidence = true;
                }
            }

            if (amount <= 0)
            {
                continue;
            }

            start = match.Index;
            length = match.Length;
            return true;
        }

        var wordMil = WordMilRegex.Match(normalized);
        if (wordMil.Success)
        {
            var head = wordMil.Groups["head"].Value.Trim();
            // A head made only of "y" or of unknown words parses to 0 and is then treated as one
            // thousand.
            var headValue = ParseBlock(head);
            if (headValue <= 0)
            {
                headValue = 1;
            }

            // An absent millions group is empty and adds 0. For example, "treinta y cinco mil
            // doscientos" gives a head of 35, so 35000, plus a tail of 200, for a total of 35200.
            amount = ParseBlock(wordMil.Groups["millions"].Value) * 1_000_000m + headValue * 1000m + ParseBlock(wordMil.Groups["tail"].Value);
            start = wordMil.Index;
            length = wordMil.Length;
            return true;
        }

        var wordMillon = WordMillonRegex.Match(normalized);
        if (wordMillon.Success)
        {
            var head = wordMillon.Groups["head"].Value.Trim();
            var headValue = ParseBlock(head);
            if (headValue <= 0)
            {
                headValue = 1;
            }

            // For example, "quince millones" gives 15 × 1000000 = 15000000. A head that does not
            // parse counts as one million.
            amount = headValue * 1_000_000m;
            start = wordMillon.Index;
            length = wordMillon.Length;
            return true;
        }

        // As a last resort, text of three words or fewer with none of the intent keywords is read
        // whole as number words. Any word ParseBlock does not know yields 0 and no amount.
        if (normalized.Split(' ', StringSplitOptions.RemoveEmptyEntries).Length <= 3 &&
            !normalized.Contains("ingreso", StringComparison.Ordinal) &&
            !normalized.Contains("gasto", StringComparison.Ordinal) &&
            !normalized.Contains("deuda", StringComparison.Ordinal) &&
            !normalized.Contains("nuevo", StringComparison.Ordinal) &&
            !normalized.Contains("nueva", StringComparison.Ordinal) &&
            !normalized.Contains("cliente", StringComparison.Ordinal))
        {
            var pure = ParseBlock(normalized);
            if (pure > 0)
            {
                amount = pure;
                start = 0;
                length = normalized.Length;
                // Here the flag is set only from the size of the amount, replacing the
                // normalizer's earlier value.
                lowConfidence = amount < 1000;
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Strips spaces, "pesos" and "cop", then parses. Dotted or comma-grouped thousands lose their
    /// separators, so "1.250.000" becomes 1250000. Other forms go through es-CO and then invariant
    /// parsing. Only results greater than zero count as success.
    /// </summary>
    private static bool TryParseDigitToken(string token, out decimal amount)
    {
        amount = 0;
        if (string.IsNullOrWhiteSpace(token))
        {
            return false;
        }

        var cleaned = token.Trim().Replace(" ", "", StringComparison.Ordinal)
            .Replace("pesos", "", StringComparison.OrdinalIgnoreCase)
            .Replace("cop", "", StringComparison.OrdinalIgnoreCase)
            .Trim();
        if (cleaned.Length == 0)
        {
            return false;
        }

        if (Regex.IsMatch(cleaned, @"^\d{1,3}(\.\d{3})+$"))
        {
            return decimal.TryParse(cleaned.Replace(".", "", StringComparison.Ordinal), NumberStyles.Integer, CultureInfo.InvariantCulture, out amount) && amount > 0;
        }

        if (Regex.IsMatch(cleaned, @"^\d{1,3}(,\d{3})+$"))
        {
            return decimal.TryParse(cleaned.Replace(",", "", StringComparison.Ordinal), NumberStyles.Integer, CultureInfo.InvariantCulture, out amount) && amount > 0;
        }

        // es-CO is tried before the invariant culture, so a comma is read as a decimal mark first.
        var culture = CultureInfo.GetCultureInfo("es-CO");
        if (decimal.TryParse(cleaned, NumberStyles.Number, culture, out amount) && amount > 0)
        {
            return true;
        }

        return decimal.TryParse(cleaned, NumberStyles.Number, CultureInfo.InvariantCulture, out amount) && amount > 0;
    }

    /// <summary>
    /// Adds word values from left to right and never multiplies, so "doscientos cincuenta y cinco"
    /// gives 200 + 55 = 255. "mil" and "millon" are scaled by the callers. Empty input returns 0.
    /// </summary>
    private static decimal ParseBlock(string chunk)
    {
        var tokens = chunk.Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        if (tokens.Length == 0)
        {
            return 0;
        }

        long value = 0;
        var i = 0;
        while (i < tokens.Length)
        {
            var token = tokens[i];
            if (token == "y")
            {
                i++;
                continue;
            }

            if (Hundreds.TryGetValue(token, out var hundred))
            {
                value += hundred;
                i++;
                continue;
            }

            if (Tens.TryGetValue(token, out var ten))
            {
                if (token == "veinti" && i + 1 < tokens.Length && Units.TryGetValue(tokens[i + 1], out var afterVeinti))
                {
                    value += 20 + afterVeinti;
                    i += 2;
                    continue;
                }

                // "treinta y cinco" consumes three tokens and adds 35. A ten followed by "y" and a
                // non-unit adds only the ten, and the "y" is skipped on the next pass.
                if (i + 2 < tokens.Length && tokens[i + 1] == "y" && Units.TryGetValue(tokens[i + 2], out var unit))
                {
                    value += ten + unit;
                    i += 3;
                    continue;
                }

                value += ten;
                i++;
                continue;
            }

            if (Units.TryGetValue(token, out var unitValue))
            {
                value += unitValue;
                i++;
                continue;
            }

            // Handles fused forms such as "veintitres", where the text after the first six
            // letters, "tres", adds to 20 and gives 23.
            if (token.StartsWith("veinti", StringComparison.Ordinal) && token.Length > 6 &&
                Units.TryGetValue(token[6..], out var fused))
            {
                value += 20 + fused;
                i++;
                continue;
            }

            // Any unknown word makes the whole block 0, not a partial sum.
            return 0;
        }

        return value;
    }
}
