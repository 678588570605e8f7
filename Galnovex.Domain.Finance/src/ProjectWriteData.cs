/*
 * Immutable record holding a project's editable values. Both dates are nullable, and every
 * parameter must be supplied.
 */
using System;

namespace Galnovex.Domain.Finance;

public sealed record ProjectWriteData(
    string Name,
    string Client,
    string Responsible,
    decimal QuoteAmount,
    string Currency,
    DateOnly? StartDate,
    DateOnly? EndDate,
    string Status,
    string Priority,
    int ProgressPercent,
    string Notes);
