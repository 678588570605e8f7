/*
 * Answers the cloud-sync credential probe by delegating the vault check to the recovery key
 * service.
 */
using Galnovex.Application.Abstractions;
using Galnovex.Sync.Recovery;

namespace Galnovex.Sync;

internal sealed class CloudSyncCredentialProbe(RecoveryKeyService recoveryKeys) : ICloudSyncCredentialProbe
{
    /// <summary>
    /// Holds no state; each call forwards the user id unchanged.
    /// </summary>
    public bool HasRecoveryKeyInVault(long userId) => recoveryKeys.HasUsableLocalSecret(userId);
}
