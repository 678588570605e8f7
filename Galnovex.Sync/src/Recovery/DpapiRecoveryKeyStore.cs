/*
 * Keeps one encrypted blob per user id in an application-data folder and turns it back into the
 * key string on request. Store encodes the key as UTF-8 and protects it, and Retrieve reverses
 * that. HasKey and ListStoredUserIds rely on the same user-{id}.bin naming. On Windows, new blobs
 * go through DPAPI for the current user. Elsewhere they are sealed with AES-GCM using a 32-byte
 * device.key in the same folder, so every such blob depends on that file staying unchanged. Read
 * failures come back as null or an empty list, not as exceptions.
 */
using System.Security.Cryptography;
using System.Text;

namespace Galnovex.Sync.Recovery;

/// <summary>
/// Local encrypted storage for the recovery key.
///
/// - Windows: DPAPI current-user (machine-independent for same user profile).
/// - Linux (e.g. Render): AES-GCM with an owner-only (0600) device key under ~/.config/galnovex365/recovery.
///   The key never leaves disk unencrypted.
/// </summary>
public sealed class DpapiRecoveryKeyStore
{
    /// <summary>
    /// Folder that holds every user blob and device.key; it is fixed at construction.
    /// </summary>
    private readonly string _directory;

    public DpapiRecoveryKeyStore()
    {
        // When ApplicationData resolves to an empty string, LocalApplicationData is used instead,
        // so the store does not end up under a relative path.
        var root = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        if (string.IsNullOrWhiteSpace(root))
            root = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        _directory = Path.Combine(root, "galnovex365", "recovery");
    }

    /// <summary>
    /// Overwrites any earlier blob for the same user. The plaintext byte copy is wiped in the
    /// finally block even when protection or the write throws. Off Windows, the first call also
    /// creates device.key.
    /// </summary>
    public void Store(long userId, string normalizedKey)
    {
        Directory.CreateDirectory(_directory);
        var plainBytes = Encoding.UTF8.GetBytes(normalizedKey);
        try
        {
            var protectedBytes = Protect(plainBytes);
            File.WriteAllBytes(PathFor(userId), protectedBytes);
        }
        finally
        {
            CryptographicOperations.ZeroMemory(plainBytes);
        }
    }

