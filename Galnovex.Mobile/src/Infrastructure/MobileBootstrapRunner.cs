/*
 * Makes app startup run the bootstrap service once per process and shares the outcome. A caller
 * first gets the result cached in MobileAppState, then any task already in flight, and only
 * otherwise starts a new run. That run stores its result in the state object whether it succeeded
 * or failed, so a failure is also returned later without retrying.
 */
using Microsoft.Extensions.DependencyInjection;

namespace Galnovex.Mobile.Infrastructure;

/// <summary>Runs bootstrap once; subsequent calls return cached result.</summary>
public static class MobileBootstrapRunner
{
    private static Task<MobileBootstrapResult>? _running;

    public static Task<MobileBootstrapResult> EnsureAsync(IServiceProvider services, CancellationToken ct = default)
    {
        var state = services.GetRequiredService<MobileAppState>();
        if (state.Bootstrap is { } cached)
            return Task.FromResult(cached);

        var inflight = Volatile.Read(ref _running);
        if (inflight is not null)
            return inflight;

        var task = RunCoreAsync(services, ct);
        // If two callers race, the task published first wins and both callers receive it.
        return Interlocked.CompareExchange(ref _running, task, null) ?? task;
    }

    private static async Task<MobileBootstrapResult> RunCoreAsync(IServiceProvider services, CancellationToken ct)
    {
        var state = services.GetRequiredService<MobileAppState>();
        if (state.Bootstrap is { } cached)
            return cached;

        var service = services.GetRequiredService<MobileBootstrapService>();
        var result = await service.InitializeAsync(ct).ConfigureAwait(false);
        state.Bootstrap = result;
        return result;
    }
}
