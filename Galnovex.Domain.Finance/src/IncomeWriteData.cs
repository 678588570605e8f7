using System;
using System.Collections.Generic;

namespace Galnovex.Domain.Finance;

/// <summary>
/// Command payload for creating a new income entry.
/// </summary>
public sealed record IncomeWriteData(
    decimal Amount,
    string Description,
    DateOnly ReceivedAt,
    long IncomeSourceId,
    string Currency,
    bool IsRecurring,
    long? PaymentMethodId = null,
    long? FinancialOriginId = null,
    IReadOnlyDictionary<long, decimal>? VaultPercentages = null);
