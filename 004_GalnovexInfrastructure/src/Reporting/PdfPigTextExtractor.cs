using System.Text;
using Galnovex.Application.Abstractions;
using UglyToad.PdfPig;

namespace Galnovex.Infrastructure.Reporting;

public sealed class PdfPigTextExtractor : IPdfTextExtractor
{
    /// <summary>
    /// Returns each page's text followed by a line break, pages in document order; the stream is
    /// not disposed here.
    /// </summary>
    public string ExtractText(Stream pdfStream)
    {
        using var document = PdfDocument.Open(pdfStream);
        var sb = new StringBuilder();
        foreach (var page in document.GetPages())
            sb.AppendLine(page.Text);
        return sb.ToString();
    }
}
