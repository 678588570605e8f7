/*
 * Disconnects one cloud sync connection by id, delegating entirely to the cloud sync service with
 * the caller's cancellation token.
 */
using Galnovex.Application.Abstractions;

namespace Galnovex.Application.UseCases;

public sealed class DisconnectCloudProvider
{
    private readonly ICloudSyncService _cloudSync;

    public DisconnectCloudProvider(ICloudSyncService cloudSync)
        => _cloudSync = cloudSync;

    public Task ExecuteAsync(int connectionId, CancellationToken cancellationToken = default)
        => _cloudSync.DisconnectAsync(connectionId, cancellationToken);
}
