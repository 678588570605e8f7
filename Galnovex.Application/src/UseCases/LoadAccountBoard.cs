using Galnovex.Application.Abstractions;
using Galnovex.Application.ReadModels;

namespace Galnovex.Application.UseCases;

/// <summary>Account screen on the given tab; <c>currentSessionId</c> marks this device's session.</summary>
public sealed class LoadAccountBoard
{
    private readonly IAccountStore _store;

    public LoadAccountBoard(IAccountStore store) => _store = store;

    public Task<AccountBoardReadModel> ExecuteAsync(long userId = 1, string tab = "profile", string? currentSessionId = null, CancellationToken ct = default)
        => _store.LoadAsync(userId, tab, currentSessionId, ct);
}
