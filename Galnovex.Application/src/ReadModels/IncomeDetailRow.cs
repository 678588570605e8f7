/*
 * Holds one income entry as init-only display fields. Its only logic is Tipo, which picks a label
 * from IsRecurring.
 */
using Galnovex.Application.ReadModels;

namespace Galnovex.Application.ReadModels;

public sealed class IncomeDetailRow
{
    public long Id { get; init; }
    public string Fuente { get; init; } = "";
    public string FuenteId { get; init; } = "";
    public string FuenteColor { get; init; } = "#94A3B8";
    public string FuenteIcon { get; init; } = "wallet";
    public decimal Amount { get; init; }
    public string Descripcion { get; init; } = "";
    public string Moneda { get; init; } = "USD";
    public bool IsRecurring { get; init; }
    public string Fecha { get; init; } = "";
    public string Hora { get; init; } = "";
    public string Categoria { get; init; } = "";
    public string Metodo { get; init; } = "—";
    public string Estado { get; init; } = "Recibido";
    public string EstadoKey { get; init; } = "";
    public string Concepto { get; init; } = "";
    public string KindKey { get; init; } = "other";
    public string Kind { get; init; } = "";
    public string Frecuencia { get; init; } = "Único";
    public DateOnly? DueDate { get; init; }
    public bool IsLate { get; init; }

    /// <summary>
    /// Tipo is computed on each read from IsRecurring alone. It can disagree with Frecuencia, which
    /// is set on its own and keeps its "Único" default even when IsRecurring is true.
    /// </summary>
    public string Tipo => IsRecurring ? "Recurrente" : "Único";
}
