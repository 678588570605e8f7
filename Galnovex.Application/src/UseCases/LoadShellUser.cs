using Galnovex.Application.Abstractions;

namespace Galnovex.Application.UseCases;

/// <summary>Name, role, initials and email shown in the app shell.</summary>
public sealed class LoadShellUser
{
    private readonly IAccountStore _store;

    public LoadShellUser(IAccountStore store) => _store = store;

    public Task<(string Name, string Role, string Initials, string Email)> ExecuteAsync(long userId = 1, CancellationToken ct = default)
        => _store.GetShellUserAsync(userId, ct);
}