    /// <summary>
    /// Returns null both for a missing file and for any read or decryption failure, such as an
    /// unknown format, a replaced device.key or a failed GCM tag check, so a caller cannot tell a
    /// damaged blob from a missing one.
    /// </summary>
    public string? Retrieve(long userId)
    {
        var path = PathFor(userId);
        if (!File.Exists(path)) return null;
        try
        {
            var protectedBytes = File.ReadAllBytes(path);
            var plainBytes = Unprotect(protectedBytes);
            return Encoding.UTF8.GetString(plainBytes);
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// Counts a key only if it decrypts and has at least 12 characters, the same floor
    /// RecoveryKeyService applies.
    /// </summary>
    public bool HasKey(long userId)
    {
        if (!File.Exists(PathFor(userId))) return false;
        var key = Retrieve(userId);
        return key is not null && key.Length >= 12;
    }

    /// <summary>User ids that ever stored a recovery key blob on this machine.</summary>
    public IReadOnlyList<long> ListStoredUserIds()
    {
        try
        {
            if (!Directory.Exists(_directory))
                return Array.Empty<long>();
            var ids = new List<long>();
            // Matches user-*.bin and then parses the suffix. For example, user-42.bin yields 42,
            // while user-0.bin, user--3.bin and user-abc.bin are skipped because the id must parse
            // as a positive long.
            foreach (var file in Directory.EnumerateFiles(_directory, "user-*.bin"))
            {
                var name = Path.GetFileNameWithoutExtension(file);
                if (!name.StartsWith("user-", StringComparison.OrdinalIgnoreCase))
                    continue;
                var suffix = name["user-".Length..];
                if (long.TryParse(suffix, out var id) && id > 0)
                    ids.Add(id);
            }

            return ids;
        }
        catch
        {
            // Any enumeration failure, such as denied access, yields an empty list.
            return Array.Empty<long>();
        }
    }

    /// <summary>
    /// A missing file is a no-op. An IOException during delete is swallowed, while other exceptions
    /// such as UnauthorizedAccessException reach the caller.
    /// </summary>
    public void Clear(long userId)
    {
        var path = PathFor(userId);
        if (File.Exists(path))
        {
            try
            {
                File.Delete(path);
            }
            catch (IOException)
            {
            }
        }
    }

    private string PathFor(long userId) => Path.Combine(_directory, $"user-{userId}.bin");

    private string DeviceKeyPath => Path.Combine(_directory, "device.key");

    private byte[] Protect(byte[] plain)
    {
        if (OperatingSystem.IsWindows())
            return ProtectedData.Protect(plain, null, DataProtectionScope.CurrentUser);

        return ProtectAes(plain);
    }

    private byte[] Unprotect(byte[] protectedBytes)
    {
        // Windows reads both layouts: a blob that starts with the magic bytes is treated as
        // AES-GCM, and anything else goes to DPAPI.
        if (OperatingSystem.IsWindows())
        {
            // New format: [magic 4][nonce 12][tag 16][cipher...]
            if (protectedBytes.Length >= 4 &&
                protectedBytes[0] == FnrkMagic0 && protectedBytes[1] == FnrkMagic1 &&
                protectedBytes[2] == FnrkMagic2 && protectedBytes[3] == FnrkMagic3)
            {
                return UnprotectAes(protectedBytes);
            }

            return ProtectedData.Unprotect(protectedBytes, null, DataProtectionScope.CurrentUser);
        }

        // Off Windows there is no DPAPI path, so a DPAPI blob fails the magic check here and
        // Retrieve returns null.
        return UnprotectAes(protectedBytes);
    }

    // Magic "FNRK" (0x46 0x4E 0x52 0x4B) + nonce(12) + tag(16) + ciphertext
    private static readonly byte FnrkMagic0 = 0x46;
    private static readonly byte FnrkMagic1 = 0x4E;
    private static readonly byte FnrkMagic2 = 0x52;
    private static readonly byte FnrkMagic3 = 0x4B;

    /// <summary>
    /// GCM ciphertext has the same length as the plaintext, so a 52-byte key gives an 84-byte blob.
    /// Each write gets its own random 12-byte nonce under the single device key.
    /// </summary>
    private byte[] ProtectAes(byte[] plain)
    {
        var key = LoadOrCreateDeviceKey();
        var nonce = RandomNumberGenerator.GetBytes(12);
        var cipher = new byte[plain.Length];
        var tag = new byte[16];
        using var aes = new AesGcm(key, tagSizeInBytes: 16);
        aes.Encrypt(nonce, plain, cipher, tag);

        var blob = new byte[4 + 12 + 16 + cipher.Length];
        blob[0] = FnrkMagic0;
        blob[1] = FnrkMagic1;
        blob[2] = FnrkMagic2;
        blob[3] = FnrkMagic3;
        Buffer.BlockCopy(nonce, 0, blob, 4, 12);
        Buffer.BlockCopy(tag, 0, blob, 16, 16);
        Buffer.BlockCopy(cipher, 0, blob, 32, cipher.Length);
        return blob;
    }

    private byte[] UnprotectAes(byte[] protectedBytes)
    {
        // The 32-byte header alone passes this check, so an empty ciphertext is accepted.
        if (protectedBytes.Length < 32 ||
            protectedBytes[0] != FnrkMagic0 || protectedBytes[1] != FnrkMagic1 ||
            protectedBytes[2] != FnrkMagic2 || protectedBytes[3] != FnrkMagic3)
        {
            throw new CryptographicException("Formato de bóveda local no reconocido.");
        }

        var key = LoadOrCreateDeviceKey();
        var nonce = protectedBytes.AsSpan(4, 12);
        var tag = protectedBytes.AsSpan(16, 16);
        var cipherSpan = protectedBytes.AsSpan(32);
        var plain = new byte[cipherSpan.Length];
        using var aes = new AesGcm(key, tagSizeInBytes: 16);
        // Decrypt throws when the tag does not verify, for example after device.key was
        // regenerated; Retrieve turns that into null.
        aes.Decrypt(nonce, cipherSpan, tag, plain);
        return plain;
    }

    /// <summary>
    /// A missing device.key, or one whose length is not 32 bytes, is replaced by a new random key.
    /// After that, every blob sealed with the old key fails to decrypt.
    /// </summary>
    private byte[] LoadOrCreateDeviceKey()
    {
        Directory.CreateDirectory(_directory);
        if (File.Exists(DeviceKeyPath))
        {
            // Tightens a key written before owner-only permissions; a key this user cannot chmod
            // (another owner, a read-only mount) is still read.
            if (!OperatingSystem.IsWindows())
            {
                try { File.SetUnixFileMode(DeviceKeyPath, UnixFileMode.UserRead | UnixFileMode.UserWrite); }
                catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }
            }
            var existing = File.ReadAllBytes(DeviceKeyPath);
            if (existing.Length == 32)
                return existing;
        }

        var key = RandomNumberGenerator.GetBytes(32);
        // On Windows the device key is written with default file permissions.
        if (OperatingSystem.IsWindows())
        {
            File.WriteAllBytes(DeviceKeyPath, key);
            return key;
        }

        // Owner-only permissions apply on creation and are reset when the file already existed.
        using (var stream = new FileStream(DeviceKeyPath, new FileStreamOptions
               {
                   Mode = FileMode.Create,
                   Access = FileAccess.Write,
                   UnixCreateMode = UnixFileMode.UserRead | UnixFileMode.UserWrite,
               }))
        {
            // Sets the mode through the open handle before any key byte is written.
            File.SetUnixFileMode(stream.SafeFileHandle, UnixFileMode.UserRead | UnixFileMode.UserWrite);
            stream.Write(key);
        }

        return key;
    }
}
