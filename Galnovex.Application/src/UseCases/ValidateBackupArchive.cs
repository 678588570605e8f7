using Galnovex.Application.Abstractions;

namespace Galnovex.Application.UseCases;

/// <summary>Checks that a local backup archive can be read and restored.</summary>
public sealed class ValidateBackupArchive
{
    private readonly IBackupsStore _store;

    public ValidateBackupArchive(IBackupsStore store) => _store = store;

    public Task<(bool Valid, string Message)> ExecuteAsync(int archiveId, CancellationToken ct = default)
        => _store.ValidateArchiveAsync(archiveId, ct);
}
