using Galnovex.Application.Abstractions;
using Galnovex.Application.ReadModels;

namespace Galnovex.Application.UseCases;

/// <summary>Backups board: local archives, cloud versions and sync state, optionally filtered.</summary>
public sealed class LoadBackupsBoard
{
    private readonly IBackupsStore _store;

    public LoadBackupsBoard(IBackupsStore store) => _store = store;

    /// <summary>
    /// Loads the board; a provider keeps only that provider's cloud versions, and status "success" or "failed"
    /// keeps only valid or invalid archives ("all" keeps every archive).
    /// </summary>
    public async Task<BackupsBoardReadModel> ExecuteAsync(
        long userId = 1,
        string? provider = null,
        string status = "all",
        CancellationToken cancellationToken = default)
    {
        var board = await _store.LoadAsync(userId, cancellationToken).ConfigureAwait(false);
        var archives = status switch
        {
            "success" => board.Archives.Where(a => a.IsValid).ToList(),
            "failed" => board.Archives.Where(a => !a.IsValid).ToList(),
            _ => board.Archives,
        };
        var versions = string.IsNullOrWhiteSpace(provider)
            ? board.Versions
            : board.Versions.Where(v => string.Equals(v.Provider, provider, StringComparison.OrdinalIgnoreCase)).ToList();
        return board with { Archives = archives, Versions = versions };
    }
}
