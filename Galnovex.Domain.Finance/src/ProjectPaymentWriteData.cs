/*
 * Immutable record holding a project payment's values. SyncIncome defaults to true. The method,
 * reference, notes and both optional ids default to null.
 */
using System;

namespace Galnovex.Domain.Finance;

public sealed record ProjectPaymentWriteData(
    long ProjectId,
    string Type,
    string Concept,
    decimal Amount,
    DateOnly PaidAt,
    string Currency,
    string PaymentMethod = null,
    string Reference = null,
    string Notes = null,
    bool SyncIncome = true,
    long? PaymentMethodId = null,
    long? FinancialOriginId = null);
