/*
 * Exports a module's list data in a chosen format. It normalises the module id and accepts only
 * capital or a debt key, rejecting anything else before loading. It loads the module model from
 * the list store, picks a file name, then builds the content with either CapitalModuleExport or
 * DebtsModuleExport. The content goes through the PDF renderer, the workbook writer or a CSV
 * string. It returns the written path.
 */
using Galnovex.Application.Abstractions;
using Galnovex.Application.Exports;
using Galnovex.Application.Localization;

namespace Galnovex.Application.UseCases;

/// <summary>
/// Writes a module's data as CSV, Excel or PDF into a folder and returns the file path. The modules with an
/// export are capital and debts (also read as liabilities).
/// </summary>
public sealed class ExportModuleReport
{
    private readonly IModuleListStore _store;
    private readonly IModuleTablePdfRenderer _pdf;
    private readonly IModuleWorkbookWriter _workbook;

    public ExportModuleReport(IModuleListStore store, IModuleTablePdfRenderer pdf, IModuleWorkbookWriter workbook)
    {
        _store = store;
        _pdf = pdf;
        _workbook = workbook;
    }

    public async Task<string> ExecuteAsync(string moduleId, ModuleExportFormat format, string directory, CancellationToken ct = default)
    {
        // A null id becomes empty, and the rest is trimmed and lowercased; for example, " Capital
        // " becomes "capital".
        var key = (moduleId ?? "").Trim().ToLowerInvariant();
        var capital = key is "capital";
        // The only accepted keys are capital, debts, liabilities and pasivos. Any other key throws
        // here, before the store is read.
        if (!capital && key is not ("debts" or "liabilities" or "pasivos"))
            throw new InvalidOperationException(GalnovexLocale.T("export.moduleUnsupported", "Este módulo no tiene exportación."));

        var model = await _store.LoadAsync(key, ct).ConfigureAwait(false);
        // "debts" gets the debts file name, while "liabilities" and "pasivos" get the liabilities
        // CSV name, even for PDF or Excel output.
        var name = capital ? CapitalModuleExport.SuggestedFileName()
            : key == "debts" ? DebtsModuleExport.SuggestedFileName()
            : LiabilitiesCsvExport.SuggestedFileName();
        Directory.CreateDirectory(directory);
        // The extension is the lowercased format name, appended after the suggested name.
        var path = Path.Combine(directory, name + "." + format.ToString().ToLowerInvariant());
        switch (format)
        {
            case ModuleExportFormat.Pdf:
                // For every non-capital key, the PDF, workbook and CSV content come from
                // DebtsModuleExport. The debt keys differ only in file name.
                var document = capital ? CapitalModuleExport.BuildPdfDocument(model) : DebtsModuleExport.BuildPdfDocument(model);
                await File.WriteAllBytesAsync(path, _pdf.Render(document), ct).ConfigureAwait(false);
                break;
            case ModuleExportFormat.Xlsx:
                // The workbook writer receives prebuilt sheets and writes the file synchronously,
                // without the cancellation token.
                _workbook.Write(path, capital ? CapitalModuleExport.BuildWorkbookSheets(model) : DebtsModuleExport.BuildWorkbookSheets(model));
                break;
            default:
                var csv = capital ? CapitalModuleExport.BuildFundsCsv(model.CapitalFundCards) : DebtsModuleExport.BuildCsv(model.DebtRows);
                await File.WriteAllTextAsync(path, csv, ct).ConfigureAwait(false);
                break;
        }

        return path;
    }
}
