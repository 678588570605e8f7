/*
 * Renders a decimal amount as currency symbol, then an es-CO formatted number, then the ISO code.
 * FormatKpi forces the compact path, which abbreviates to K, M or B only while the shared
 * abbreviated display setting is on.
 */
using System.Collections.Generic;
using System.Globalization;

namespace Galnovex.Infrastructure.Persistence;

/// <summary>
/// Formato de montos: símbolo por divisa + valor + ISO.
///   Compact (KPI grid) solo si abreviado está ON.
/// </summary>
public static class GalnovexMoneyFormatter
{
    /// <summary>
    /// Codes not listed here fall back to showing the ISO code itself as the symbol, so CAD gives
    /// "CAD1.234,50 CAD".
    /// </summary>
    private static readonly Dictionary<string, string> Symbols =
        new(System.StringComparer.OrdinalIgnoreCase)
        {
            ["ARS"] = "$", ["BRL"] = "R$", ["CLP"] = "$", ["COP"] = "$",
            ["EUR"] = "€", ["GBP"] = "£", ["JPY"] = "¥", ["MXN"] = "$",
            ["PEN"] = "S/", ["USD"] = "US$"
        };

    private static readonly HashSet<string> ZeroDecimal =
        new(System.StringComparer.OrdinalIgnoreCase) { "JPY", "CLP", "COP" };

    public static string Format(decimal amount, string currency, bool compact = false)
    {
        var iso = string.IsNullOrWhiteSpace(currency) ? "COP" : currency.Trim().ToUpperInvariant();
        var symbol = Symbols.TryGetValue(iso, out var s) ? s : iso;

        var abs = amount;
        if (compact && Galnovex.Application.AppearanceDisplayMode.AbbreviatedEnabled)
        {
            var thresholds = new (decimal, string)[]
            {
                (1_000_000_000m, "B"),
                (1_000_000m, "M"),
                (1_000m, "K")
            };
            // Thresholds run largest first, so the first hit wins: 1_340_000 COP becomes "$1,3M
            // COP". Amounts under 1 000 fall through to full formatting.
            foreach (var (k, suf) in thresholds)
            {
                if (decimal.Abs(abs) >= k)
                {
                    var val = (amount / k).ToString("0.0", CultureInfo.GetCultureInfo("es-CO"));
                    return $"{symbol}{val}{suf} {iso}";
                }
            }
        }

        var dec = ZeroDecimal.Contains(iso) ? 0 : 2;
        // Zero-decimal currencies still get two decimals when the amount has a fraction, so 1500.5
        // COP shows as "$1.500,50 COP" rather than being rounded.
        if (dec == 0 && decimal.Abs(abs - decimal.Round(abs)) > 0.00001m)
            dec = 2;
        var num = amount.ToString("N" + dec, CultureInfo.GetCultureInfo("es-CO"));
        return symbol + num + " " + iso;
    }

    public static string FormatKpi(decimal amount, string currency) =>
        Format(amount, currency, compact: true);
}
