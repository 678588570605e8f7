/*
 * Fills the Resumen worksheet. Rows are grouped by income source, and each group is written with
 * its count, total and share of the grand total, largest total first. A final row gives the grand
 * totals.
 */
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Galnovex.Application.ReadModels;
using X = Galnovex.Infrastructure.Reporting.GalnovexCorporateExcel;

namespace Galnovex.Infrastructure.Reporting;

public sealed partial class IncomeReportWorkbookWriter
{
    /// <summary>Sheet <c>Resumen</c>: one row per income source with its count, total and share, largest first.</summary>
    private static void BuildResumen(WorksheetPart wsPart, IReadOnlyList<IncomeDetailRow> rows, string periodLabel)
    {
        var data = new SheetData();
        uint row = 1;
        // The title and period label fill row 1. The extra increment on the next line leaves row 2
        // empty, so the headers land on row 3.
        X.AppendRow(data, row++, X.Cell("RESUMEN POR FUENTE", X.StyleTitle), X.Cell(periodLabel, X.StyleLabel));
        row++;
        X.AppendRow(data, row++, new[] { "Fuente", "Movimientos", "Total", "%" }.Select(h => X.Cell(h, X.StyleHeader)).ToArray());
        var total = rows.Sum(r => r.Amount);
        // A blank or whitespace-only source is grouped under "—". Groups are ordered by their
        // amount sum, so sources totalling 500 and 200 are written in that order.
        foreach (var g in rows.GroupBy(r => string.IsNullOrWhiteSpace(r.Fuente) ? "—" : r.Fuente).OrderByDescending(g => g.Sum(r => r.Amount)))
        {
            var sum = g.Sum(r => r.Amount);
            X.AppendRow(data, row++,
                X.Cell(g.Key, X.StyleBodyBorder),
                X.Cell(g.Count(), X.StyleBodyBorder, X.CellKind.Number),
                X.Cell(sum, X.StyleCurrency, X.CellKind.Currency),
                X.Cell(total == 0 ? 0m : sum / total, X.StylePercent, X.CellKind.Percent));
        }

        // No increment is needed because this is the last row. The count is every detail row, so
        // it equals the sum of the group counts.
        X.AppendRow(data, row, X.Cell("Total general", X.StyleTotal), X.Cell(rows.Count, X.StyleTotal, X.CellKind.Number), X.Cell(total, X.StyleTotal, X.CellKind.Currency));
        // Passes null for the frozen pane, so this sheet does not freeze any rows.
        wsPart.Worksheet = X.AssembleWorksheet(data, X.BuildColumns(32, 14, 18, 10), null, X.LandscapePageSetup());
    }
}
