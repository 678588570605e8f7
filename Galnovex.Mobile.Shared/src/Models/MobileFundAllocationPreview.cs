namespace Galnovex.Mobile.Shared.Models;

/// <summary>
/// Read-only card data for one fund's share; both labels arrive already formatted, and nothing is
/// computed here.
/// </summary>
public sealed class MobileFundAllocationPreview
{
    public long FundId { get; init; }

    public required string Name { get; init; }

    /// <summary>Porcentaje a reservar (misma convención que la bóveda: 0–100).</summary>
    public decimal Percentage { get; init; }

    /// <summary>Texto del porcentaje en la tarjeta (p. ej. 25.00%).</summary>
    public required string PercentLabel { get; init; }

    /// <summary>Monto en moneda base (la reserva en esa divisa).</summary>
    public required string AmountLabel { get; init; }
}
