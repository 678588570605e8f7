/*
 * Renders tabular data as a landscape A4 PDF with QuestPDF, with the title as page header, a table
 * with one equal-width column per header and a numbered footer. Title maps the report type
 * constants to Spanish report titles.
 */
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace Galnovex.Infrastructure.Exports
{
    public static class PdfReportBuilder
    {
        public const int Generic = 0;
        public const int Invoices = 1;
        public const int Expense = 2;

        public static byte[] Build(string title, List<string> headers, List<List<string>> rows, int type)
        {
            var document = Document.Create(container =>
            {
                container.Page(page =>
                {
                    page.Size(PageSizes.A4.Landscape());
                    page.Margin(30);
                    page.DefaultTextStyle(x => x.FontSize(7));

                    page.Header().Text(title).Bold().FontSize(14);

                    // Table cells are placed in order and wrap to a new row after headers.Count
                    // cells. A row with more or fewer cells than headers therefore shifts every
                    // following cell.
                    page.Content().PaddingVertical(10).Table(table =>
                    {
                        table.ColumnsDefinition(columns =>
                        {
                            foreach (var h in headers)
                            {
                                columns.RelativeColumn();
                            }
                        });

                        // The header row is repeated at the top of each page the table spans.
                        table.Header(header =>
                        {
                            foreach (var h in headers)
                            {
                                header.Cell().Background(Colors.Grey.Lighten2).BorderBottom(1).BorderColor(Colors.Black).Padding(5).Text(h).Bold();
                            }
                        });

                        foreach (var row in rows)
                        {
                            foreach (var cell in row)
                            {
                                // Null cells render as empty text.
                                table.Cell().BorderBottom(1).BorderColor(Colors.Grey.Lighten2).Padding(5).Text(cell ?? "");
                            }
                        }
                    });

                    page.Footer().AlignCenter().Text(x =>
                    {
                        x.Span("Página ");
                        x.CurrentPageNumber();
                    });
                });
            });

            return document.GeneratePdf();
        }

        /// <summary>
        /// Any value other than Invoices or Expense, including Generic, gives the general title.
        /// </summary>
        public static string Title(int type) => type switch
        {
            Invoices => "Reporte de Facturas Emitidas/Recibidas",
            Expense => "Reporte de Gastos Mensuales",
            _ => "Reporte General Galnovex365"
        };
    }
}
