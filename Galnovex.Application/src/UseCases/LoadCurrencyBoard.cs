/*
 * Hands the user id to the currency service, which builds the whole board; nothing is filtered or
 * changed here, and userId defaults to 1 when omitted.
 */
using Galnovex.Application.Abstractions;
using Galnovex.Application.ReadModels;

namespace Galnovex.Application.UseCases;

/// <summary>Currency settings and current exchange rates.</summary>
public sealed class LoadCurrencyBoard
{
    private readonly ICurrencyService _currency;

    public LoadCurrencyBoard(ICurrencyService currency) => _currency = currency;

    public Task<CurrencyBoardReadModel> ExecuteAsync(long userId = 1, CancellationToken ct = default)
        => _currency.LoadBoardAsync(userId, ct);
}
