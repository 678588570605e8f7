/*
 * Provides the formatting and line-building helpers behind the semicolon CSV exports: currency and
 * percent formatting in the es-CO culture, a block-character bar, and a Builder that appends fully
 * quoted cells and section markers to one StringBuilder.
 */
using System.Globalization;

namespace Galnovex.Application.Exports;

/// <summary>
/// Utilidades para exportes CSV con estética corporativa Galnovex (separador ; y secciones por bloques).
/// </summary>
public static class GalnovexCorporateCsv
{
    public const string Separator = ";";

    private static readonly CultureInfo EsCo = CultureInfo.GetCultureInfo("es-CO");

    public static string FormatCurrency(decimal amount, string currency = "COP")
        => $"$ {amount.ToString("N2", EsCo)} {currency}";

    public static string FormatPercent(double percentage)
        => percentage.ToString("0.0", EsCo) + "%";

    /// <summary>Distribución visual (█) tipo tarjeta corporativa.</summary>
    public static string DistributionBar(double percentage, int maxBars = 20)
    {
        // One block per 5 percentage points, with the default banker's rounding. 37.4 gives 7.48,
        // which rounds to 7 blocks, and 12.5 gives 2.5, which rounds to 2. The result is clamped
        // to 0..maxBars, so 150 still gives 20 blocks and a negative value gives none.
        var bars = (int)Math.Round(percentage / 5d);
        bars = Math.Clamp(bars, 0, maxBars);
        return new string('█', bars);
    }

    public static string Quote(string value)
    {
        // Every cell is quoted and inner quotes are doubled, so a"b becomes "a""b". Semicolons and
        // line breaks then stay inside the cell.
        var v = value ?? "";
        return "\"" + v.Replace("\"", "\"\"", StringComparison.Ordinal) + "\"";
    }

    public static string Line(params string[] cells) => string.Join(Separator, cells.Select(Quote));

    public sealed class Builder
    {
        private readonly System.Text.StringBuilder _sb = new();

        public void Blank() => _sb.AppendLine();

        public void Section(string title)
        {
            Blank();
            _sb.AppendLine(Quote("=== " + title + " ==="));
        }

        public void Title(string title)
        {
            _sb.AppendLine(Quote(title));
        }

        public void Row(params string[] cells)
        {
            _sb.AppendLine(Line(cells));
        }

        public void Pair(string label, string value)
        {
            Row(label, value);
        }

        public override string ToString() => _sb.ToString();
    }
}
