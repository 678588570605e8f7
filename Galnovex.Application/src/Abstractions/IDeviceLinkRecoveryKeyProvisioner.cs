namespace Galnovex.Application.Abstractions;

/// <summary>Stores the recovery key carried, wrapped, by a device-link token; true when stored.</summary>
public interface IDeviceLinkRecoveryKeyProvisioner
{
    Task<bool> TryProvisionFromDeviceLinkAsync(long userId, string? wrappedRecoveryKey, string? nonce, string? jti, CancellationToken ct = default);
}
