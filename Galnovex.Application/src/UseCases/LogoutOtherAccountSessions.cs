using Galnovex.Application.Abstractions;

namespace Galnovex.Application.UseCases;

/// <summary>Closes the user's sessions except <c>currentSessionId</c> (all of them when it is null).</summary>
public sealed class LogoutOtherAccountSessions
{
    private readonly IAccountStore _store;

    public LogoutOtherAccountSessions(IAccountStore store) => _store = store;

    public Task ExecuteAsync(long userId, string? currentSessionId, CancellationToken ct = default)
        => _store.LogoutOtherSessionsAsync(userId, currentSessionId, ct);
}
