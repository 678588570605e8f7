using Galnovex.Application.Abstractions;
using Galnovex.Application.DeviceLink;
using Galnovex.Sync.Recovery;

namespace Galnovex.Sync;

/// <summary>
/// Adapter for login: stores the recovery key carried by the device-link token into
/// the local DPAPI vault so backup/cloudCopy work for this user on the first cloud sync
/// (no separate "verify recovery" step required).
/// </summary>
public sealed class DeviceLinkRecoveryKeyProvisioner : IDeviceLinkRecoveryKeyProvisioner
{
    private readonly RecoveryKeyService _recoveryKeys;

    public DeviceLinkRecoveryKeyProvisioner(RecoveryKeyService recoveryKeys)
    {
        _recoveryKeys = recoveryKeys;
    }

    public async Task<bool> TryProvisionFromDeviceLinkAsync(
        long userId,
        string? wrappedRecoveryKey,
        string? nonce,
        string? jti,
        CancellationToken cancellationToken = default)
    {
        // An existing usable local secret always wins, and the token's key never overwrites it, so
        // linking again is a no-op that returns true.
        if (_recoveryKeys.HasUsableLocalSecret(userId))
            return true;

        if (string.IsNullOrWhiteSpace(wrappedRecoveryKey))
            return false;

        var plain = DeviceLinkRecoveryKeyTransfer.TryUnwrap(wrappedRecoveryKey, nonce, jti);
        // The 12-character floor matches the one the store's HasKey applies, so shorter keys are
        // rejected before they are written.
        if (string.IsNullOrWhiteSpace(plain) || plain.Length < 12)
            return false;

        await _recoveryKeys.PersistLocalSecretAsync(userId, plain, cancellationToken).ConfigureAwait(false);
        // Re-check after writing, so a secret that cannot be read back reports false instead of
        // success.
        return _recoveryKeys.HasUsableLocalSecret(userId);
    }
}
