/*
 * Forwards the user id to the readiness store and returns its panel unchanged; userId defaults to
 * 1, so callers that omit it read that user's setup progress.
 */
using Galnovex.Application.Abstractions;
using Galnovex.Application.ReadModels;

namespace Galnovex.Application.UseCases;

/// <summary>How far the initial setup (catalogs, funds, …) is.</summary>
public sealed class LoadInitialSetupReadiness
{
    private readonly IInitialSetupReadinessStore _store;

    public LoadInitialSetupReadiness(IInitialSetupReadinessStore store) => _store = store;

    public Task<SettingsReadinessPanel> ExecuteAsync(long userId = 1, CancellationToken ct = default)
        => _store.LoadAsync(userId, ct);
}
