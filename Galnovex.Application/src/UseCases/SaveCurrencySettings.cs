using Galnovex.Application.Abstractions;
using Galnovex.Application.Events;

namespace Galnovex.Application.UseCases;

/// <summary>Saves the base currency and how exchange rates are obtained, then tells the screens.</summary>
public sealed class SaveCurrencySettings
{
    private readonly ICurrencyService _currency;

    public SaveCurrencySettings(ICurrencyService currency) => _currency = currency;

    public async Task ExecuteAsync(long userId, string baseCurrency, string mode, bool autoUpdate, int fallbackDays, CancellationToken ct = default)
    {
        await _currency.SaveSettingsAsync(userId, baseCurrency, mode, autoUpdate, fallbackDays, ct).ConfigureAwait(false);
        CurrencySettingsChanged.Notify();
    }
}
