/*
 * Passes a user's money display choice straight to the appearance store, which does the saving;
 * nothing is checked or changed here first.
 */
using Galnovex.Application.Abstractions;

namespace Galnovex.Application.UseCases;

/// <summary>Saves how money amounts are shown: "full" or "abbreviated".</summary>
public sealed class SaveAppearancePreferences
{
    private readonly IAppearanceStore _store;

    public SaveAppearancePreferences(IAppearanceStore store) => _store = store;

    public Task ExecuteAsync(long userId, string moneyDisplay, CancellationToken ct = default)
        => _store.SaveMoneyDisplayAsync(userId, moneyDisplay, ct);
}
