using Galnovex.Application.UseCases;
using Galnovex.Stubs;

namespace Galnovex.Tests.Infrastructure;

[Collection(ProcessEnvironment.Name)]
public sealed class ExchangeRateTests
{
    [Fact]
    public async Task Refreshing_exchange_rates_stores_the_providers_rates_for_the_base_currency()
    {
        // Units per US dollar; the provider answers any base by cross division.
        using var provider = new ExchangeRateServer(new Dictionary<string, decimal>
        {
            ["USD"] = 1m, ["EUR"] = 0.8m, ["COP"] = 4000m, ["MXN"] = 20m, ["XAU"] = 0.0005m,
        });
        using var host = new InfraHost(new Dictionary<string, string> { ["GALNOVEX365_EXCHANGE_RATES_URL"] = provider.Start() });
        var (user, _) = await host.SignUpAsync();
        await host.Get<SaveCurrencySettings>().ExecuteAsync(user, "COP", "automatic", true, 7);

        var refresh = await host.Get<RefreshExchangeRates>().ExecuteAsync(user);

        Assert.True(refresh.Success, refresh.Error);
        Assert.Equal(3, refresh.RatesCount); // USD, EUR, MXN: the base and currencies the app does not list are left out
        var board = await host.Get<LoadCurrencyBoard>().ExecuteAsync(user);
        Assert.Null(board.LastError);
        Assert.Equal(
            ["1 EUR = 5000 COP", "1 MXN = 200 COP", "1 USD = 4000 COP"],
            board.Rates.Select(r => r.RateDisplay).Order().ToArray());
        Assert.All(board.Rates, r => Assert.Equal("Proveedor externo", r.SourceLabel));
    }
}
