/*
 * Renders a ModulePdfDocument to PDF bytes with QuestPDF. Each section gets its own landscape A4
 * page set with a shared branded header, a footer carrying the section title and page count, and a
 * table of one equal-width column per header. Summary cards appear only above the first section.
 * The license setup runs before the document is built.
 */
using System;
using System.Linq;
using Galnovex.Application.Abstractions;
using Galnovex.Application.Exports;
using QuestPDF.Fluent;
using QuestPDF.Helpers;

namespace Galnovex.Infrastructure.Reporting;

public sealed class ModuleTablePdfRenderer : IModuleTablePdfRenderer
{
    public byte[] Render(ModulePdfDocument document)
    {
        GalnovexDocumentTheme.EnsureLicense();
        // Computed once so every page shows the same stamp. It uses local time, and the month
        // abbreviation follows the current culture.
        var generated = DateTime.Now.ToString("dd MMM yyyy HH:mm");

        return Document.Create(container =>
        {
            foreach (var section in document.Sections)
            {
                // Each section starts on a new page, and its table flows onto as many further
                // pages as it needs under the same header and footer.
                container.Page(page =>
                {
                    page.Size(PageSizes.A4.Landscape());
                    page.Margin(14);
                    page.DefaultTextStyle(x => x.FontSize(9).FontColor(GalnovexDocumentTheme.Ink).FontFamily("Segoe UI"));

                    page.Header().Column(col =>
                    {
                        col.Item().Text("GALNOVEX365").FontSize(10).Bold().FontColor(GalnovexDocumentTheme.Brand);
                        col.Item().Text(document.Title).FontSize(14).SemiBold();
                        col.Item().Text(document.Subtitle).FontSize(8).FontColor(GalnovexDocumentTheme.Muted);
                        col.Item().Text("Generado: " + generated).FontSize(8).FontColor(GalnovexDocumentTheme.Muted);
                        col.Item().PaddingTop(4).LineHorizontal(1).LineColor(GalnovexDocumentTheme.Brand);
                    });

                    page.Footer().AlignRight().Text(t =>
                    {
                        t.Span(section.Title + " · ").FontColor(GalnovexDocumentTheme.Muted);
                        // These counters run across the whole document, so a section's pages do
                        // not restart at 1.
                        t.CurrentPageNumber();
                        t.Span(" / ");
                        t.TotalPages();
                    });

                    page.Content().Column(col =>
                    {
                        // This is a reference comparison with the first section. It is only
                        // evaluated inside the loop, so Sections is non-empty when it runs.
                        if (document.Summary.Count > 0 && section == document.Sections[0])
                        {
                            col.Item().PaddingBottom(8).Row(row =>
                            {
                                // Only the first four summary lines are shown, each as an
                                // equal-width bordered card. Any further lines are dropped.
                                foreach (var line in document.Summary.Take(4))
                                {
                                    row.RelativeItem().Border(0.5f).BorderColor(GalnovexDocumentTheme.Line)
                                        .Padding(6).Column(c =>
                                        {
                                            c.Item().Text(line.Label).FontSize(8).FontColor(GalnovexDocumentTheme.Muted);
                                            c.Item().Text(line.Value).SemiBold();
                                        });
                                }
                            });
                        }

                        col.Item().Text(section.Title).FontSize(11).SemiBold().FontColor(GalnovexDocumentTheme.Brand);
                        col.Item().PaddingTop(4).Table(table =>
                        {
                            table.ColumnsDefinition(c =>
                            {
                                // The column count comes from Headers alone. Every column gets the
                                // same relative width.
                                for (var i = 0; i < section.Headers.Count; i++)
                                    c.RelativeColumn();
                            });

                            // A table header is repeated at the top of each page the table spans.
                            table.Header(h =>
                            {
                                foreach (var header in section.Headers)
                                {
                                    h.Cell().Background(GalnovexDocumentTheme.Surface).Padding(4)
                                        .Text(header).SemiBold().FontSize(8).FontColor(GalnovexDocumentTheme.Muted);
                                }
                            });

                            // Cells are placed one after another, so each row must have exactly
                            // Headers.Count values. Otherwise later cells shift into the following
                            // table row.
                            foreach (var row in section.Rows)
                            {
                                foreach (var cell in row)
                                {
                                    table.Cell().BorderBottom(0.5f).BorderColor(GalnovexDocumentTheme.Line)
                                        .Padding(3).Text(cell);
                                }
                            }
                        });
                    });
                });
            }
        }).GeneratePdf();
    }
}
