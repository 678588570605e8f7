/*
 * Stores one license activation session as a JSON file under the app data root, with the license
 * key encrypted and the other fields kept as plain values. Save writes the whole record,
 * TouchValidated rewrites only the validation fields, TryLoad and TryGetLicenseKey read the record
 * back, and Clear deletes it. Every public method runs under the same lock and reads through
 * ReadDto, which turns a missing or unparsable file into null. The key is sealed with DPAPI on
 * Windows and with AES-GCM elsewhere, using a random 32-byte key kept in a file next to the
 * session.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Galnovex.Application.Abstractions;

namespace Galnovex.Infrastructure.Licensing;

public sealed class FileLicenseSessionStore : ILicenseSessionStore
{
    private readonly IAppDataPaths _paths;
    /// <summary>
    /// Serializes the public methods on this instance, so TouchValidated's read, modify and write
    /// cannot interleave with Save or Clear.
    /// </summary>
    private readonly object _gate = new();

    public FileLicenseSessionStore(IAppDataPaths paths)
    {
        _paths = paths;
    }

    /// <summary>
    /// Returns null when the file is absent, is not valid JSON, or has a blank DeviceId, so a
    /// stored key without a device id counts as no session.
    /// </summary>
    public LicenseSessionState? TryLoad()
    {
        lock (_gate)
        {
            var dto = ReadDto();
            if (dto is null || string.IsNullOrWhiteSpace(dto.DeviceId))
            {
                return null;
            }

            return ToState(dto);
        }
    }

    public string? TryGetLicenseKey()
    {
        lock (_gate)
        {
            var dto = ReadDto();
            if (dto is null || string.IsNullOrWhiteSpace(dto.KeyProtected))
            {
                return null;
            }

            // Any decoding failure is reported as null instead of an exception: bad base64, a
            // missing "FLIC" header, a DPAPI error, or an AES-GCM tag mismatch.
            try
            {
                return Unprotect(Convert.FromBase64String(dto.KeyProtected));
            }
            catch
            {
                return null;
            }
        }
    }

    public void Save(
        string licenseKey,
        string fullName,
        string email,
        string deviceId,
        string platform,
        string displayName,
        int deviceLimit,
        int devicesActive,
        string status,
        int? serverDeviceId = null)
    {
        lock (_gate)
        {
            Directory.CreateDirectory(LicenseDir);
            // The key is trimmed and uppercased before encryption, so TryGetLicenseKey returns the
            // normalized form; for example " abcd-1234 " comes back as "ABCD-1234".
            var keyPlain = Encoding.UTF8.GetBytes(licenseKey.Trim().ToUpperInvariant());
            var protectedBytes = Protect(keyPlain);
            var dto = new SessionDto
            {
                KeyProtected = Convert.ToBase64String(protectedBytes),
                MaskedKey = Mask(licenseKey),
                FullName = fullName,
                Email = email,
                DeviceId = deviceId,
                ServerDeviceId = serverDeviceId,
                Platform = platform,
                DisplayName = displayName,
                DeviceLimit = deviceLimit,
                DevicesActive = devicesActive,
                Status = status,
                LastValidatedUtc = DateTimeOffset.UtcNow.ToString("O")
            };

            // The file is replaced as a whole, and any earlier session, including its key, is
            // discarded.
            File.WriteAllText(SessionPath, JsonSerializer.Serialize(dto, new JsonSerializerOptions { WriteIndented = true }));
        }
    }

    /// <summary>
    /// Does nothing when no readable session exists; the protected key, the masked key and the
    /// identity fields are written back unchanged.
    /// </summary>
    public void TouchValidated(int deviceLimit, int devicesActive, string status)
    {
        lock (_gate)
        {
            var dto = ReadDto();
            if (dto is null)
            {
                return;
            }

            dto.DeviceLimit = deviceLimit;
            dto.DevicesActive = devicesActive;
            dto.Status = status;
            dto.LastValidatedUtc = DateTimeOffset.UtcNow.ToString("O");
            File.WriteAllText(SessionPath, JsonSerializer.Serialize(dto, new JsonSerializerOptions { WriteIndented = true }));
        }
    }

    /// <summary>
    /// Delete errors are swallowed, so the file can survive a failed Clear and a later TryLoad will
    /// still return it.
    /// </summary>
    public void Clear()
    {
        lock (_gate)
        {
            try
            {
                if (File.Exists(SessionPath))
                {
                    File.Delete(SessionPath);
                }
            }
            catch
            {
                // Ignorar bloqueo transitorio.
            }
        }
    }

    /// <summary>
    /// Callers hold _gate. Default serializer options are used here, so property names must match
    /// the SessionDto names exactly as Save writes them.
    /// </summary>
    private SessionDto? ReadDto()
    {
        try
        {
            if (!File.Exists(SessionPath))
            {
                return null;
            }

            var raw = File.ReadAllText(SessionPath);
            return JsonSerializer.Deserialize<SessionDto>(raw);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Missing values get fallbacks: DeviceId becomes "", Platform becomes "desktop" and Status
    /// becomes "active", and an unparsable timestamp becomes null. IsActivated only checks that a
    /// protected key string is present and does not decrypt it.
    /// </summary>
    private static LicenseSessionState ToState(SessionDto dto)
    {
        DateTimeOffset? lastValidated = null;
        if (!string.IsNullOrWhiteSpace(dto.LastValidatedUtc) && DateTimeOffset.TryParse(dto.LastValidatedUtc, out var parsed))
        {
            lastValidated = parsed;
        }

        return new LicenseSessionState
        {
            IsActivated = !string.IsNullOrWhiteSpace(dto.KeyProtected),
            MaskedKey = dto.MaskedKey,
            FullName = dto.FullName,
            Email = dto.Email,
            DeviceId = dto.DeviceId ?? "",
            ServerDeviceId = dto.ServerDeviceId,
            Platform = dto.Platform ?? "desktop",
            DisplayName = dto.DisplayName,
            DeviceLimit = dto.DeviceLimit,
            DevicesActive = dto.DevicesActive,
            LastValidatedUtc = lastValidated,
            Status = dto.Status ?? "active"
        };
    }

    private string LicenseDir => Path.Combine(_paths.RootDirectory, "license");
    private string SessionPath => Path.Combine(LicenseDir, "session.json");
    /// <summary>
    /// Holds the 32-byte AES key used on platforms other than Windows, in the same directory as the
    /// session file.
    /// </summary>
    private string DeviceKeyPath => Path.Combine(LicenseDir, "vault.key");

    /// <summary>
    /// Shows only the first and last dash-separated groups. For example, "abcd-1111-2222-wxyz"
    /// becomes "ABCD-••••-••••-WXYZ", while any key shorter than 12 characters, or with a group
    /// count other than four, gets the fixed placeholder.
    /// </summary>
    private static string Mask(string key)
    {
        var k = key.Trim().ToUpperInvariant();
        if (k.Length < 12)
        {
            return "GALNOVEX-••••-••••-••••";
        }

        var parts = k.Split('-');
        if (parts.Length == 4)
        {
            return $"{parts[0]}-••••-••••-{parts[3]}";
        }

        return "GALNOVEX-••••-••••-••••";
    }

    /// <summary>
    /// Outside Windows, the output layout is the "FLIC" header in bytes 0–3, the 12-byte nonce in
    /// bytes 4–15, the 16-byte tag in bytes 16–31, and then the ciphertext. For a 19-byte key, that
    /// is 51 bytes in total.
    /// </summary>
    private byte[] Protect(byte[] plain)
    {
        if (OperatingSystem.IsWindows())
        {
            return ProtectedData.Protect(plain, null, DataProtectionScope.CurrentUser);
        }

        var key = LoadOrCreateVaultKey();
        var nonce = RandomNumberGenerator.GetBytes(12);
        var cipher = new byte[plain.Length];
        var tag = new byte[16];
        using var aes = new AesGcm(key, 16);
        aes.Encrypt(nonce, plain, cipher, tag);
        var output = new byte[4 + 12 + 16 + cipher.Length];
        output[0] = (byte)'F';
        output[1] = (byte)'L';
        output[2] = (byte)'I';
        output[3] = (byte)'C';
        Buffer.BlockCopy(nonce, 0, output, 4, 12);
        Buffer.BlockCopy(tag, 0, output, 16, 16);
        Buffer.BlockCopy(cipher, 0, output, 32, cipher.Length);
        return output;
    }

    /// <summary>
    /// On Windows, a blob starting with "FLIC" falls through to the AES-GCM path below and anything
    /// else goes to DPAPI. On other platforms, only the "FLIC" layout of at least 32 bytes is
    /// accepted.
    /// </summary>
    private string Unprotect(byte[] protectedBytes)
    {
        if (OperatingSystem.IsWindows())
        {
            if (protectedBytes.Length >= 4
                && protectedBytes[0] == (byte)'F'
                && protectedBytes[1] == (byte)'L'
                && protectedBytes[2] == (byte)'I'
                && protectedBytes[3] == (byte)'C')
            {
                // Legacy en Windows por compatibilidad.
            }
            else
            {
                var plainDpapi = ProtectedData.Unprotect(protectedBytes, null, DataProtectionScope.CurrentUser);
                return Encoding.UTF8.GetString(plainDpapi);
            }
        }

        if (protectedBytes.Length < 32
            || protectedBytes[0] != (byte)'F'
            || protectedBytes[1] != (byte)'L'
            || protectedBytes[2] != (byte)'I'
            || protectedBytes[3] != (byte)'C')
        {
            throw new CryptographicException("Bóveda de licencia ilegible.");
        }

        // If vault.key is missing or is not 32 bytes long, a new random key is written here.
        // Decrypt then fails its tag check and throws, which TryGetLicenseKey reports as null.
        var key = LoadOrCreateVaultKey();
        var nonce = protectedBytes.AsSpan(4, 12);
        var tag = protectedBytes.AsSpan(16, 16);
        var cipher = protectedBytes.AsSpan(32);
        var plain = new byte[cipher.Length];
        using var aes = new AesGcm(key, 16);
        aes.Decrypt(nonce, cipher, tag, plain);
        return Encoding.UTF8.GetString(plain);
    }

    /// <summary>
    /// A key file of any length other than 32 bytes is overwritten with a fresh key, which makes
    /// every blob sealed with the previous key undecryptable.
    /// </summary>
    private byte[] LoadOrCreateVaultKey()
    {
        Directory.CreateDirectory(LicenseDir);
        if (File.Exists(DeviceKeyPath))
        {
            var existing = File.ReadAllBytes(DeviceKeyPath);
            if (existing.Length == 32)
            {
                return existing;
            }
        }

        var key = RandomNumberGenerator.GetBytes(32);
        File.WriteAllBytes(DeviceKeyPath, key);
        return key;
    }

    private sealed class SessionDto
    {
        public string? KeyProtected { get; set; }
        public string? MaskedKey { get; set; }
        public string? FullName { get; set; }
        public string? Email { get; set; }
        public string? DeviceId { get; set; }
        public int? ServerDeviceId { get; set; }
        public string? Platform { get; set; }
        public string? DisplayName { get; set; }
        public int DeviceLimit { get; set; }
        public int DevicesActive { get; set; }
        public string? Status { get; set; }
        public string? LastValidatedUtc { get; set; }
    }
}
