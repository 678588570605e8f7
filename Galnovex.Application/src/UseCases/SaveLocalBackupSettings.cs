/*
 * Passes the settings object to the backups store unchanged; no user id is taken, and no checks
 * happen here.
 */
using Galnovex.Application.Abstractions;
using Galnovex.Application.ReadModels;

namespace Galnovex.Application.UseCases;

/// <summary>Saves the local backup settings (folder, schedule, retention).</summary>
public sealed class SaveLocalBackupSettings
{
    private readonly IBackupsStore _store;

    public SaveLocalBackupSettings(IBackupsStore store) => _store = store;

    public Task ExecuteAsync(BackupsLocalSettings settings, CancellationToken ct = default)
        => _store.SaveLocalSettingsAsync(settings, ct);
}
