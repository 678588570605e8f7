using Galnovex.Application.Abstractions;

namespace Galnovex.Application.UseCases;

/// <summary>Sends a trial analytics event (e.g. "trial_completed"). Best-effort: a failure is not reported.</summary>
public sealed class RecordTrialAnalyticsEvent
{
    private readonly ITrialApiClient _api;

    public RecordTrialAnalyticsEvent(ITrialApiClient api) => _api = api;

    public async Task ExecuteAsync(string email, string eventName, CancellationToken ct = default)
    {
        email = (email ?? "").Trim().ToLowerInvariant();
        if (email.Length == 0 || string.IsNullOrWhiteSpace(eventName))
            return;

        try
        {
            await _api.RecordEventAsync(email, eventName, ct).ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Analytics never block the flow that records them.
        }
    }
}
