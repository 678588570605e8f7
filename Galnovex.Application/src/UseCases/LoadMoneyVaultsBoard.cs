using Galnovex.Application.Abstractions;
using Galnovex.Application.ReadModels;

namespace Galnovex.Application.UseCases;

/// <summary>Carga Bolsillos de dinero.</summary>
public sealed class LoadMoneyVaultsBoard
{
    private readonly IMoneyVaultStore _store;
    private readonly ILedgerUserId _ledgerUserId;

    /// <summary>Construye el caso de uso.</summary>
    public LoadMoneyVaultsBoard(IMoneyVaultStore store, ILedgerUserId ledgerUserId)
    {
        _store = store;
        _ledgerUserId = ledgerUserId;
    }

    /// <summary>Ejecuta la operación.</summary>
    public async Task<MoneyVaultsBoardReadModel> ExecuteAsync(
        long userId = 0,
        string search = "",
        string filter = "active",
        string sortBy = "priority",
        bool showAudit = false,
        CancellationToken cancellationToken = default)
    {
        // Zero or negative userId means "current ledger user", resolved before loading; a positive
        // id is passed through as given.
        if (userId <= 0)
            userId = await _ledgerUserId.ResolveAsync(cancellationToken).ConfigureAwait(false);
        // Search, filter and sort strings reach the store untouched, with defaults "active" and
        // "priority" when the caller omits them.
        return await _store.LoadAsync(userId, search, filter, sortBy, showAudit, cancellationToken).ConfigureAwait(false);
    }
}

/// <summary>Crea o actualiza un bolsillo.</summary>
public sealed class SaveMoneyVault
{
    /// <summary>
    /// Create returns the new vault id; update takes the existing id and writes the same data
    /// shape.
    /// </summary>
    private readonly IMoneyVaultStore _store;

    /// <summary>Construye el caso de uso.</summary>
    public SaveMoneyVault(IMoneyVaultStore store) => _store = store;

    /// <summary>Crea un bolsillo nuevo.</summary>
    public Task<long> CreateAsync(
        long userId,
        MoneyVaultWriteData data,
        CancellationToken ct = default)
        => _store.CreateAsync(userId, data, ct);

    /// <summary>Actualiza un bolsillo existente.</summary>
    public Task UpdateAsync(
        long userId,
        long vaultId,
        MoneyVaultWriteData data,
        CancellationToken ct = default)
        => _store.UpdateAsync(userId, vaultId, data, ct);
}

/// <summary>Elimina un bolsillo.</summary>
public sealed class DeleteMoneyVault
{
    /// <summary>
    /// Deletion is scoped by both userId and vaultId, leaving the store to match the vault to its
    /// owner.
    /// </summary>
    private readonly IMoneyVaultStore _store;

    /// <summary>Construye el caso de uso.</summary>
    public DeleteMoneyVault(IMoneyVaultStore store) => _store = store;

    /// <summary>Ejecuta la operación.</summary>
    public Task ExecuteAsync(long userId, long vaultId, CancellationToken ct = default)
        => _store.DeleteAsync(userId, vaultId, ct);
}

/// <summary>Alterna archivo/activación de bolsillo.</summary>
public sealed class ToggleMoneyVaultArchive
{
    /// <summary>
    /// One call flips the archived state, so calling it twice returns the vault to where it
    /// started.
    /// </summary>
    private readonly IMoneyVaultStore _store;

    /// <summary>Construye el caso de uso.</summary>
    public ToggleMoneyVaultArchive(IMoneyVaultStore store) => _store = store;

    /// <summary>Ejecuta la operación.</summary>
    public Task ExecuteAsync(long userId, long vaultId, CancellationToken ct = default)
        => _store.ToggleArchiveAsync(userId, vaultId, ct);
}

/// <summary>Mueve orden de bolsillo.</summary>
public sealed class MoveMoneyVaultSort
{
    /// <summary>
    /// Direction is passed as an int without checks; its sign and range are left to the store.
    /// </summary>
    private readonly IMoneyVaultStore _store;

    /// <summary>Construye el caso de uso.</summary>
    public MoveMoneyVaultSort(IMoneyVaultStore store) => _store = store;

    /// <summary>Ejecuta la operación.</summary>
    public Task ExecuteAsync(long userId, long vaultId, int direction, CancellationToken ct = default)
        => _store.MoveSortAsync(userId, vaultId, direction, ct);
}
