using Galnovex.Application.Abstractions;
using Galnovex.Application.Licensing;

namespace Galnovex.Application.UseCases;

/// <summary>Answer of the launch gate: whether the product may be used, and through what.</summary>
public sealed record ProductAccessResult(bool Allowed, ProductAccessMode Mode);

/// <summary>
/// Launch gate. Licensed only when the licence gate allows a validated licence; trial active only through a
/// trial session the server granted (a trial kept locally never grants access); expired when the trial session, server-granted or local, says
/// so or its end date has passed. Anything else is <see cref="ProductAccessMode.None"/>, not allowed.
/// </summary>
public sealed class EnsureProductAccess
{
    private readonly EnsureLicenseGate _licenseGate;
    private readonly ITrialSessionStore _trials;

    public EnsureProductAccess(EnsureLicenseGate licenseGate, ITrialSessionStore trials)
    {
        _licenseGate = licenseGate;
        _trials = trials;
    }

    public async Task<ProductAccessResult> ExecuteAsync(CancellationToken ct = default)
    {
        var license = await _licenseGate.ExecuteAsync(ct).ConfigureAwait(false);
        if (license.Allowed)
            return new(true, ProductAccessMode.Licensed);

        var trial = _trials.TryLoad();
        if (trial is null)
            return new(false, ProductAccessMode.None);

        var ended = trial.TrialEndsAt is { } ends && ends <= DateTimeOffset.UtcNow;
        if (string.Equals(trial.State, "TRIAL_EXPIRED", StringComparison.Ordinal)
            || (string.Equals(trial.State, "TRIAL_ACTIVE", StringComparison.Ordinal) && ended))
            return new(false, ProductAccessMode.TrialExpired);

        return string.Equals(trial.State, "TRIAL_ACTIVE", StringComparison.Ordinal) && trial.HasAccess && !LocalTrialSession.IsLocal(trial)
            ? new(true, ProductAccessMode.TrialActive)
            : new(false, ProductAccessMode.None);
    }
}
