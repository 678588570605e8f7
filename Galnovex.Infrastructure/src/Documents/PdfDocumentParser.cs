/*
 * Extracts the plain text of every page of a PDF with PdfPig and returns a success flag, the text
 * and an error message instead of throwing.
 */
using System.Text;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Content;

namespace Galnovex.Infrastructure.Documents
{
    public class PdfDocumentParser
    {
        public (bool Success, string RawText, string Error) Parse(string filePath)
        {
            try
            {
                if (!File.Exists(filePath)) return (false, string.Empty, "File not found");

                using var document = PdfDocument.Open(filePath);
                var sb = new StringBuilder();

                foreach (var page in document.GetPages())
                {
                    // Each page's text ends with a line break, so text from consecutive pages does
                    // not run together.
                    sb.AppendLine(page.Text);
                }

                return (true, sb.ToString(), string.Empty);
            }
            catch (Exception ex)
            {
                return (false, string.Empty, ex.Message);
            }
        }
    }
}
