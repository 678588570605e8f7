using Galnovex.Application.Abstractions;

namespace Galnovex.Application.UseCases;

/// <summary>Changes the password after checking the current one; every session of the user is closed.</summary>
public sealed class ChangeAccountPassword
{
    private readonly IAccountStore _store;

    public ChangeAccountPassword(IAccountStore store) => _store = store;

    public Task ExecuteAsync(long userId, string currentPassword, string newPassword, CancellationToken ct = default)
        => _store.ChangePasswordAsync(userId, currentPassword, newPassword, ct);
}
