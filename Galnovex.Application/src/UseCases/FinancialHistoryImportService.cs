using System.Text;
using Galnovex.Application.Import;
using Galnovex.Application.ReadModels;

namespace Galnovex.Application.UseCases;

/// <summary>
/// Turns a prepared financial history table into movements: each column gets a target field, the rows go
/// through the movement importer's preview (parsing, kinds, duplicates) and confirmed rows are saved by it.
/// </summary>
public sealed class FinancialHistoryImportService
{
    private readonly ParseMovementImport _parse;
    private readonly ConfirmMovementImport _confirm;

    public FinancialHistoryImportService(ParseMovementImport parse, ConfirmMovementImport confirm)
    {
        _parse = parse;
        _confirm = confirm;
    }

    /// <summary>Previews the table with <paramref name="columns"/> giving the field of each column; fund and payment method columns are not read.</summary>
    public async Task<MovementImportPreview> PreviewAsync(FinancialHistoryRawTable table, IReadOnlyList<FinancialHistoryField> columns, CancellationToken ct = default)
    {
        var kept = columns.Select((field, index) => (Header: HeaderFor(field), index)).Where(c => c.Header is not null).ToList();
        var csv = new StringBuilder(string.Join(',', kept.Select(c => c.Header))).Append('\n');
        foreach (var row in table.Rows)
            csv.Append(string.Join(',', kept.Select(c => Quote(c.index < row.Count ? row[c.index] : "")))).Append('\n');

        using var stream = new MemoryStream(Encoding.UTF8.GetBytes(csv.ToString()));
        return await _parse.ExecuteAsync(Path.ChangeExtension(table.SourceFileName, ".csv"), stream, null, ct).ConfigureAwait(false);
    }

    /// <summary>Saves the reviewed rows; incomes need <paramref name="defaultIncomeSourceId"/>.</summary>
    public Task<MovementImportCommitResult> ImportAsync(long userId, IReadOnlyList<MovementImportDraftRow> rows, long? defaultIncomeSourceId, CancellationToken ct = default)
        => _confirm.ExecuteAsync(userId, rows, defaultIncomeSourceId, ct);

    private static string? HeaderFor(FinancialHistoryField field) => field switch
    {
        FinancialHistoryField.Date => "fecha",
        FinancialHistoryField.Description => "descripcion",
        FinancialHistoryField.Amount => "monto",
        FinancialHistoryField.Kind => "tipo",
        FinancialHistoryField.Category => "categoria",
        FinancialHistoryField.Origin => "fuente",
        FinancialHistoryField.Currency => "moneda",
        _ => null,
    };

    private static string Quote(string? cell)
        => "\"" + (cell ?? "").Replace('\r', ' ').Replace('\n', ' ').Replace("\"", "\"\"") + "\"";
}
