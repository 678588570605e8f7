/*
 * Connects the key formatter, validator, local encrypted store and cloud-sync settings into the
 * operations callers use for recovery keys. New keys come from 32 random bytes encoded five bits
 * per character. Storing a key writes the local blob first, then records the fingerprint and the
 * created and confirmed flags in the sync settings. Lookups accept any stored secret of at least
 * 12 characters, so both well-formed keys and older plain passwords work for sync and restore.
 * Fingerprint checks apply only to well-formed keys.
 */
using System.Security.Cryptography;
using Galnovex.Application.Abstractions;

namespace Galnovex.Sync.Recovery;

/// <summary>
/// Manages the branded Recovery Key lifecycle: generate, format, normalize, validate, store, and
/// resolve the secret used to unlock cloud backups. The Recovery Key replaces manual passwords
/// for sync/restore. It is stored encrypted locally via Windows DPAPI.
/// </summary>
public sealed class RecoveryKeyService
{
    private readonly RecoveryKeyFormatter _formatter;
    private readonly RecoveryKeyValidator _validator;
    private readonly DpapiRecoveryKeyStore _store;
    private readonly ICloudSyncStore _syncStore;

    public RecoveryKeyService(
        RecoveryKeyFormatter formatter,
        RecoveryKeyValidator validator,
        DpapiRecoveryKeyStore store,
        ICloudSyncStore syncStore)
    {
        _formatter = formatter;
        _validator = validator;
        _store = store;
        _syncStore = syncStore;
    }

    /// <summary>
    /// Wipes the random bytes after encoding. The returned record carries the normalized, formatted
    /// and fingerprint forms of the same key.
    /// </summary>
    public RecoveryKeyGenerated Generate()
    {
        byte[] bytes = RandomNumberGenerator.GetBytes(32);
        string normalized = EncodeCrockford(bytes);
        CryptographicOperations.ZeroMemory(bytes);
        return new RecoveryKeyGenerated(normalized, _formatter.Format(normalized), _validator.Fingerprint(normalized));
    }

    /// <summary>
    /// Normalizes before formatting, so input that already has the FNTY prefix does not get it
    /// twice.
    /// </summary>
    public string Format(string normalizedOrFormatted) => _formatter.Format(_formatter.Normalize(normalizedOrFormatted));

    public string Normalize(string input) => _formatter.Normalize(input);

    public bool IsValid(string input) => _validator.IsValid(input);

