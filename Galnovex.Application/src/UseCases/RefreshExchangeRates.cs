/*
 * Forwards an exchange-rate refresh for a user, with user 1 as the default, to ICurrencyService
 * and returns its result unchanged.
 */
using Galnovex.Application.Abstractions;

namespace Galnovex.Application.UseCases;

public sealed class RefreshExchangeRates
{
    private readonly ICurrencyService _service;

    public RefreshExchangeRates(ICurrencyService service)
    {
        _service = service;
    }

    public Task<CurrencyRefreshResult> ExecuteAsync(long userId = 1,
        CancellationToken cancellationToken = default)
        => _service.RefreshAsync(userId, cancellationToken);
}
