/*
 * Builds an .xlsx income report from one list of income rows. The report has three sheets: an
 * Informe sheet, a flat ten-column Detalle sheet and a Resumen sheet. Informe holds cover lines,
 * user and period details, four KPI figures, and a six-column detail table that ends in a totals
 * line. Write creates the package and registers the corporate stylesheet before any sheet exists,
 * so the style indices passed to every cell can resolve. It then hands each sheet builder to
 * GalnovexCorporateExcel.AddSheet. Each builder fills a SheetData row by row with a 1-based row
 * counter. It assembles the worksheet afterwards and attaches an Excel table only when there are
 * rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Galnovex.Application.ReadModels;

namespace Galnovex.Infrastructure.Reporting;

/// <summary>
/// Excel de <b>Informe de ingresos</b>.
/// Hojas <c>Informe</c> (portada + KPIs + detalle tabular), <c>Detalle</c> y <c>Resumen</c>.
/// </summary>
public sealed partial class IncomeReportWorkbookWriter
{
    /// <summary>
    /// Crea el libro con estilo corporativo y las hojas <c>Informe</c>, <c>Detalle</c> y <c>Resumen</c>.
    /// </summary>
    public void Write(
        string path,
        IReadOnlyList<IncomeDetailRow> rows,
        string userDisplayName,
        string periodLabel,
        string generatedAt)
    {
        // The using block disposes the document when all sheets are written, which is when the
        // package is flushed to path.
        using (var doc = SpreadsheetDocument.Create(path, SpreadsheetDocumentType.Workbook))
        {
            var wbPart = doc.AddWorkbookPart();
            wbPart.Workbook = new Workbook();
            var stylesPart = wbPart.AddNewPart<WorkbookStylesPart>();
            // The stylesheet is built and saved first because every cell below refers to it by
            // numeric style index.
            stylesPart.Stylesheet = GalnovexCorporateExcel.BuildStylesheet();
            stylesPart.Stylesheet.Save();

            var sheets = wbPart.Workbook.AppendChild(new Sheets());
            // Passed by ref to each AddSheet call so the helper can advance it between sheets. The
            // call order below is the order in which the sheets are added.
            uint sheetId = 1;

            // The lambda also captures wbPart because BuildInforme registers print titles at
            // workbook level.
            GalnovexCorporateExcel.AddSheet(wbPart, sheets, ref sheetId, "Informe",
                ws => BuildInforme(ws, rows, userDisplayName, periodLabel, generatedAt, wbPart));

            GalnovexCorporateExcel.AddSheet(wbPart, sheets, ref sheetId, "Detalle",
                ws => BuildDetalle(ws, rows));

            GalnovexCorporateExcel.AddSheet(wbPart, sheets, ref sheetId, "Resumen",
                ws => BuildResumen(ws, rows, periodLabel));

            // Saved last, after every Sheet entry has been appended to the Sheets collection.
            wbPart.Workbook.Save();
        }
    }

    private static void BuildInforme(
        WorksheetPart wsPart,
        IReadOnlyList<IncomeDetailRow> rows,
        string userDisplayName,
        string periodLabel,
        string generatedAt,
        WorkbookPart wbPart)
    {
        var data = new SheetData();
        uint row = 1;

        // On an empty list the sum is 0. Average and maximum are guarded to 0m because Max throws
        // on an empty sequence. Example: amounts 100, 250 and 250 give total 600, average 200 and
        // maximum 250.
        var totalAmount = rows.Sum(r => r.Amount);
        var avg = rows.Count > 0 ? totalAmount / rows.Count : 0m;
        var max = rows.Count > 0 ? rows.Max(r => r.Amount) : 0m;
        var topRow = rows.FirstOrDefault(r => r.Amount == max);

        // ── Portada ──
        GalnovexCorporateExcel.AppendRow(data, row++,
            GalnovexCorporateExcel.Cell("GALNOVEX365", 1, GalnovexCorporateExcel.CellKind.Text),
            GalnovexCorporateExcel.Cell("", 0));
        GalnovexCorporateExcel.AppendRow(data, row++,
            GalnovexCorporateExcel.Cell("INFORME DE INGRESOS", 2, GalnovexCorporateExcel.CellKind.Text),
            GalnovexCorporateExcel.Cell("", 0));
        GalnovexCorporateExcel.AppendRow(data, row++,
            GalnovexCorporateExcel.Cell("Análisis detallado de movimientos de ingresos", 3, GalnovexCorporateExcel.CellKind.Text),
            GalnovexCorporateExcel.Cell("", 0));
        // Skipping the index leaves a blank spacer row, since no row is appended for it.
        row++;

        GalnovexCorporateExcel.AppendRow(data, row++, GalnovexCorporateExcel.Cell("Usuario", 3), GalnovexCorporateExcel.Cell(userDisplayName));
        GalnovexCorporateExcel.AppendRow(data, row++, GalnovexCorporateExcel.Cell("Período consultado", 3), GalnovexCorporateExcel.Cell(periodLabel));
        GalnovexCorporateExcel.AppendRow(data, row++, GalnovexCorporateExcel.Cell("Movimientos", 3), GalnovexCorporateExcel.Cell($"{rows.Count} movimiento(s)"));
        // The currency comes from the first row only. It falls back to "COP" when the list is
        // empty or that row's Moneda is null.
        GalnovexCorporateExcel.AppendRow(data, row++, GalnovexCorporateExcel.Cell("Moneda", 3), GalnovexCorporateExcel.Cell(rows.FirstOrDefault()?.Moneda ?? "COP"));
        GalnovexCorporateExcel.AppendRow(data, row++, GalnovexCorporateExcel.Cell("Generado", 3), GalnovexCorporateExcel.Cell(generatedAt));
        row++;

        // ── KPIs ──
        GalnovexCorporateExcel.AppendRow(data, row++,
            GalnovexCorporateExcel.Cell("Total ingresos", 8),
            GalnovexCorporateExcel.Cell("Nº movimientos", 8),
            GalnovexCorporateExcel.Cell("Promedio / mov.", 8),
            GalnovexCorporateExcel.Cell("Mayor ingreso", 8));
        // Values line up column by column under the four labels of the previous row.
        GalnovexCorporateExcel.AppendRow(data, row++,
            GalnovexCorporateExcel.Cell(totalAmount, 9, GalnovexCorporateExcel.CellKind.Currency),
            GalnovexCorporateExcel.Cell(rows.Count, 9, GalnovexCorporateExcel.CellKind.Number),
            GalnovexCorporateExcel.Cell(avg, 9, GalnovexCorporateExcel.CellKind.Currency),
            GalnovexCorporateExcel.Cell(max, 9, GalnovexCorporateExcel.CellKind.Currency));
        row++;

        // ── Detalle tabular ──
        GalnovexCorporateExcel.AppendRow(data, row++, GalnovexCorporateExcel.Cell("DETALLE DE MOVIMIENTOS", 2), GalnovexCorporateExcel.Cell(""));
        row++;

        // With the fixed layout above, the header always lands on row 16: cover rows 1–3, details
        // 5–9, KPIs 11–12, section title 14, and spacers at 4, 10, 13 and 15.
        var headerRow = row;
        // The "Extra" column is filled from Tipo in the loop below.
        string[] headers = ["Fecha", "Descripción", "Categoría", "Monto", "Moneda", "Extra"];
        GalnovexCorporateExcel.AppendRow(data, row++, headers
            .Select(h => GalnovexCorporateExcel.Cell(h, 4)).ToArray());

        foreach (var r in rows)
        {
            GalnovexCorporateExcel.AppendRow(data, row++,
                GalnovexCorporateExcel.Cell(r.Fecha, 10),
                GalnovexCorporateExcel.Cell(r.Descripcion, 10),
                GalnovexCorporateExcel.Cell(r.Categoria, 10),
                GalnovexCorporateExcel.Cell(r.Amount, 5, GalnovexCorporateExcel.CellKind.Currency),
                GalnovexCorporateExcel.Cell(r.Moneda, 10),
                GalnovexCorporateExcel.Cell(r.Tipo, 10));
        }

        // lastRow is the totals line, not the last data row. With 3 rows, data fills 17–19, totals
        // go on row 20, and the table covers A16:F19.
        var lastRow = row;
        // Each value is placed under its matching header column so the totals align with the table
        // above.
        GalnovexCorporateExcel.AppendRow(data, row++,
            GalnovexCorporateExcel.Cell(""),                   // Fecha
            GalnovexCorporateExcel.Cell(""),                   // Descripción
            GalnovexCorporateExcel.Cell("Total general", 7),   // Categoría
            GalnovexCorporateExcel.Cell(totalAmount, 7, GalnovexCorporateExcel.CellKind.Currency),
            GalnovexCorporateExcel.Cell(rows.FirstOrDefault()?.Moneda ?? "COP", 7),
            GalnovexCorporateExcel.Cell($"{rows.Count} movimiento(s)", 7));

        // The six widths map to columns A–F. Freezing at headerRow keeps the cover and header
        // visible while scrolling.
        var sheet = GalnovexCorporateExcel.AssembleWorksheet(
            data,
            GalnovexCorporateExcel.BuildColumns(14, 42, 22, 16, 10, 18),
            GalnovexCorporateExcel.FrozenPane(headerRow),
            GalnovexCorporateExcel.LandscapePageSetup());
        wsPart.Worksheet = sheet;

        // With no rows, no table or print titles are added, leaving just the header and a zero
        // totals line.
        if (rows.Count > 0)
        {
            GalnovexCorporateExcel.AddTable(wsPart, $"A{headerRow}:F{lastRow - 1}", "InformeIngresos", headers);
            GalnovexCorporateExcel.AddPrintTitles(wbPart, 0, headerRow);
        }
    }

    private static void BuildDetalle(WorksheetPart wsPart, IReadOnlyList<IncomeDetailRow> rows)
    {
        var data = new SheetData();
        uint row = 1;
        // The ten headers map to columns A–J. Their order must match the cell order in the loop
        // and the widths below.
        string[] headers = ["Fuente", "Descripción", "Monto", "Moneda", "Fecha", "Hora", "Tipo", "Categoría", "Método", "Estado"];

        GalnovexCorporateExcel.AppendRow(data, row++, headers
            .Select(h => GalnovexCorporateExcel.Cell(h, 4)).ToArray());

        foreach (var r in rows)
        {
            GalnovexCorporateExcel.AppendRow(data, row++,
                GalnovexCorporateExcel.Cell(r.Fuente, 10),
                GalnovexCorporateExcel.Cell(r.Descripcion, 10),
                GalnovexCorporateExcel.Cell(r.Amount, 5, GalnovexCorporateExcel.CellKind.Currency),
                GalnovexCorporateExcel.Cell(r.Moneda, 10),
                GalnovexCorporateExcel.Cell(r.Fecha, 10),
                GalnovexCorporateExcel.Cell(r.Hora, 10),
                GalnovexCorporateExcel.Cell(r.Tipo, 10),
                GalnovexCorporateExcel.Cell(r.Categoria, 10),
                GalnovexCorporateExcel.Cell(r.Metodo, 10),
                GalnovexCorporateExcel.Cell(r.Estado, 10));
        }

        // Data starts on row 2, so with 5 rows row ends at 7, lastRow is 6 and the table spans
        // A1:J6.
        var lastRow = row - 1;
        var sheet = GalnovexCorporateExcel.AssembleWorksheet(
            data,
            GalnovexCorporateExcel.BuildColumns(16, 40, 14, 10, 12, 10, 12, 18, 16, 12),
            GalnovexCorporateExcel.FrozenPane(1),
            GalnovexCorporateExcel.LandscapePageSetup());
        wsPart.Worksheet = sheet;

        if (rows.Count > 0)
        {
            // There is no totals line on this sheet, so the table range runs to the last data row.
            GalnovexCorporateExcel.AddTable(wsPart, $"A1:J{lastRow}", "DetalleIngresos", headers);
        }
    }
}
