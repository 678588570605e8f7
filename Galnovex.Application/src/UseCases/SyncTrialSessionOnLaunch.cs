using Galnovex.Application.Abstractions;

namespace Galnovex.Application.UseCases;

/// <summary>At launch, refreshes the stored trial session from the trial server; nothing happens without one.</summary>
public sealed class SyncTrialSessionOnLaunch
{
    private readonly ITrialSessionStore _store;
    private readonly RefreshTrialStatus _refresh;

    public SyncTrialSessionOnLaunch(ITrialSessionStore store, RefreshTrialStatus refresh)
    {
        _store = store;
        _refresh = refresh;
    }

    public async Task ExecuteAsync(CancellationToken ct = default)
    {
        var session = _store.TryLoad();
        if (session is null || string.IsNullOrWhiteSpace(session.Email))
            return;
        await _refresh.ExecuteAsync(session.Email, ct).ConfigureAwait(false);
    }
}
