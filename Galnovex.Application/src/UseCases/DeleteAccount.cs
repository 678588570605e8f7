/*
 * Forwards the user id and password unchanged to IAccountStore.DeleteAccountAsync, which does any
 * checking and the deletion.
 */
using Galnovex.Application.Abstractions;

namespace Galnovex.Application.UseCases;

/// <summary>Deletes the user after checking the password.</summary>
public sealed class DeleteAccount
{
    private readonly IAccountStore _store;

    public DeleteAccount(IAccountStore store) => _store = store;

    public Task ExecuteAsync(long userId, string password, CancellationToken ct = default)
        => _store.DeleteAccountAsync(userId, password, ct);
}
