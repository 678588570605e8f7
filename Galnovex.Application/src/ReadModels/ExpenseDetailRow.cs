/*
 * Holds one expense as init-only display fields. Text defaults such as "Único", "USD" and
 * "General" mean an unset field is never null.
 */
namespace Galnovex.Application.ReadModels;

public sealed class ExpenseDetailRow
{
    public long Id { get; init; }
    public string Concepto { get; init; } = "";
    public string Categoria { get; init; } = "";
    public string CategoriaKey { get; init; } = "";
    public decimal Amount { get; init; }
    public string Frecuencia { get; init; } = "Único";
    public bool IsRecurring { get; init; }
    public string Fecha { get; init; } = "";
    /// <summary>
    /// DueDate is nullable, and Fecha is separate text that is not derived from it.
    /// </summary>
    public DateOnly? DueDate { get; init; }
    public string Moneda { get; init; } = "USD";
    public string Estado { get; init; } = "";
    public string EstadoKey { get; init; } = "";
    public bool IsLate { get; init; }
    public string Proyecto { get; init; } = "General";
}
