using Galnovex.Application.Abstractions;
using Galnovex.Application.ReadModels;

namespace Galnovex.Application.UseCases;

/// <summary>Saves the profile; the store refuses a blank first name, an invalid email and a taken email or username.</summary>
public sealed class SaveAccountProfile
{
    private readonly IAccountStore _store;

    public SaveAccountProfile(IAccountStore store) => _store = store;

    public Task ExecuteAsync(long userId, AccountProfileWriteData data, CancellationToken ct = default)
        => _store.SaveProfileAsync(userId, data, ct);
}
