/*
 * Builds an .xlsx workbook with one worksheet per input sheet, in list order. Write creates each
 * worksheet part, fills it with a header row and data rows through MakeRow, and registers it in
 * the workbook's sheet list. MakeRow stores each value as a number or inline-string cell, and
 * ColumnName gives that cell its A1-style reference.
 */
using System.Globalization;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Galnovex.Application.Abstractions;

namespace Galnovex.Infrastructure.Reporting;

public sealed class ModuleWorkbookWriter : IModuleWorkbookWriter
{
    public void Write(string path, IReadOnlyList<Galnovex.Application.Exports.ModuleWorkbookSheet> sheets)
    {
        using var doc = SpreadsheetDocument.Create(path, SpreadsheetDocumentType.Workbook);
        var wbPart = doc.AddWorkbookPart();
        wbPart.Workbook = new Workbook();
        var sheetsEl = wbPart.Workbook.AppendChild(new Sheets());
        // Sheet ids start at 1 and rise by one for each sheet.
        uint sheetId = 1;
        foreach (var ws in sheets)
        {
            var wsPart = wbPart.AddNewPart<WorksheetPart>();
            var sheetData = new SheetData();
            wsPart.Worksheet = new Worksheet(sheetData);
            uint row = 1;
            // Headers always fill row 1, so data rows start at row 2.
            sheetData.AppendChild(MakeRow(row++, ws.Headers.Cast<object>().ToArray()));
            foreach (var data in ws.Rows)
                sheetData.AppendChild(MakeRow(row++, data));
            sheetsEl.Append(new Sheet
            {
                Id = wbPart.GetIdOfPart(wsPart),
                SheetId = sheetId++,
                Name = ws.Name.Length <= 31 ? ws.Name : ws.Name[..31]
            });
        }
        wbPart.Workbook.Save();
    }

    private static Row MakeRow(uint index, IReadOnlyList<object> cells)
    {
        var row = new Row { RowIndex = index };
        for (var i = 0; i < cells.Count; i++)
        {
            var cellRef = ColumnName(i) + index;
            var value = cells[i];
            // Only these five types become Number cells, written with the invariant culture so
            // 1.5m is stored as "1.5". Other values, null included, become inline text;
            // Convert.ToString turns null into an empty string.
            if (value is decimal or double or float or int or long)
            {
                row.Append(new Cell
                {
                    CellReference = cellRef,
                    DataType = CellValues.Number,
                    CellValue = new CellValue(Convert.ToString(value, CultureInfo.InvariantCulture) ?? "0")
                });
            }
            else
            {
                row.Append(new Cell
                {
                    CellReference = cellRef,
                    DataType = CellValues.InlineString,
                    InlineString = new InlineString { Text = new Text(Convert.ToString(value) ?? "") }
                });
            }
        }
        return row;
    }

    private static string ColumnName(int index)
    {
        var name = "";
        var i = index;
        do
        {
            // For index 27, 27 % 26 gives 'B', then i = 27 / 26 - 1 = 0 gives 'A', so the result
            // is "AB". The -1 makes index 26 "AA" rather than "BA".
            name = (char)('A' + i % 26) + name;
            i = i / 26 - 1;
        } while (i >= 0);
        return name;
    }
}
