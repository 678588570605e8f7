/*
 * Renders a titled metrics report as PDF bytes with QuestPDF: an A4 page with a numbered footer, a
 * title block and a list of label/value rows under a fixed heading. Labels that start with two
 * dashes act as section headings inside that list.
 */
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace Galnovex.Infrastructure.Documents
{
    public class PdfMetricsReportBuilder
    {
        public byte[] Build(string title, string subtitle1, string subtitle2, List<(string Label, string Value)> metrics)
        {
            var document = Document.Create(container =>
            {
                container.Page(page =>
                {
                    page.Size(PageSizes.A4);
                    page.Margin(40);
                    page.DefaultTextStyle(x => x.FontSize(10));

                    page.Footer().AlignCenter().Text(x =>
                    {
                        x.Span("Página ");
                        x.CurrentPageNumber();
                    });

                    page.Content().Column(col =>
                    {
                        col.Spacing(20);
                        // A null title falls back to a default, and null subtitles render as empty
                        // lines.
                        col.Item().Text(title ?? "Reporte Galnovex365").Bold().FontSize(22);
                        col.Item().Text(subtitle1 ?? "").FontSize(14);
                        col.Item().Text(subtitle2 ?? "").FontSize(12).Italic();
                        col.Item().PaddingVertical(10).LineHorizontal(1);

                        var totalsSection = col.Item().PaddingVertical(20);
                        totalsSection.Column(c =>
                        {
                            c.Item().Text("Métricas Financieras Globales").Bold().FontSize(16);
                            // This item holds only padding and adds space between the heading and
                            // the first row.
                            c.Item().PaddingTop(10);
                            foreach (var m in metrics)
                            {
                                // A label such as --Ingresos-- becomes the bold heading Ingresos,
                                // because Trim removes dashes from both ends. The Value of a
                                // heading entry is not shown.
                                if (m.Label.StartsWith("--"))
                                {
                                    c.Item().PaddingTop(5).Text(m.Label.Trim('-')).Bold().FontSize(12);
                                }
                                else
                                {
                                    // Two equal-width columns: the label on the left and the value
                                    // right-aligned.
                                    c.Item().PaddingTop(3).Row(row =>
                                    {
                                        row.RelativeItem().Text(m.Label);
                                        row.RelativeItem().AlignRight().Text(m.Value);
                                    });
                                }
                            }
                        });
                    });
                });
            });

            return document.GeneratePdf();
        }
    }
}
