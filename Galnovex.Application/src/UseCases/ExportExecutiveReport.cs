/*
 * Exports the executive report in one of three formats. It loads the report from the store for the
 * given period, range and comparison flag, creates the folder, and names the file with the
 * suggested name plus the format as extension. It then hands the report to the PDF renderer, the
 * workbook writer or the CSV builder and returns the path.
 */
using Galnovex.Application.Abstractions;
using Galnovex.Application.Exports;

namespace Galnovex.Application.UseCases;

/// <summary>Writes the executive report as PDF, Excel or CSV into a folder and returns the file path.</summary>
public sealed class ExportExecutiveReport
{
    private readonly IExecutiveReportStore _store;
    private readonly IExecutiveReportDocumentRenderer _pdf;
    private readonly IExecutiveReportWorkbookWriter _workbook;

    public ExportExecutiveReport(IExecutiveReportStore store, IExecutiveReportDocumentRenderer pdf, IExecutiveReportWorkbookWriter workbook)
    {
        _store = store;
        _pdf = pdf;
        _workbook = workbook;
    }

    public async Task<string> ExecuteAsync(
        ModuleExportFormat format,
        string directory,
        string period = "month",
        DateOnly? from = null,
        DateOnly? to = null,
        bool compare = false,
        CancellationToken ct = default)
    {
        var report = await _store.LoadAsync(period, from, to, compare, ct).ConfigureAwait(false);
        Directory.CreateDirectory(directory);
        // The extension is the lowercased enum name; for example, ModuleExportFormat.Xlsx becomes
        // "xlsx".
        var path = Path.Combine(directory, ExecutiveReportExport.SuggestedFileName(report, format.ToString().ToLowerInvariant()));
        switch (format)
        {
            case ModuleExportFormat.Pdf:
                await File.WriteAllBytesAsync(path, _pdf.RenderPdf(report), ct).ConfigureAwait(false);
                break;
            case ModuleExportFormat.Xlsx:
                // The workbook writer takes the path and writes the file itself, synchronously and
                // without the cancellation token.
                _workbook.Write(path, report);
                break;
            // Every format other than Pdf and Xlsx falls through to CSV text.
            default:
                await File.WriteAllTextAsync(path, ExecutiveReportExport.BuildCsv(report), ct).ConfigureAwait(false);
                break;
        }

        return path;
    }
}
