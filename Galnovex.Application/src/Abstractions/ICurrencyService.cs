/*
 * Declares the exchange-rate operations: loading the currency board, saving the base currency,
 * mode, auto-update flag and fallback days, setting a manual rate for a currency pair, refreshing
 * rates and converting an amount.
 */
using Galnovex.Application.ReadModels;

namespace Galnovex.Application.Abstractions;

/// <summary>Exchange rates: refresh from the provider and convert amounts.</summary>
public interface ICurrencyService
{
    Task<CurrencyBoardReadModel> LoadBoardAsync(long userId = 1, CancellationToken ct = default);
    Task SaveSettingsAsync(long userId, string baseCurrency, string mode, bool autoUpdate, int fallbackDays, CancellationToken ct = default);
    Task SetManualRateAsync(long userId, string fromCurrency, string toCurrency, decimal rate, CancellationToken ct = default);
    Task<CurrencyRefreshResult> RefreshAsync(long userId = 1, CancellationToken ct = default);
    /// <summary>
    /// The conversion result is nullable, so callers must handle null.
    /// </summary>
    Task<CurrencyConversionResult?> ConvertAsync(long userId, decimal amount, string fromCurrency, string toCurrency, CancellationToken ct = default);
}
