/*
 * Immutable results of a currency conversion, with its rate, staleness flag and as-of date, and of
 * a rates refresh.
 */
namespace Galnovex.Application.Abstractions;

public sealed record CurrencyConversionResult(
    decimal Amount,
    string FromCurrency,
    string ToCurrency,
    decimal Rate,
    bool Stale,
    string Source,
    string Provider,
    DateOnly AsOf);

public sealed record CurrencyRefreshResult(
    bool Success,
    int RatesCount,
    string? Error);
