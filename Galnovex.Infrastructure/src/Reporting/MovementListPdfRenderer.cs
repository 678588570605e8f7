/*
 * Builds a landscape A4 PDF that lists income or expense movements as a six-column table and
 * returns the file as bytes. The two public methods differ only in the kind label they pass to the
 * shared Render method. Render sets up the license, the page style and a branded header with the
 * title and subtitle. It then adds a footer with the kind, the movement count and page numbering,
 * and writes one table row per line.
 */
using Galnovex.Application.Abstractions;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace Galnovex.Infrastructure.Reporting;

public sealed class MovementListPdfRenderer : IMovementListPdfRenderer
{
    public byte[] RenderIncomesPdf(string title, string subtitle, IReadOnlyList<MovementExportLine> lines)
        => Render(title, subtitle, "Ingresos", lines);

    public byte[] RenderExpensesPdf(string title, string subtitle, IReadOnlyList<MovementExportLine> lines)
        => Render(title, subtitle, "Gastos", lines);

    private static byte[] Render(string title, string subtitle, string kind, IReadOnlyList<MovementExportLine> lines)
    {
        // Runs on every call before Document.Create, so the theme's license setup always comes
        // before any document is generated.
        GalnovexDocumentTheme.EnsureLicense();

        return Document.Create(container =>
        {
            container.Page(page =>
            {
                page.Size(PageSizes.A4.Landscape());
                page.Margin(14, Unit.Millimetre);
                page.DefaultTextStyle(x => x.FontSize(9).FontColor(GalnovexDocumentTheme.Ink).FontFamily("Segoe UI"));

                page.Header().Column(col =>
                {
                    col.Item().Text("GALNOVEX365").FontSize(10).Bold().FontColor(GalnovexDocumentTheme.Brand);
                    col.Item().Text(title).FontSize(14).SemiBold();
                    col.Item().Text(subtitle).FontSize(8).FontColor(GalnovexDocumentTheme.Muted);
                    col.Item().PaddingTop(4).LineHorizontal(1).LineColor(GalnovexDocumentTheme.Brand);
                });

                page.Footer().AlignRight().Text(t =>
                {
                    // With 12 lines and kind "Gastos", the first of three pages shows "Gastos · 12
                    // movimiento(s) · 1 / 3". An empty list still renders the header row and shows
                    // a count of 0.
                    t.Span($"{kind} · {lines.Count} movimiento(s) · ").FontColor(GalnovexDocumentTheme.Muted);
                    t.CurrentPageNumber();
                    t.Span(" / ");
                    t.TotalPages();
                });

                page.Content().PaddingTop(8).Table(table =>
                {
                    // Constant columns get fixed widths, and the relative columns split the
                    // remaining width 3:2:1.2. The order must match the six captions and the six
                    // cells added per line.
                    table.ColumnsDefinition(c =>
                    {
                        c.ConstantColumn(70);
                        c.RelativeColumn(3);
                        c.RelativeColumn(2);
                        c.ConstantColumn(80);
                        c.ConstantColumn(50);
                        c.RelativeColumn(1.2f);
                    });

                    table.Header(h =>
                    {
                        foreach (var caption in new[] { "Fecha", "Descripción", "Categoría", "Monto", "Moneda", "Extra" })
                            h.Cell().Background(GalnovexDocumentTheme.Surface).Padding(4).Text(caption).SemiBold().FontSize(8).FontColor(GalnovexDocumentTheme.Muted);
                    });

                    // Each line adds exactly six cells, and the table fills them left to right, so
                    // each line becomes one row.
                    foreach (var line in lines)
                    {
                        table.Cell().BorderBottom(0.5f).BorderColor(GalnovexDocumentTheme.Line).Padding(3).Text(line.Fecha);
                        table.Cell().BorderBottom(0.5f).BorderColor(GalnovexDocumentTheme.Line).Padding(3).Text(line.Descripcion);
                        table.Cell().BorderBottom(0.5f).BorderColor(GalnovexDocumentTheme.Line).Padding(3).Text(line.Categoria);
                        // Only the amount is right-aligned, so the figures line up along their
                        // right edge.
                        table.Cell().BorderBottom(0.5f).BorderColor(GalnovexDocumentTheme.Line).Padding(3).AlignRight().Text(line.Monto);
                        table.Cell().BorderBottom(0.5f).BorderColor(GalnovexDocumentTheme.Line).Padding(3).Text(line.Moneda);
                        table.Cell().BorderBottom(0.5f).BorderColor(GalnovexDocumentTheme.Line).Padding(3).Text(line.Extra);
                    }
                });
            });
        }).GeneratePdf();
    }
}
