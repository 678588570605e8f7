using Galnovex.Application.Abstractions;
using Galnovex.Application.ReadModels;

namespace Galnovex.Application.UseCases;

/// <summary>Saves regional and display preferences, the base currency and the amount display mode.</summary>
public sealed class SaveAccountPreferences
{
    private readonly IAccountStore _store;

    public SaveAccountPreferences(IAccountStore store) => _store = store;

    public Task ExecuteAsync(long userId, AccountPreferencesWriteData data, CancellationToken ct = default)
        => _store.SavePreferencesAsync(userId, data, ct);
}
