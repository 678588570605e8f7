/*
 * Declares two positional records that only carry debt repayment data: one for a single
 * installment slot, and one pairing before and after values for a payment applied to a debt.
 */
using System;
using System.Collections.Generic;

namespace Galnovex.Domain.Finance;

/// <summary>
/// DueDate may be null, so a slot can exist without a date.
/// </summary>
public sealed record DebtInstallmentSlot(
    int Number,
    DateOnly? DueDate,
    decimal ExpectedAmount,
    string Status);

/// <summary>
/// Total, left and next-date values are nullable, so callers must handle an absent schedule.
/// </summary>
public sealed record DebtPaymentApplied(
    decimal AmountApplied,
    decimal RemainingBefore,
    decimal RemainingAfter,
    decimal PaidBefore,
    decimal PaidAfter,
    double ProgressPercent,
    int InstallmentsPaidBefore,
    int InstallmentsPaidAfter,
    int? InstallmentsTotal,
    int? InstallmentsLeft,
    string StatusAfter,
    DateOnly? NextInstallmentDateAfter,
    bool IsPartial,
    IReadOnlyList<int> InstallmentNumbers,
    string Description);
