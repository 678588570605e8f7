using System.Text;
using Galnovex.Application.Abstractions;
using Galnovex.Application.Import;
using Galnovex.Application.Localization;

namespace Galnovex.Application.UseCases;

/// <summary>
/// Reads a financial history file (Excel .xlsx, or CSV/TXT separated by ';', ',' or tabs) and prepares its
/// table: header found, title, empty and total rows skipped, warnings and tips.
/// </summary>
public sealed class AnalyzeFinancialHistoryFile
{
    private static readonly char[] Separators = [';', ',', '\t'];

    private readonly IXlsxTableReader _xlsx;

    public AnalyzeFinancialHistoryFile(IXlsxTableReader xlsx) => _xlsx = xlsx;

    /// <summary>Throws <see cref="InvalidOperationException"/> with the message to show for any other file type.</summary>
    public async Task<FinancialHistoryParseResult> ExecuteAsync(string filePath, Stream content, CancellationToken ct = default)
    {
        var name = Path.GetFileName(filePath);
        switch (Path.GetExtension(filePath).ToLowerInvariant())
        {
            case ".xlsx":
                var sheet = _xlsx.ReadFirstSheet(content);
                return FinancialHistoryTableNormalizer.Normalize(name, sheet.Rows, sheet.SheetCount, sheet.FirstSheetName);
            case ".csv" or ".txt":
                using (var reader = new StreamReader(content, Encoding.UTF8, detectEncodingFromByteOrderMarks: true, leaveOpen: true))
                {
                    var lines = (await reader.ReadToEndAsync(ct).ConfigureAwait(false)).Replace("\r\n", "\n").Split('\n', '\r').ToList();
                    if (lines.Count > 0 && lines[^1].Length == 0)
                        lines.RemoveAt(lines.Count - 1);
                    // The separator is the one used most in the first lines, so a title line above the table does not decide it.
                    var sep = Separators.MaxBy(c => lines.Take(30).Sum(l => l.Count(x => x == c)));
                    var rows = lines.Select(l => (IReadOnlyList<string>)ParseMovementImport.SplitCsvLine(l, sep)).ToList();
                    return FinancialHistoryTableNormalizer.Normalize(name, rows);
                }
            default:
                throw new InvalidOperationException(GalnovexLocale.T("import.unsupportedFormat", "Formato no soportado. Usa Excel (.xlsx) o CSV."));
        }
    }
}
