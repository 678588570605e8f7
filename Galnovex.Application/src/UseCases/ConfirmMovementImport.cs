/*
 * Writes the reviewed import rows through the financial engine. Incomes are registered against one
 * default income source, and expenses as paid, one-time, necessary entries. A single recalculation
 * follows if anything was inserted. Excluded, duplicate or invalid rows are skipped, and a failing
 * row is recorded as an error and skipped without stopping the rest.
 */
using Galnovex.Application.ReadModels;
using Galnovex.Domain.Finance;

namespace Galnovex.Application.UseCases;

/// <summary>
/// Guarda filas revisadas del importador (ingresos y gastos).
/// </summary>
public sealed class ConfirmMovementImport
{
    private readonly IFinancialEngine _engine;

    public ConfirmMovementImport(IFinancialEngine engine)
        => _engine = engine;

    public async Task<MovementImportCommitResult> ExecuteAsync(
        long userId,
        IReadOnlyList<MovementImportDraftRow> rows,
        long? defaultIncomeSourceId,
        CancellationToken ct = default)
    {
        var errors = new List<string>();
        int incomes = 0;
        int expenses = 0;
        int skipped = 0;

        // This check runs before any write. If at least one income row would be saved and no
        // positive default source exists, nothing is imported and every row is reported as
        // skipped.
        if (defaultIncomeSourceId is null or <= 0 &&
            rows.Any(r => r.Include && !r.IsDuplicate && r.Kind == MovementImportKind.Income && r.IsValid))
        {
            return new MovementImportCommitResult
            {
                Errors = ["No hay una fuente de ingreso por defecto. Crea una fuente en Ingresos antes de importar."],
                Skipped = rows.Count,
            };
        }

        foreach (MovementImportDraftRow row in rows)
        {
            if (!row.Include || row.IsDuplicate || !row.IsValid)
            {
                skipped++;
                continue;
            }

            try
            {
                if (row.Kind == MovementImportKind.Income)
                {
                    // The null-forgiving reads of amount, date and source rely on IsValid and on
                    // the check above. A blank currency defaults to "COP"; otherwise it is trimmed
                    // and upper-cased.
                    await _engine.RegisterIncomeAsync(
                        userId,
                        new IncomeWriteData(
                            row.Amount!.Value,
                            row.Description.Trim(),
                            row.Date!.Value,
                            defaultIncomeSourceId!.Value,
                            string.IsNullOrWhiteSpace(row.Currency) ? "COP" : row.Currency.Trim().ToUpperInvariant(),
                            false,
                            null,
                            null,
                            null),
                        ct).ConfigureAwait(false);
                    incomes++;
                    continue;
                }

                if (row.Kind == MovementImportKind.Expense)
                {
                    // Without a category hint the category is "other". With a hint, the hint goes
                    // in its own field and the category is left null.
                    await _engine.RegisterExpenseAsync(
                        userId,
                        new ExpenseWriteData(
                            row.Amount!.Value,
                            row.Description.Trim(),
                            row.Date!.Value,
                            "paid",
                            true,
                            "one_time",
                            string.IsNullOrWhiteSpace(row.Currency) ? "COP" : row.Currency.Trim().ToUpperInvariant(),
                            "necessary",
                            string.IsNullOrWhiteSpace(row.CategoryHint) ? "other" : null,
                            row.CategoryHint,
                            false,
                            null,
                            null,
                            null,
                            null,
                            null,
                            null,
                            null,
                            null,
                            null,
                            null,
                            "medium",
                            "Importado desde archivo",
                            null),
                        ct).ConfigureAwait(false);
                    expenses++;
                    continue;
                }

                // Rows whose kind is neither income nor expense are counted as skipped.
                skipped++;
            }
            catch (Exception ex)
            {
                // The message is prefixed with the row's Index, e.g. "Fila 7: ...", and the row
                // counts as skipped.
                errors.Add($"Fila {row.Index}: {ex.Message}");
                skipped++;
            }
        }

        // A failed recalculation is reported as an error but leaves the inserted rows and their
        // counts in place.
        if (incomes + expenses > 0)
        {
            try
            {
                await _engine.RecalculateAsync(userId, ct).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                errors.Add("Recálculo: " + ex.Message);
            }
        }

        return new MovementImportCommitResult
        {
            InsertedIncomes = incomes,
            InsertedExpenses = expenses,
            Skipped = skipped,
            Errors = errors,
        };
    }
}
