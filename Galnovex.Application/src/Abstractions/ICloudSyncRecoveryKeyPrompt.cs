namespace Galnovex.Application.Abstractions;

/// <summary>Asks the user for the recovery key; null when cancelled.</summary>
public interface ICloudSyncRecoveryKeyPrompt
{
    Task<string?> RequestRecoveryKeyAsync(long userId, CancellationToken ct = default);
}
