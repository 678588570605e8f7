/*
 * Turns a debt list read model into export shapes: CSV text via the liabilities exporter, two
 * workbook sheets, and a PDF document model. The workbook and PDF both open with the same four KPI
 * label/value pairs. Both then list debts with the same ten columns, so a column change must be
 * made in both builders.
 */
using Galnovex.Application.ReadModels;

namespace Galnovex.Application.Exports;

/// <summary>
/// Each row holds cell strings in the same column order as Headers, as BuildPdfDocument fills them.
/// </summary>
public sealed record ModulePdfSection(
    string Title,
    IReadOnlyList<string> Headers,
    IReadOnlyList<IReadOnlyList<string>> Rows);

public sealed record ModulePdfDocument(
    string Title,
    string Subtitle,
    IReadOnlyList<ModulePdfSummaryLine> Summary,
    IReadOnlyList<ModulePdfSection> Sections);

public static class DebtsModuleExport
{
    /// <summary>
    /// Returns a base name without an extension. The date part uses yyyyMMdd, taken from now or,
    /// when null, the local clock.
    /// </summary>
    public static string SuggestedFileName(DateTime? now = null) =>
        $"galnovex365-deudas-{(now ?? DateTime.Now):yyyyMMdd}";

    public static string BuildCsv(IEnumerable<DebtDetailRow> rows) => LiabilitiesCsvExport.BuildCsv(rows);

    /// <summary>
    /// Builds two sheets: a KPI summary, then one row per debt. Cells keep their raw typed values
    /// instead of the formatted strings used for the PDF.
    /// </summary>
    public static IReadOnlyList<ModuleWorkbookSheet> BuildWorkbookSheets(ModuleListReadModel model)
    {
        var debts = model.DebtRows;
        return new[]
        {
            new ModuleWorkbookSheet(
                "Resumen",
                new[] { "Indicador", "Valor" },
                new[]
                {
                    new object[] { model.Kpi1Label, model.Kpi1 },
                    new object[] { model.Kpi2Label, model.Kpi2 },
                    new object[] { model.Kpi3Label, model.Kpi3 },
                    new object[] { model.Kpi4Label, model.Kpi4 }
                }),
            new ModuleWorkbookSheet(
                "Deudas",
                "Id;Acreedor;Principal;Pagado;Saldo;Cuotas;ProximoPago;Estado;Interes;Moneda".Split(';'),
                debts.Select(r => new object[]
                {
                    r.Id, r.Acreedor, r.Principal, r.Paid, r.Remaining, r.Cuotas, r.NextPayment, r.Estado,
                    r.InterestRate, r.Currency
                }))
        };
    }

    /// <summary>
    /// Every cell becomes a string. Principal, Paid, Remaining and InterestRate use N2 with the
    /// invariant culture, so 1234.5 becomes "1,234.50" whatever the machine locale.
    /// </summary>
    public static ModulePdfDocument BuildPdfDocument(ModuleListReadModel model)
    {
        var summary = new[]
        {
            new ModulePdfSummaryLine(model.Kpi1Label, model.Kpi1),
            new ModulePdfSummaryLine(model.Kpi2Label, model.Kpi2),
            new ModulePdfSummaryLine(model.Kpi3Label, model.Kpi3),
            new ModulePdfSummaryLine(model.Kpi4Label, model.Kpi4)
        };
        // This header order must match the cell order of the row array below.
        var headers = "Id;Acreedor;Principal;Pagado;Saldo;Cuotas;ProximoPago;Estado;Interes;Moneda".Split(';');
        var rows = model.DebtRows
            .Select(r => (IReadOnlyList<string>)new[]
            {
                r.Id.ToString(),
                r.Acreedor,
                r.Principal.ToString("N2", System.Globalization.CultureInfo.InvariantCulture),
                r.Paid.ToString("N2", System.Globalization.CultureInfo.InvariantCulture),
                r.Remaining.ToString("N2", System.Globalization.CultureInfo.InvariantCulture),
                r.Cuotas,
                r.NextPayment,
                r.Estado,
                r.InterestRate.ToString("N2", System.Globalization.CultureInfo.InvariantCulture),
                r.Currency
            })
            .ToList();
        // The document always has exactly one section, which holds all debt rows.
        return new ModulePdfDocument(
            "Deudas y pasivos",
            model.Subtitle,
            summary,
            new[] { new ModulePdfSection("Obligaciones registradas", headers, rows) });
    }
}
