/*
 * Builds an .xlsx file at the given path: the corporate stylesheet is stored first, then one
 * worksheet for each sheet that ExecutiveReportExport builds from the report, and the workbook is
 * saved last. Each worksheet has a styled header row followed by one row per value list, with
 * every cell made by ToCell. All worksheets share one column width, a frozen pane and a landscape
 * page setup.
 */
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Galnovex.Application.Abstractions;
using Galnovex.Application.Exports;
using Galnovex.Application.ReadModels;
using X = Galnovex.Infrastructure.Reporting.GalnovexCorporateExcel;

namespace Galnovex.Infrastructure.Reporting;

/// <summary>
/// Writes the executive report as an Excel workbook in the corporate style, one worksheet per
/// sheet of <see cref="ExecutiveReportExport.BuildWorkbookSheets"/>.
/// </summary>
public sealed class ExecutiveReportWorkbookWriter : IExecutiveReportWorkbookWriter
{
    public void Write(string path, ExecutiveReportReadModel report)
    {
        // The using declaration disposes the document when Write returns, which also happens when
        // an exception is thrown partway through.
        using var doc = SpreadsheetDocument.Create(path, DocumentFormat.OpenXml.SpreadsheetDocumentType.Workbook);
        var wbPart = doc.AddWorkbookPart();
        wbPart.Workbook = new Workbook();
        // The stylesheet is attached and saved before any cell is written, so the X.Style* indexes
        // used below point into this stylesheet.
        var stylesPart = wbPart.AddNewPart<WorkbookStylesPart>();
        stylesPart.Stylesheet = X.BuildStylesheet();
        stylesPart.Stylesheet.Save();
        var sheets = wbPart.Workbook.AppendChild(new Sheets());
        // Passed by ref so that the counter value carries over from one AddSheet call to the next.
        uint sheetId = 1;
        foreach (var sheet in ExecutiveReportExport.BuildWorkbookSheets(report))
        {
            // Excel limits sheet names to 31 characters, so a 40-character name keeps only its
            // first 31.
            var name = sheet.Name.Length <= 31 ? sheet.Name : sheet.Name[..31];
            X.AddSheet(wbPart, sheets, ref sheetId, name, ws =>
            {
                var data = new SheetData();
                uint row = 1;
                // The headers take row 1 and data starts at row 2; the post-increment moves row
                // forward once for each appended row.
                X.AppendRow(data, row++, sheet.Headers.Select(h => X.Cell(h, X.StyleHeader)).ToArray());
                foreach (var values in sheet.Rows)
                    X.AppendRow(data, row++, values.Select(ToCell).ToArray());
                // Every column is 22 wide, one column per header, so a sheet with five headers
                // gets five columns of width 22.
                ws.Worksheet = X.AssembleWorksheet(
                    data,
                    X.BuildColumns(sheet.Headers.Select(_ => 22d).ToArray()),
                    X.FrozenPane(1),
                    X.LandscapePageSetup());
            });
        }

        // Saved after the loop, so the Sheets element already lists every worksheet that was
        // added.
        wbPart.Workbook.Save();
    }

    /// <summary>Numbers stay numeric; everything else is written as text.</summary>
    private static Cell ToCell(object? value) => value switch
    {
        decimal d => X.Cell(d, X.StyleBodyBorder, X.CellKind.Number),
        double d => X.Cell(d, X.StyleBodyBorder, X.CellKind.Number),
        float f => X.Cell((double)f, X.StyleBodyBorder, X.CellKind.Number),
        int i => X.Cell(i, X.StyleBodyBorder, X.CellKind.Number),
        long l => X.Cell((decimal)l, X.StyleBodyBorder, X.CellKind.Number),
        _ => X.Cell(Convert.ToString(value, System.Globalization.CultureInfo.CurrentCulture) ?? "", X.StyleBodyBorder),
    };
}
