using Galnovex.Application.Abstractions;
using Galnovex.Application.ReadModels;

namespace Galnovex.Application.UseCases;

/// <summary>Historial de un bolsillo.</summary>
public sealed class LoadMoneyVaultHistory
{
    /// <summary>
    /// History reads go through the vault store, not the engine, and are scoped by user and vault.
    /// </summary>
    private readonly IMoneyVaultStore _store;

    /// <summary>Construye el caso de uso.</summary>
    public LoadMoneyVaultHistory(IMoneyVaultStore store) => _store = store;

    /// <summary>Ejecuta la operación.</summary>
    public Task<IReadOnlyList<MoneyVaultMovementRow>> ExecuteAsync(
        long userId,
        long vaultId,
        CancellationToken ct = default)
        => _store.LoadHistoryAsync(userId, vaultId, ct);
}
