/*
 * Writes debt rows as a semicolon-separated CSV under a fixed header. It also suggests a dated
 * file name from the local clock unless a time is passed in.
 */
using System.Globalization;
using System.Text;
using Galnovex.Application.ReadModels;

namespace Galnovex.Application.Exports;

public static class LiabilitiesCsvExport
{
    public const string Header = "Id;Acreedor;Principal;Pagado;Saldo;Cuotas;ProximoPago;Estado;Interes;Moneda";

    public static string SuggestedFileName(DateTime? now = null)
    {
        return $"galnovex365-pasivos-{now ?? DateTime.Now:yyyyMMdd}";
    }

    public static string BuildCsv(IEnumerable<DebtDetailRow> rows)
    {
        var sb = new StringBuilder();
        sb.AppendLine(Header);

        foreach (var d in rows)
        {
            // Text fields go through Quote, and numbers use the invariant culture with a dot
            // decimal. Id and Currency are joined as they are.
            sb.AppendLine(string.Join(';',
                d.Id,
                Quote(d.Acreedor),
                d.Principal.ToString(CultureInfo.InvariantCulture),
                d.Paid.ToString(CultureInfo.InvariantCulture),
                d.Remaining.ToString(CultureInfo.InvariantCulture),
                Quote(d.Cuotas),
                Quote(d.NextPayment),
                Quote(d.Estado),
                d.InterestRate.ToString(CultureInfo.InvariantCulture),
                d.Currency));
        }

        return sb.ToString();
    }

    /// <summary>
    /// Always wraps the value in quotes and doubles any inner quote. A null value becomes an empty
    /// quoted cell.
    /// </summary>
    public static string Quote(string value)
    {
        return "\"" + (value ?? "").Replace("\"", "\"\"", StringComparison.Ordinal) + "\"";
    }

}
