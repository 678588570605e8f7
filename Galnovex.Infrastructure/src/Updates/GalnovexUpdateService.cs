/*
 * Coordinates app-update checks: it runs the CheckForAppUpdate use case, caches the latest result,
 * records successful check times in the state store, and decides whether a result deserves a
 * prompt. Automatic checks are throttled. The first automatic check of a session runs regardless
 * of time; later ones run only once six hours have passed since the stored last check.
 * User-initiated checks skip the throttle. A one-slot semaphore lets only one check run at a time.
 */
using Galnovex.Application.Abstractions;
using Galnovex.Application.UseCases;
using Microsoft.Extensions.Logging;

namespace Galnovex.Infrastructure.Updates;

public sealed class GalnovexUpdateService : IUpdateService
{
    private static readonly TimeSpan AutomaticInterval = TimeSpan.FromHours(6);

    private readonly CheckForAppUpdate _check;
    private readonly IUpdateCheckStateStore _state;
    private readonly ILogger<GalnovexUpdateService> _logger;
    private readonly SemaphoreSlim _gate = new(1, 1);
    /// <summary>
    /// Set only after a successful automatic check. Until then the six-hour interval is ignored, so
    /// each session gets one real automatic check.
    /// </summary>
    private bool _sessionAutomaticCheckDone;

    public GalnovexUpdateService(
        CheckForAppUpdate check,
        IUpdateCheckStateStore state,
        ILogger<GalnovexUpdateService> logger)
    {
        _check = check;
        _state = state;
        _logger = logger;
    }

    public bool IsEnabled => true;

    public string FeedBaseUrl => UpdateConfig.TryResolveBaseUrl(out var url) ? url.TrimEnd('/') : "";

    public AppUpdateCheckResult? LastResult { get; private set; }

    public DateTimeOffset? LastCheckedAt => _state.LastCheckedAt;

    public async Task<AppUpdateCheckResult> CheckForUpdatesAsync(bool userInitiated = false, CancellationToken cancellationToken = default)
    {
        // A cheap pre-check that avoids waiting on the gate. When the check is skipped, it returns
        // the cached result, or a placeholder carrying a "recent check, skipped" message if
        // nothing is cached yet.
        if (!userInitiated && !ShouldRunAutomaticCheck())
            return LastResult ?? new AppUpdateCheckResult(
                true,
                false,
                "",
                null,
                "Comprobación reciente — omitida.");

        await _gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            // Repeated after acquiring the gate, because another caller may have finished an
            // automatic check while this one was waiting.
            if (!userInitiated && !ShouldRunAutomaticCheck())
                return LastResult ?? new AppUpdateCheckResult(
                    true,
                    false,
                    "",
                    null,
                    "Comprobación reciente — omitida.");

            var result = await _check.ExecuteAsync(cancellationToken).ConfigureAwait(false);
            LastResult = result;

            if (result.CheckSucceeded)
            {
                // Only successful checks advance the stored time, so after a failure the next
                // automatic call retries. User-initiated successes also move the time forward.
                // Example: an automatic success at 10:00 UTC makes a later automatic call at 14:00
                // skip and one at 16:00 run.
                await _state.SaveCheckAsync(DateTimeOffset.UtcNow, cancellationToken).ConfigureAwait(false);
                if (!userInitiated)
                    _sessionAutomaticCheckDone = true;
            }

            if (result.CheckSucceeded)
            {
                _logger.LogInformation(
                    "Update check platform result available={Available} current={Current} remote={Remote}",
                    result.UpdateAvailable,
                    result.CurrentVersion,
                    result.Release?.Version);
            }
            else
            {
                _logger.LogWarning("Update check failed: {Message}", result.Message);
            }

            return result;
        }
        finally
        {
            _gate.Release();
        }
    }

    public bool ShouldPrompt(AppUpdateCheckResult result)
    {
        if (!result.CheckSucceeded || !result.UpdateAvailable || result.Release is null)
            return false;
        // Suppresses the prompt only for the exact version that was dismissed (ignoring case), so
        // any other release prompts again.
        return !string.Equals(_state.DismissedOptionalVersion, result.Release.Version, StringComparison.OrdinalIgnoreCase);
    }

    public Task DismissOptionalUpdateAsync(CancellationToken cancellationToken = default)
    {
        // Dismisses the release from the most recent check. If there is no cached release version,
        // nothing is recorded.
        var version = LastResult?.Release?.Version;
        return string.IsNullOrWhiteSpace(version)
            ? Task.CompletedTask
            : _state.DismissOptionalAsync(version!, cancellationToken);
    }

    private bool ShouldRunAutomaticCheck()
    {
        if (!_sessionAutomaticCheckDone)
            return true;

        var last = _state.LastCheckedAt;
        return last is null || DateTimeOffset.UtcNow - last.Value >= AutomaticInterval;
    }
}
