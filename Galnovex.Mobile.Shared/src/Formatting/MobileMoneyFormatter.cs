/*
 * Turns decimal amounts into display strings and reads typed amounts back. Format relies on the
 * .NET currency format, while the KPI variants choose between a K/M/B abbreviation and the full
 * form from the global AppearanceDisplayMode.AbbreviatedEnabled flag. Both the abbreviated and
 * full forms share SymbolFor, group digits in es-CO style and append the upper-cased ISO code.
 * Parsing tries es-CO first, then invariant culture, then Spanish words.
 */
using Galnovex.Mobile.Shared.Voice;
using Galnovex.Application;

namespace Galnovex.Mobile.Shared.Formatting;

/// <summary>Presentación de montos y porcentajes en pantallas móviles.</summary>
public static class MobileMoneyFormatter
{
    public static string Format(decimal amount, string currency = "COP")
    {
        // Only COP, in any letter case, selects es-CO. Any other code uses the device culture,
        // whose own currency symbol is shown, since the code itself does not reach the "C0"
        // format.
        var culture = currency.Equals("COP", StringComparison.OrdinalIgnoreCase)
            ? new System.Globalization.CultureInfo("es-CO")
            : System.Globalization.CultureInfo.CurrentCulture;
        return amount.ToString("C0", culture);
    }

    /// <summary>Monedas largas en tarjetas principales: en modo abreviado usa sufijos K, M o B.</summary>
    public static string FormatKpi(decimal amount, string currency = "COP") =>
        AppearanceDisplayMode.AbbreviatedEnabled
            ? Abbreviate(amount, currency)
            : FormatFull(amount, currency);

    public static string FormatCompact(decimal amount, string currency = "COP") => FormatKpi(amount, currency);

    public static string FormatSigned(decimal amount, string currency = "COP")
    {
        var abs = Math.Abs(amount);
        // The sign comes from the original value and the digits from its magnitude, so zero gets
        // "+ ". For example, -1500 becomes "- " followed by Format(1500).
        return (amount >= 0 ? "+ " : "- ") + Format(abs, currency);
    }

    public static string FormatSignedKpi(decimal amount, string currency = "COP")
    {
        var abs = Math.Abs(amount);
        return (amount >= 0 ? "+ " : "- ") + FormatKpi(abs, currency);
    }

    public static bool TryParseAmount(string? text, out decimal amount)
    {
        amount = 0;
        if (string.IsNullOrWhiteSpace(text))
        {
            return false;
        }

        var trimmed = text.Trim();
        var colombia = System.Globalization.CultureInfo.GetCultureInfo("es-CO");
        // Because es-CO is tried first, "1.500" reads as 1500 (period as group separator) and
        // "1,5" reads as 1.5. The invariant culture is used only when es-CO rejects the text.
        if (decimal.TryParse(trimmed, System.Globalization.NumberStyles.Number, colombia, out amount)
            || decimal.TryParse(trimmed, System.Globalization.NumberStyles.Number,
                System.Globalization.CultureInfo.InvariantCulture, out amount))
        {
            return true;
        }

        // Text that is not a plain number is read as a word amount; a null or non-positive result
        // fails.
        var spanish = VoiceSpanishAmountParser.TryParse(trimmed);
        if (spanish is > 0)
        {
            amount = spanish.Value;
            return true;
        }

        return false;
    }

    public static string FormatPercent(decimal? value)
    {
        if (value is null)
        {
            return "—";
        }

        // Non-negative values get an up arrow and negative ones a down arrow, followed by the
        // absolute value to one decimal in the current culture. For example, -12.34 shows as a
        // down arrow and 12.3.
        return (value >= 0 ? "↑ " : "↓ ") + Math.Abs(value.Value).ToString("0.0",
            System.Globalization.CultureInfo.CurrentCulture) + "%";
    }

    private static string Abbreviate(decimal amount, string currency)
    {
        var normalized = string.IsNullOrWhiteSpace(currency) ? "COP" : currency.Trim().ToUpperInvariant();
        var symbol = SymbolFor(normalized);
        var colombia = System.Globalization.CultureInfo.GetCultureInfo("es-CO");

        (decimal Threshold, string Suffix)[] scales =
        [
            (1_000_000_000m, "B"),
            (1_000_000m, "M"),
            (1_000m, "K")
        ];

        // Scales are checked largest first, so the first threshold reached wins. For example,
        // 2,500,000 skips B and gives "$2,5M COP". Magnitudes under 1,000 fall through to
        // FormatFull, and negative amounts keep their sign after division.
        foreach (var (threshold, suffix) in scales)
        {
            if (Math.Abs(amount) < threshold)
            {
                continue;
            }

            var number = (amount / threshold).ToString("0.0", colombia);
            return $"{symbol}{number}{suffix} {normalized}";
        }

        return FormatFull(amount, normalized);
    }

    private static string FormatFull(decimal amount, string currency)
    {
        currency = string.IsNullOrWhiteSpace(currency) ? "COP" : currency.Trim().ToUpperInvariant();
        var symbol = SymbolFor(currency);
        // JPY, CLP and COP normally show no decimals, but switch to two when a fraction is
        // present. For example, 1500.5 COP gives "$1.500,50 COP".
        var decimals = currency is "JPY" or "CLP" or "COP" ? 0 : 2;
        if (decimals == 0 && Math.Abs(amount - Math.Round(amount)) > 0.00001m)
        {
            decimals = 2;
        }

        var colombia = System.Globalization.CultureInfo.GetCultureInfo("es-CO");
        var number = amount.ToString($"N{decimals}", colombia);
        return symbol + number + " " + currency;
    }

    /// <summary>
    /// COP and any unlisted code fall back to "$".
    /// </summary>
    private static string SymbolFor(string code) => code switch
    {
        "EUR" => "€",
        "GBP" => "£",
        "JPY" => "¥",
        "BRL" => "R$",
        "PEN" => "S/",
        "USD" => "US$",
        _ => "$"
    };
}
