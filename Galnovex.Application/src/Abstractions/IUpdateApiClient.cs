namespace Galnovex.Application.Abstractions;

/// <summary>Update feed: the latest published release for a platform, or null when none.</summary>
public interface IUpdateApiClient
{
    Task<AppUpdateRelease?> GetLatestAsync(string platform, CancellationToken ct = default);
}
