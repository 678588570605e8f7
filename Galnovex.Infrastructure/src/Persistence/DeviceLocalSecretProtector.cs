using System.Security.Cryptography;

namespace Galnovex.Infrastructure.Persistence;

/// <summary>
/// Encrypts small secrets for this device only, as <see cref="Licensing.FileLicenseSessionStore"/>
/// does for the licence key: DPAPI (current user) on Windows, elsewhere AES-GCM with a random
/// 32-byte <c>device.key</c> kept in the given directory.
/// </summary>
internal static class DeviceLocalSecretProtector
{
    private static ReadOnlySpan<byte> Marker => "GDLS"u8;

    /// <summary>Layout off Windows: 4-byte marker, 12-byte nonce, 16-byte tag, ciphertext.</summary>
    public static byte[] Protect(byte[] plain, string directory)
    {
        if (OperatingSystem.IsWindows())
            return ProtectedData.Protect(plain, null, DataProtectionScope.CurrentUser);

        var nonce = RandomNumberGenerator.GetBytes(12);
        var output = new byte[32 + plain.Length];
        Marker.CopyTo(output);
        nonce.CopyTo(output, 4);
        using var aes = new AesGcm(LoadOrCreateKey(directory), 16);
        aes.Encrypt(nonce, plain, output.AsSpan(32), output.AsSpan(16, 16));
        return output;
    }

    /// <summary>Reverses <see cref="Protect"/>; throws when the data is not readable with this device's key.</summary>
    public static byte[] Unprotect(byte[] cipher, string directory)
    {
        var marked = cipher.Length >= 32 && cipher.AsSpan(0, 4).SequenceEqual(Marker);
        if (OperatingSystem.IsWindows() && !marked)
            return ProtectedData.Unprotect(cipher, null, DataProtectionScope.CurrentUser);
        if (!marked)
            throw new CryptographicException("Secreto local ilegible.");

        var plain = new byte[cipher.Length - 32];
        using var aes = new AesGcm(LoadOrCreateKey(directory), 16);
        aes.Decrypt(cipher.AsSpan(4, 12), cipher.AsSpan(32), cipher.AsSpan(16, 16), plain);
        return plain;
    }

    private static byte[] LoadOrCreateKey(string directory)
    {
        Directory.CreateDirectory(directory);
        var path = Path.Combine(directory, "device.key");
        if (File.Exists(path) && File.ReadAllBytes(path) is { Length: 32 } existing)
            return existing;
        var key = RandomNumberGenerator.GetBytes(32);
        File.WriteAllBytes(path, key);
        return key;
    }
}
