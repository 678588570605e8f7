/*
 * Writes a single-sheet .xlsx file from a header list and a sequence of value rows. Write creates
 * one worksheet part and registers it as sheet 1. It then appends the header row and each data row
 * through MakeRow, which turns every value into a typed cell addressed by ColumnName. The workbook
 * is saved before the using declaration disposes the document.
 */
using System.Globalization;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace Galnovex.Infrastructure.Reporting;

public static class MovementXlsxWriter
{
    public static void Write(string path, string sheetName, IReadOnlyList<string> headers, IEnumerable<object[]> rows)
    {
        using var document = SpreadsheetDocument.Create(path, SpreadsheetDocumentType.Workbook);
        var wbPart = document.AddWorkbookPart();
        wbPart.Workbook = new Workbook();
        var wsPart = wbPart.AddNewPart<WorksheetPart>();
        var sheetData = new SheetData();
        wsPart.Worksheet = new Worksheet(sheetData);
        var sheets = wbPart.Workbook.AppendChild(new Sheets());
        var sheet = new Sheet
        {
            Id = wbPart.GetIdOfPart(wsPart),
            SheetId = 1,
            Name = sheetName.Length <= 31 ? sheetName : sheetName[..31]
        };
        sheets.Append(sheet);

        sheetData.AppendChild(MakeRow(1, headers.Cast<object>().ToArray()));
        // Row 1 holds the headers, so data starts at row 2. The rows are enumerated once, in
        // order.
        uint rowIndex = 2;
        foreach (var values in rows)
            sheetData.AppendChild(MakeRow(rowIndex++, values));
        wbPart.Workbook.Save();
    }

    private static Row MakeRow(uint index, IReadOnlyList<object> cells)
    {
        var row = new Row { RowIndex = index };
        for (var i = 0; i < cells.Count; i++)
        {
            var value = cells[i];
            var cellRef = ColumnName(i) + index;
            // Numbers use the invariant culture, so the decimal separator is a period whatever the
            // current culture. Other values, null included, become inline strings.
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
            // Index 0 gives "A" and 25 gives "Z". Index 26 gives "AA", because i becomes 26 / 26 -
            // 1 = 0, which maps to 'A' again.
            name = (char)('A' + i % 26) + name;
            i = i / 26 - 1;
        } while (i >= 0);
        return name;
    }
}
