/*
 * Picks the start screen. A restored session whose user still exists with a password hash goes
 * through the wizard checks. A stale session is cleared, and the choice falls to Login when any
 * user is registered or Register when none is.
 */
using Galnovex.Application.Abstractions;

namespace Galnovex.Application.UseCases;

/// <summary>
/// Decide en el arranque qué pantalla mostrar: sesión válida y asistente ya hecho,
/// sesión válida pero asistente pendiente, o login (hay cuentas) / registro (no hay ninguna).
/// </summary>
public sealed class ResolveAuthLaunch
{
    private readonly IAuthStore _store;
    private readonly IAuthSession _session;
    private readonly IOnboardingWizardStore _wizard;

    public ResolveAuthLaunch(IAuthStore store, IAuthSession session, IOnboardingWizardStore wizard)
    {
        _store = store;
        _session = session;
        _wizard = wizard;
    }

    public async Task<AuthLaunchDecision> ExecuteAsync(CancellationToken ct = default)
    {
        if (await _session.TryRestoreAsync(ct).ConfigureAwait(false)
            && _session.UserId is long uid)
        {
            AuthUserRecord? user = await _store.FindByIdAsync(uid, ct).ConfigureAwait(false);
            if (user is null || string.IsNullOrWhiteSpace(user.PasswordHash))
                await _session.ClearAsync(ct).ConfigureAwait(false);
            else
            {
                // The second call runs only when the first returns false. A true from either
                // yields MainApp, and false from both yields Onboarding.
                bool needsWizard = await _wizard.EnsureLaunchStateAsync(uid, ct).ConfigureAwait(false);
                if (!needsWizard)
                    needsWizard = await _wizard.IsWizardCompleteAsync(uid, ct).ConfigureAwait(false);
                return needsWizard
                    ? AuthLaunchDecision.MainApp
                    : AuthLaunchDecision.Onboarding;
            }
        }

        return await _store.HasRegisteredUsersAsync(ct).ConfigureAwait(false)
            ? AuthLaunchDecision.Login
            : AuthLaunchDecision.Register;
    }
}
