using Galnovex.Application.Abstractions;
using Galnovex.Application.Events;

namespace Galnovex.Application.UseCases;

/// <summary>Sets today's manual rate between two currencies, then tells the screens.</summary>
public sealed class SaveManualExchangeRate
{
    private readonly ICurrencyService _currency;

    public SaveManualExchangeRate(ICurrencyService currency) => _currency = currency;

    /// <summary>The service refuses the same currency on both sides and a rate that is not above zero.</summary>
    public async Task ExecuteAsync(long userId, string fromCurrency, string toCurrency, decimal rate, CancellationToken ct = default)
    {
        await _currency.SetManualRateAsync(userId, fromCurrency, toCurrency, rate, ct).ConfigureAwait(false);
        CurrencySettingsChanged.Notify();
    }
}
