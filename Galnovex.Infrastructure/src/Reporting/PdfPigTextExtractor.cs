using System.Text;
using Galnovex.Application.Abstractions;
using UglyToad.PdfPig;
using UglyToad.PdfPig.DocumentLayoutAnalysis.TextExtractor;

namespace Galnovex.Infrastructure.Reporting;

public sealed class PdfPigTextExtractor : IPdfTextExtractor
{
    /// <summary>
    /// Returns each page's text, one line per text line, followed by a line break, pages in document
    /// order; the stream is not disposed here.
    /// </summary>
    public string ExtractText(Stream pdfStream)
    {
        using var document = PdfDocument.Open(pdfStream);
        var sb = new StringBuilder();
        // page.Text runs every line of a page together; the content-order extractor keeps line
        // breaks, which the importers read one statement line at a time.
        foreach (var page in document.GetPages())
            sb.AppendLine(ContentOrderTextExtractor.GetText(page));
        return sb.ToString();
    }
}
