/*
 * Builds a semicolon-separated CSV with every field in double quotes, one line per row, encoded as
 * UTF-8 bytes.
 */
using System.Text;

namespace Galnovex.Infrastructure.Exports
{
    public static class CsvBuilder
    {
        public static byte[] Build(List<string> headers, List<List<string>> rows)
        {
            var sb = new StringBuilder();
            sb.AppendLine(string.Join(";", headers.Select(h => $"\"{h}\"")));

            foreach (var row in rows)
            {
                // Quotes inside cells are doubled, so He said "x" becomes "He said ""x""", and a
                // null cell becomes an empty quoted field.
                sb.AppendLine(string.Join(";", row.Select(c => $"\"{c?.Replace("\"", "\"\"")}\"")));
            }

            // Using utf-8 with BOM so Excel opens it correctly
            var bom = new byte[] { 0xef, 0xbb, 0xbf };
            var content = Encoding.UTF8.GetBytes(sb.ToString());
            return bom.Concat(content).ToArray();
        }
    }
}
