namespace Galnovex.Sync;

/// <summary>
/// Unwraps the recovery key that Desktop embeds in the device-link QR token. The wrapping scheme
/// is not part of these sources, so the blob stays opaque and nothing is unwrapped: provisioning
/// then reports false and the user types the key instead.
/// </summary>
public static class DeviceLinkRecoveryKeyTransfer
{
    /// <summary>Always null: the wrapped key, nonce and jti are passed through undecoded.</summary>
    public static string? TryUnwrap(string wrapped, string? nonce, string? jti) => null;
}
