/*
 * Packs the three flags into one CloudSyncSettingsUpdate and hands it to the sync store with the
 * user id; all three flags are written into that update on every call.
 */
using Galnovex.Application.Abstractions;

namespace Galnovex.Application.UseCases;

/// <summary>Saves how cloud sync behaves: sync on start, Wi-Fi only, error notifications.</summary>
public sealed class SaveCloudExperienceSettings
{
    private readonly ICloudSyncStore _store;

    public SaveCloudExperienceSettings(ICloudSyncStore store) => _store = store;

    public Task ExecuteAsync(long userId, bool syncOnStart, bool wifiOnly, bool notifyErrors, CancellationToken ct = default)
        => _store.UpdateSettingsAsync(
            userId,
            new CloudSyncSettingsUpdate { SyncOnStart = syncOnStart, WifiOnly = wifiOnly, NotifyErrors = notifyErrors },
            ct);
}
