namespace Galnovex.Application.Abstractions;

/// <summary>Exchange rates: refresh from the provider and convert amounts.</summary>
public interface ICurrencyService
{
    Task<CurrencyRefreshResult> RefreshAsync(long userId = 1, CancellationToken ct = default);
    Task<CurrencyConversionResult?> ConvertAsync(long userId, decimal amount, string fromCurrency, string toCurrency, CancellationToken ct = default);
}