    /// <summary>
    /// The local write happens before the settings update. If the update fails, the device keeps
    /// the new key while the settings keep their earlier fingerprint.
    /// </summary>
    public async Task ConfirmAndStoreAsync(long userId, string normalizedOrFormatted, CancellationToken ct = default)
    {
        string normalized = _validator.AssertValid(normalizedOrFormatted);
        _store.Store(userId, normalized);

        await _syncStore.UpdateSettingsAsync(userId, new CloudSyncSettingsUpdate
        {
            RecoveryKeyFingerprint = _validator.Fingerprint(normalized),
            SetRecoveryKeyCreatedNow = true,
            SetRecoveryKeyConfirmedNow = true
        }, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Replaces any existing key for the user, both locally and in the sync settings, and returns
    /// the new key so it can be shown.
    /// </summary>
    public async Task<RecoveryKeyGenerated> RegenerateAsync(long userId, CancellationToken ct = default)
    {
        RecoveryKeyGenerated generated = Generate();
        await ConfirmAndStoreAsync(userId, generated.Normalized, ct).ConfigureAwait(false);
        return generated;
    }

    public string? Retrieve(long userId) => _store.Retrieve(userId);

    public bool HasUsableLocalSecret(long userId)
    {
        string? stored = _store.Retrieve(userId);
        return !string.IsNullOrEmpty(stored) && stored.Length >= 12;
    }

    /// <summary>
    /// Tries the preferred user first, then each stored user id in directory enumeration order, and
    /// returns the first secret of 12 or more characters, which may belong to another user. A
    /// preferredUserId of 0 or less skips straight to the scan.
    /// </summary>
    public string? ResolveAnyUsableSecret(long preferredUserId = 0)
    {
        if (preferredUserId > 0)
        {
            string? fromPreferred = _store.Retrieve(preferredUserId);
            if (!string.IsNullOrEmpty(fromPreferred) && fromPreferred.Length >= 12)
            {
                return fromPreferred;
            }
        }

        foreach (long userId in _store.ListStoredUserIds())
        {
            string? secret = _store.Retrieve(userId);
            if (!string.IsNullOrEmpty(secret) && secret.Length >= 12)
            {
                return secret;
            }
        }

        return null;
    }

    /// <summary>
    /// Throws when no usable local secret exists. If the settings show no confirmation yet, the
    /// local secret is persisted again, which writes its fingerprint and confirmation times.
    /// </summary>
    public async Task<string> RequireForSyncAsync(long userId, CancellationToken ct = default)
    {
        var secret = _store.Retrieve(userId);
        if (string.IsNullOrEmpty(secret) || secret.Length < 12)
        {
            throw new InvalidOperationException(
                "No hay una Clave de Recuperación disponible en este equipo. Confirma y guarda tu Clave de Recuperación antes de sincronizar con la nube.");
        }

        var settings = await _syncStore.GetOrCreateSettingsAsync(userId, ct).ConfigureAwait(false);
        if (settings.RecoveryKeyConfirmedAt is null)
        {
            await PersistLocalSecretAsync(userId, secret, ct).ConfigureAwait(false);
        }

        return secret;
    }

    /// <summary>
    /// A typed value takes precedence and skips the stored secret. Otherwise, a well-formed stored
    /// key is normalized and checked against the fingerprint, while a plain stored secret is
    /// returned unchanged with no fingerprint check.
    /// </summary>
    public string ResolveForRestore(long userId, string? typedPassword, string? expectedFingerprint = null)
    {
        if (!string.IsNullOrWhiteSpace(typedPassword))
        {
            return VerifyForRestore(typedPassword, expectedFingerprint);
        }

        var stored = _store.Retrieve(userId);
        if (string.IsNullOrEmpty(stored) || stored.Length < 12)
        {
            throw new InvalidOperationException("Ingresa tu Clave de Recuperación FNTY o la contraseña de recuperación antigua para descifrar esta copia.");
        }

        if (_validator.IsValid(stored))
        {
            var normalized = _validator.AssertValid(stored);
            if (!string.IsNullOrEmpty(expectedFingerprint) && !_validator.MatchesFingerprint(normalized, expectedFingerprint))
            {
                throw new InvalidOperationException("La clave guardada en este equipo no coincide con la copia en la nube. Ingresa la Clave de Recuperación correcta.");
            }

            return normalized;
        }

        return stored;
    }

    /// <summary>
    /// A secret under 12 characters after trimming is ignored, with no error and no settings
    /// change. Well-formed keys are stored normalized along with their fingerprint. Any other
    /// secret is stored as trimmed text, and the update is sent with a null fingerprint.
    /// </summary>
    public async Task PersistLocalSecretAsync(long userId, string secret, CancellationToken ct = default)
    {
        var trimmed = (secret ?? string.Empty).Trim();
        if (trimmed.Length < 12)
        {
            return;
        }

        string normalized;
        string? fingerprint = null;
        if (_validator.IsValid(trimmed))
        {
            normalized = _validator.AssertValid(trimmed);
            fingerprint = _validator.Fingerprint(normalized);
        }
        else
        {
            // Antiguedad: plain restore password. We still persist it so retrieve/restore paths work locally.
            normalized = trimmed;
        }

        _store.Store(userId, normalized);
        await _syncStore.UpdateSettingsAsync(userId, new CloudSyncSettingsUpdate
        {
            RecoveryKeyFingerprint = fingerprint,
            SetRecoveryKeyCreatedNow = true,
            SetRecoveryKeyConfirmedNow = true
        }, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Each Retrieve decrypts the blob again. The confirmed flag needs both a usable local secret
    /// and a confirmation time. Formatted and masked values exist only for well-formed keys, so a
    /// plain password reports as stored but has no display value.
    /// </summary>
    public async Task<RecoveryKeyStatus> StatusAsync(long userId, CancellationToken ct = default)
    {
        var settings = await _syncStore.GetOrCreateSettingsAsync(userId, ct).ConfigureAwait(false);
        var hasStored = _store.HasKey(userId) && HasUsableLocalSecret(userId);
        var stored = hasStored ? _store.Retrieve(userId) : null;
        var formatted = stored is not null && _validator.IsValid(stored) ? Format(stored) : null;
        return new RecoveryKeyStatus(
            hasStored,
            hasStored && settings.RecoveryKeyConfirmedAt is not null,
            formatted is null ? null : _formatter.Masked(formatted),
            formatted,
            settings.RecoveryKeyCreatedAt,
            settings.RecoveryKeyConfirmedAt);
    }

    /// <summary>
    /// Input that is empty after trimming returns an empty string instead of throwing. A
    /// well-formed key must match any fingerprint given. A non-format string of 12 or more
    /// characters passes with no fingerprint check, and anything shorter throws.
    /// </summary>
    public string VerifyForRestore(string input, string? expectedFingerprint = null)
    {
        // The user may paste the formatted key or a normalized one. Either is accepted at restore time.
        var clean = input.Trim();
        if (clean.Length == 0)
        {
            return string.Empty;
        }

        if (_validator.IsValid(clean))
        {
            var normalized = _validator.AssertValid(clean);
            if (!string.IsNullOrEmpty(expectedFingerprint) && !_validator.MatchesFingerprint(normalized, expectedFingerprint))
            {
                throw new InvalidOperationException("La clave no coincide con la registrada en este proyecto. Verifica e inténtalo de nuevo.");
            }

            return normalized;
        }

        // Antiguedad plain passwords are still accepted (>= 12 chars).
        if (clean.Length >= 12)
        {
            return clean;
        }

        throw new InvalidOperationException("Usa tu Clave FNTY-… o la contraseña de recuperación antigua (mínimo 12 caracteres).");
    }

    /// <summary>Encodes 32 random bytes into a 52-char normalized Crockford Base32 key.</summary>
    private static string EncodeCrockford(byte[] bytes)
    {
        if (bytes.Length != 32)
        {
            throw new InvalidOperationException("La clave debe generarse con exactamente 256 bits.");
        }

        // 32 bytes = 256 bits; padded to 260 bits for clean 5-bit grouping => 52 chars.
        var bits = new System.Text.StringBuilder(bytes.Length * 8);
        foreach (var b in bytes)
        {
            // Each byte becomes its 8-bit binary text, most significant bit first; for example, 5
            // becomes 00000101.
            bits.Append(Convert.ToString(b, 2).PadLeft(8, '0'));
        }
        var bitString = bits.ToString();
        // Pad the trailing 4 bits to ensure full 5-bit chunks.
        var padded = bitString.Length % 5 == 0 ? bitString : bitString.PadRight(bitString.Length + (5 - (bitString.Length % 5)), '0');

        var sb = new System.Text.StringBuilder();
        // Each 5-bit chunk is a value from 0 to 31 that indexes RecoveryKeyValidator.Alphabet, and
        // 260 bits give 52 chunks.
        for (int i = 0; i + 5 <= padded.Length; i += 5)
        {
            var chunk = padded.Substring(i, 5);
            var value = Convert.ToInt32(chunk, 2);
            sb.Append(RecoveryKeyValidator.Alphabet[value]);
        }

        var encoded = sb.ToString();
        // 260 bits / 5 = 52 chars exactly. If longer, truncate defensively.
        if (encoded.Length > RecoveryKeyValidator.NormalizedLength)
        {
            // Cuts the encoding down to RecoveryKeyValidator.NormalizedLength when it is longer
            // than that constant.
            encoded = encoded.Substring(0, RecoveryKeyValidator.NormalizedLength);
        }

        return encoded;
    }
}
