namespace Galnovex.Application.Abstractions;

/// <summary>Extracts the text of a PDF document.</summary>
public interface IPdfTextExtractor
{
    string ExtractText(Stream pdfStream);
}
