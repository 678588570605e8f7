/*
 * Decides whether a typed recovery key proves ownership of an account and, if it does, saves the
 * accepted form as this device's secret. It reads the server fingerprint through ICloudSyncStore
 * and the local secret through RecoveryKeyService. It first tries
 * RecoveryKeyService.VerifyForRestore, then two comparisons against the local secret. Each
 * rejection is an InvalidOperationException with a user-facing message, and nothing is persisted
 * unless the proof passes.
 */
using Galnovex.Application.Abstractions;

namespace Galnovex.Sync.Recovery;

/// <summary>
/// Identity check before destructive restore/cloud copy: recovery key must match server fingerprint,
/// or the local DPAPI secret when the server has no fingerprint yet.
/// </summary>
public sealed class RecoveryKeyOwnershipProof : IRecoveryKeyOwnershipProof
{
    private readonly RecoveryKeyService _keys;
    private readonly RecoveryKeyValidator _validator;
    private readonly ICloudSyncStore _syncStore;

    public RecoveryKeyOwnershipProof(
        RecoveryKeyService keys,
        RecoveryKeyValidator validator,
        ICloudSyncStore syncStore)
    {
        _keys = keys;
        _validator = validator;
        _syncStore = syncStore;
    }

    public async Task ProveAsync(long userId, string recoveryKey, CancellationToken ct = default)
    {
        var trimmed = (recoveryKey ?? "").Trim();
        if (trimmed.Length == 0)
            throw new InvalidOperationException("Ingresa tu Clave de Recuperación FNTY para demostrar que eres el dueño de esta cuenta.");

        // GetOrCreateSettingsAsync gives even a first-time user settings, possibly with no
        // fingerprint.
        var settings = await _syncStore.GetOrCreateSettingsAsync(userId, ct).ConfigureAwait(false);
        var expectedFp = settings.RecoveryKeyFingerprint;
        var localKey = _keys.Retrieve(userId);
        var hasServerFp = !string.IsNullOrWhiteSpace(expectedFp);
        // Uses the same 12-character floor as RecoveryKeyService.HasUsableLocalSecret.
        var hasLocal = !string.IsNullOrEmpty(localKey) && localKey.Length >= 12;

        if (!hasServerFp && !hasLocal)
        {
            throw new InvalidOperationException(
                "No hay una Clave de Recuperación registrada para esta cuenta en este equipo. " +
                "Restaura un backup (.p365) o genera la clave en Desktop → Copias de seguridad cuando puedas entrar.");
        }

        string canonical;
        try
        {
            // When the server holds a fingerprint, a well-formed key with a different fingerprint
            // throws here. Without a fingerprint, only format or length is checked.
            canonical = _keys.VerifyForRestore(trimmed, hasServerFp ? expectedFp : null);
            // VerifyForRestore takes any older plain password of 12+ characters; as a proof it
            // counts only when it is the secret kept on this device.
            if (!_validator.IsValid(canonical) && !string.Equals(localKey?.Trim(), canonical, StringComparison.Ordinal))
                throw new InvalidOperationException();
        }
        catch (InvalidOperationException)
        {
            // Fallback 1: exact local plaintext match
            if (hasLocal &&
                !string.IsNullOrWhiteSpace(localKey) &&
                string.Equals(localKey.Trim(), trimmed, StringComparison.Ordinal) &&
                (!_validator.IsValid(localKey) || !_validator.IsValid(trimmed)))
            {
                // Reached for a key equal to the local secret when at least one of the two is not
                // in recovery-key format, such as a plain password of 12 or more characters kept
                // on this device.
                canonical = trimmed;
            }
            else
            if (hasLocal &&
                _validator.IsValid(localKey!) &&
                _validator.IsValid(trimmed) &&
                string.Equals(_validator.AssertValid(localKey!), _validator.AssertValid(trimmed), StringComparison.Ordinal))
            {
                // Both values are well-formed and normalize to the same string, so a typed key
                // that matches this device's secret is accepted even if VerifyForRestore rejected
                // it against the server fingerprint.
                canonical = _validator.AssertValid(trimmed);
            }
            else
            {
                throw new InvalidOperationException(
                    "La Clave de Recuperación no coincide. Verifica e inténtalo de nuevo. Tus datos no se modificaron.");
            }
        }

        // Applies only when there is no server fingerprint: a well-formed key that differs from a
        // well-formed local secret is refused. With a fingerprint, a key that matches it passes
        // even if it differs from the local secret.
        if (hasLocal &&
            _validator.IsValid(localKey!) &&
            _validator.IsValid(canonical) &&
            !string.Equals(_validator.AssertValid(localKey!), _validator.AssertValid(canonical), StringComparison.Ordinal) &&
            !hasServerFp)
        {
            throw new InvalidOperationException(
                "La Clave de Recuperación no coincide con la guardada en este equipo. Tus datos no se modificaron.");
        }

        // Overwrites the local secret with the accepted form, and PersistLocalSecretAsync marks it
        // as created and confirmed in the sync settings.
        await _keys.PersistLocalSecretAsync(userId, canonical, ct).ConfigureAwait(false);
    }
}
