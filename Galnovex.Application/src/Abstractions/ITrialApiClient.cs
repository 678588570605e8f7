namespace Galnovex.Application.Abstractions;

/// <summary>Trial server: start a trial, read its status, record trial events.</summary>
public interface ITrialApiClient
{
    Task<TrialApiResponse> StartAsync(string fullName, string email, string deviceId, string platform, CancellationToken ct = default);
    Task<TrialApiResponse> GetStatusAsync(string email, CancellationToken ct = default);
    Task RecordEventAsync(string email, string eventName, CancellationToken ct = default);
}
