/*
 * Reads the first worksheet of an .xlsx stream into rows of cell text. ReadFirstSheet finds the
 * first sheet through its relationship id and walks every row and cell, converting each cell with
 * GetCellText. ReadSheetRows returns only the rows from that result.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Galnovex.Application.Abstractions;

namespace Galnovex.Infrastructure.Reporting;

public sealed class OpenXmlXlsxTableReader : IXlsxTableReader
{
    public IReadOnlyList<IReadOnlyList<string>> ReadSheetRows(Stream xlsxStream)
        => ReadFirstSheet(xlsxStream).Rows;

    public XlsxSheetReadResult ReadFirstSheet(Stream xlsxStream)
    {
        using var document = SpreadsheetDocument.Open(xlsxStream, false);
        // A missing workbook part, Sheets element, sheet or sheet relationship id throws
        // InvalidOperationException.
        var wbPart = document.WorkbookPart ?? throw new InvalidOperationException("Excel sin libro de trabajo.");
        var sheetsList = wbPart.Workbook.Sheets?.Elements<Sheet>().ToList()
            ?? throw new InvalidOperationException("Excel sin hojas.");
        var first = sheetsList.FirstOrDefault() ?? throw new InvalidOperationException("Excel sin hojas.");
        var relId = first.Id?.Value ?? throw new InvalidOperationException("Hoja inválida.");
        var wsPart = (WorksheetPart)wbPart.GetPartById(relId);
        var shared = wbPart.SharedStringTablePart?.SharedStringTable;
        var rows = new List<IReadOnlyList<string>>();
        foreach (var row in wsPart.Worksheet.Descendants<Row>())
        {
            var cells = new List<string>();
            // Cells are taken in element order without reading their references, so a list holds
            // only the cells present in that row.
            foreach (var cell in row.Elements<Cell>())
                cells.Add(GetCellText(cell, shared));
            rows.Add(cells);
        }

        // The result also carries the total sheet count and the first sheet's name, or "Hoja1"
        // when the name is absent.
        return new XlsxSheetReadResult(rows, sheetsList.Count, first.Name?.Value ?? "Hoja1");
    }

    private static string GetCellText(Cell cell, SharedStringTable? shared)
    {
        // Inline-string cells (what the app's own writers produce) keep their text in <is>, not <v>.
        if (cell.DataType?.Value == CellValues.InlineString)
            return cell.InlineString?.InnerText ?? "";
        var raw = cell.CellValue?.InnerText ?? "";
        // For shared-string cells, <v> holds an index into the shared string table. If the index
        // doesn't parse, the table is missing or the index is out of range, the raw <v> text is
        // returned instead.
        if (cell.DataType?.Value == CellValues.SharedString && int.TryParse(raw, out var idx) && shared is not null)
        {
            if (idx >= 0 && idx < shared.Count())
                return shared.ElementAt(idx).InnerText ?? "";
        }
        return raw;
    }
}
