/*
 * Declares the money vault operations for a user: loading the board with search, filter, sort and
 * audit options, creating a vault and getting its id, updating, toggling archive, deleting, moving
 * its sort position and reading its movement history.
 */
using Galnovex.Application.ReadModels;

namespace Galnovex.Application.Abstractions;

/// <summary>Money vaults: board, history and edits.</summary>
public interface IMoneyVaultStore
{
    /// <summary>
    /// Default board: user 1, empty search, "active" filter, sorted by "priority", without audit.
    /// </summary>
    Task<MoneyVaultsBoardReadModel> LoadAsync(
        long userId = 1,
        string search = "",
        string filter = "active",
        string sortBy = "priority",
        bool showAudit = false,
        CancellationToken ct = default);
    Task<long> CreateAsync(long userId, MoneyVaultWriteData data, CancellationToken ct = default);
    Task UpdateAsync(long userId, long vaultId, MoneyVaultWriteData data, CancellationToken ct = default);
    Task ToggleArchiveAsync(long userId, long vaultId, CancellationToken ct = default);
    Task DeleteAsync(long userId, long vaultId, CancellationToken ct = default);
    Task MoveSortAsync(long userId, long vaultId, int direction, CancellationToken ct = default);
    Task<IReadOnlyList<MoneyVaultMovementRow>> LoadHistoryAsync(long userId, long vaultId, CancellationToken ct = default);
}
