/*
 * Holds the counts and error messages from committing confirmed import rows, and turns them into a
 * one-line summary.
 */
namespace Galnovex.Application.ReadModels;

/// <summary>Resultado de aplicar filas ya confirmadas en pantalla.</summary>
public sealed class MovementImportCommitResult
{
    public int InsertedIncomes { get; init; }

    public int InsertedExpenses { get; init; }

    public int Skipped { get; init; }

    public IReadOnlyList<string> Errors { get; init; } = [];

    /// <summary>
    /// Only the first five errors are joined, and nothing is appended when Errors is empty; with 3
    /// incomes, 2 expenses and 1 skipped it reads "Importados: 3 ingresos, 2 gastos. Omitidos: 1."
    /// </summary>
    public string Summary =>
        $"Importados: {InsertedIncomes} ingresos, {InsertedExpenses} gastos. Omitidos: {Skipped}." +
        (Errors.Count > 0 ? " Errores: " + string.Join("; ", Errors.Take(5)) : "");
}
