/*
 * Writes income rows as a comma-separated CSV under a fixed ten-column header. It also suggests a
 * dated file name without an extension, taken from the local clock unless a time is passed in.
 */
using System.Globalization;
using Galnovex.Application.ReadModels;

namespace Galnovex.Application.Exports;

public static class IncomesCsvExport
{
    public const string Header = "Fuente,Descripcion,Monto,Moneda,Fecha,Hora,Tipo,Categoria,Metodo,Estado";

    public static string SuggestedFileName(DateTime? now = null)
    {
        return $"ingresos_{now ?? DateTime.Now:yyyyMMdd}";
    }

    public static string BuildCsv(IEnumerable<IncomeDetailRow> rows)
    {
        var sb = new System.Text.StringBuilder();
        sb.AppendLine(Header);

        foreach (var i in rows)
        {
            sb.AppendLine(string.Join(',',
                Quote(i.Fuente),
                Quote(i.Descripcion),
                i.Amount.ToString(CultureInfo.InvariantCulture),
                Quote(i.Moneda),
                Quote(i.Fecha),
                Quote(i.Hora),
                Quote(i.Tipo),
                Quote(i.Categoria),
                Quote(i.Metodo),
                Quote(i.Estado)));
        }

        return sb.ToString();
    }

    /// <summary>
    /// Quotes a value only when it contains a comma, a double quote or a line feed, doubling any
    /// inner quotes, so Pago, mayo becomes "Pago, mayo". Amount is written unquoted in the
    /// invariant culture, which uses a dot decimal and no grouping.
    /// </summary>
    public static string Quote(string? value)
    {
        var v = value ?? "";
        return v.Contains(',') || v.Contains('"') || v.Contains('\n')
            ? "\"" + v.Replace("\"", "\"\"") + "\""
            : v;
    }
}
