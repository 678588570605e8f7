/*
 * Three immutable records describe a debt payment: the amount and date written in, the outcome
 * once it is applied, and the debt's balance and schedule state.
 */
using System;
using System.Collections.Generic;

namespace Galnovex.Domain.Finance;

/// <summary>
/// InstallmentNumbers and Notes default to null, so a caller may pass only the amount and the date.
/// </summary>
public sealed record DebtPaymentWriteData(
    decimal Amount,
    DateOnly PaidAt,
    IReadOnlyList<int>? InstallmentNumbers = null,
    string? Notes = null);

public sealed record DebtPaymentResult(
    long MovementId,
    long DebtId,
    decimal AmountApplied,
    decimal RemainingBalance,
    decimal PaidAmount,
    double ProgressPercent,
    int InstallmentsPaid,
    int? InstallmentsTotal,
    int? InstallmentsLeft,
    string Status,
    DateOnly? NextInstallmentDate,
    bool IsPartial,
    IReadOnlyList<int> InstallmentNumbers);

/// <summary>
/// Records compare by value, so two states with equal fields are equal.
/// </summary>
public sealed record DebtPaymentState(
    decimal Principal,
    decimal RemainingBalance,
    decimal PaidAmount,
    decimal Installment,
    int? TotalInstallments,
    DateOnly? NextInstallmentDate,
    DateOnly? StartDate,
    string Status,
    string Currency,
    string? Creditor);
