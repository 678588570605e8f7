using System;

namespace Galnovex.Domain.Finance;

/// <summary>
/// Command payload for creating a new expense entry.
/// </summary>
public sealed record ExpenseWriteData(
    decimal Amount,
    string Description,
    DateOnly SpentAt,
    string PaymentStatus,
    bool CommitsLiquidity,
    string? Nature = null,
    string? Currency = null,
    string? Category = null,
    string? CategoryGroup = null,
    string? Subcategory = null,
    bool IsRecurring = false,
    string? Frequency = null,
    DateOnly? RecurrenceStartsAt = null,
    DateOnly? RecurrenceEndsAt = null,
    string? RecurrenceStatus = null,
    long? ProjectId = null,
    long? CapitalFundId = null,
    long? MoneyVaultId = null,
    long? GoalId = null,
    long? FinancialOriginId = null,
    long? PaymentMethodId = null,
    string? Priority = null,
    string? Notes = null,
    string? AttachmentPath = null);
