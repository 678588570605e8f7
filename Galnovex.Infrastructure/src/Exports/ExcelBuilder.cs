/*
 * Builds an in-memory .xlsx workbook with one sheet named Datos, a header row and one row per data
 * list, storing every value as a plain string cell.
 */
using System.IO;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace Galnovex.Infrastructure.Exports
{
    public static class ExcelBuilder
    {
        public static byte[] Build(List<string> headers, List<List<string>> rows)
        {
            using var stream = new MemoryStream();
            using (SpreadsheetDocument doc = SpreadsheetDocument.Create(stream, SpreadsheetDocumentType.Workbook))
            {
                WorkbookPart workbookPart = doc.AddWorkbookPart();
                workbookPart.Workbook = new Workbook(new Sheets());

                WorksheetPart worksheetPart = workbookPart.AddNewPart<WorksheetPart>();
                SheetData sheetData = new SheetData();
                worksheetPart.Worksheet = new Worksheet(sheetData);

                // The sheet entry links to the worksheet part by its relationship id; this entry
                // is what makes the worksheet appear as a sheet in the workbook.
                Sheet sheet = new Sheet() { Id = workbookPart.GetIdOfPart(worksheetPart), SheetId = 1, Name = "Datos" };
                doc.WorkbookPart.Workbook.GetFirstChild<Sheets>().Append(sheet);

                // Header
                Row headerRow = new Row();
                foreach (var header in headers)
                {
                    headerRow.Append(new Cell() { CellValue = new CellValue(header), DataType = CellValues.String });
                }
                sheetData.Append(headerRow);

                // Rows
                foreach (var rowData in rows)
                {
                    Row row = new Row();
                    foreach (var cellData in rowData)
                    {
                        // Cells carry no column references, so each row's values fill columns left
                        // to right. Numbers are stored as text too.
                        row.Append(new Cell() { CellValue = new CellValue(cellData ?? ""), DataType = CellValues.String });
                    }
                    sheetData.Append(row);
                }
            }

            // Disposing the document at the end of the inner block writes the package into the
            // stream; reading the stream before that point would return an incomplete file.
            return stream.ToArray();
        }
    }
}
