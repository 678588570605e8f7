/*
 * Carries a debt payment form's data as init-only objects. The form holds a debt's amounts,
 * instalment counts and next date, a funding fund, a list of payable instalments and a list of
 * past payments. Money is decimal and dates are DateOnly. No value here is derived from another,
 * so progress, counts and balances are only as consistent as the builder makes them.
 */
namespace Galnovex.Application.ReadModels;

/// <summary>Debt payment form: balances, instalment plan, suggested amount, funding fund and past payments.</summary>
public sealed class DebtPaymentFormReadModel
{
    public long DebtId { get; init; }
    public string Creditor { get; init; } = "";
    public string Notes { get; init; } = "";
    /// <summary>
    /// Defaults to the ISO 4217 code COP.
    /// </summary>
    public string Currency { get; init; } = "COP";
    public decimal Principal { get; init; }
    public decimal RemainingBalance { get; init; }
    public decimal PaidAmount { get; init; }
    public decimal Installment { get; init; }
    /// <summary>
    /// A double, while the amounts it relates to are decimal.
    /// </summary>
    public double ProgressPercent { get; init; }
    public int InstallmentsPaid { get; init; }
    /// <summary>
    /// InstallmentsTotal and InstallmentsLeft are nullable, while InstallmentsPaid is an int that
    /// defaults to 0.
    /// </summary>
    public int? InstallmentsTotal { get; init; }
    public int? InstallmentsLeft { get; init; }
    public string Status { get; init; } = "active";
    public DateOnly? NextInstallmentDate { get; init; }
    public decimal SuggestedAmount { get; init; }
    /// <summary>
    /// CapitalFundId and CapitalFundName are both nullable and set separately.
    /// </summary>
    public long? CapitalFundId { get; init; }
    public string? CapitalFundName { get; init; }
    public IReadOnlyList<DebtInstallmentOptionVm> Installments { get; init; } = [];
    public IReadOnlyList<DebtPaymentHistoryItemVm> PaymentHistory { get; init; } = [];
}

/// <summary>Instalment that can be paid; StatusKey is "inst_paid" or "inst_pending".</summary>
public sealed class DebtInstallmentOptionVm
{
    public int Number { get; init; }
    public DateOnly? DueDate { get; init; }
    public decimal SuggestedAmount { get; init; }
    /// <summary>
    /// Defaults to "inst_pending", so an option built without a status reads as unpaid.
    /// </summary>
    public string StatusKey { get; init; } = "inst_pending";
}

/// <summary>Payment already made on the debt.</summary>
public sealed class DebtPaymentHistoryItemVm
{
    public long MovementId { get; init; }
    public decimal Amount { get; init; }
    public string AmountLabel { get; init; } = "";
    /// <summary>
    /// Not nullable, so an unset PaidAt is DateOnly.MinValue, and PaidAtLabel must be filled in
    /// separately.
    /// </summary>
    public DateOnly PaidAt { get; init; }
    public string PaidAtLabel { get; init; } = "";
    public string Description { get; init; } = "";
    public bool IsPartial { get; init; }
}
