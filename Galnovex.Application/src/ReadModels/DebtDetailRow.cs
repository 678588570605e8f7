/*
 * Carries one debt's display data as init-only properties: amounts, installment counts, next
 * payment, late flag and state. Nothing is computed here, and text fields default to "", "—" or
 * "USD", so a partly filled row never holds null text.
 */
using Galnovex.Application.ReadModels;

namespace Galnovex.Application.ReadModels;

public sealed class DebtDetailRow
{
    public long Id { get; init; }
    public string Acreedor { get; init; } = "";
    public decimal Principal { get; init; }
    public decimal Paid { get; init; }
    public decimal Remaining { get; init; }
    public string Notes { get; init; } = "";
    public string Cuotas { get; init; } = "—";
    /// <summary>
    /// The installment counts are nullable, so a debt can leave them unset while Cuotas keeps its
    /// "—" default.
    /// </summary>
    public int? InstallmentsPaid { get; init; }
    public int? InstallmentsTotal { get; init; }
    public int? InstallmentsLeft { get; init; }
    public double Progress { get; init; }
    public decimal NextAmount { get; init; }
    public DateOnly? NextPaymentDate { get; init; }
    public string NextPayment { get; init; } = "—";
    public bool IsLate { get; init; }
    public double InterestRate { get; init; }
    public string Estado { get; init; } = "";
    public string EstadoKey { get; init; } = "";
    public string Currency { get; init; } = "USD";
    public string Priority { get; init; } = "";
    public DateOnly? StartDate { get; init; }
    public DateOnly? DueDate { get; init; }
    public long? CapitalFundId { get; init; }
}
