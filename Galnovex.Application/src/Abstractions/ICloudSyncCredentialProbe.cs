namespace Galnovex.Application.Abstractions;

/// <summary>Tells whether this device holds the user's recovery key.</summary>
public interface ICloudSyncCredentialProbe
{
    bool HasRecoveryKeyInVault(long userId);
}
