/*
 * Checks email and password against the local auth store. On success it records the login, binds
 * the session and asks the onboarding wizard store whether to route to onboarding.
 */
using Galnovex.Application.Abstractions;

namespace Galnovex.Application.UseCases;

/// <summary>
/// Autentica por email + contraseña contra la BD local.
/// En éxito: vincula sesión (<see cref="IAuthSession"/>) y refresca <c>last_login_at</c>.
/// </summary>
public sealed class LoginUser
{
    private readonly IAuthStore _store;
    private readonly IAuthSession _session;
    private readonly IOnboardingWizardStore _wizard;

    public LoginUser(IAuthStore store, IAuthSession session, IOnboardingWizardStore wizard)
    {
        _store = store;
        _session = session;
        _wizard = wizard;
    }

    /// <returns>
    /// <c>(true, null, userId, goOnboarding)</c> en éxito.
    /// <c>(false, "mensaje user-facing", 0, false)</c> en fallo.
    /// </returns>
    public async Task<(bool ok, string? error, long userId, bool goOnboarding)> ExecuteAsync(
        string email,
        string password,
        bool remember,
        CancellationToken ct = default)
    {
        // The email is trimmed and lower-cased before lookup. Empty input, an unknown email and a
        // wrong password all return the same message.
        email = (email ?? "").Trim().ToLowerInvariant();
        password ??= "";

        if (string.IsNullOrWhiteSpace(email) || string.IsNullOrWhiteSpace(password))
            return (false, "Credenciales inválidas.", 0, false);

        AuthUserRecord? user = await _store.FindByEmailAsync(email, ct).ConfigureAwait(false);
        if (user is null)
            return (false, "Credenciales inválidas.", 0, false);

        bool validPassword = await _store.VerifyPasswordAsync(user.Id, password, ct).ConfigureAwait(false);
        if (!validPassword)
            return (false, "Credenciales inválidas.", 0, false);

        // The last login is touched before the session is bound, and both happen before the wizard
        // checks.
        await _store.TouchLastLoginAsync(user.Id, ct).ConfigureAwait(false);
        _session.Bind(user.Id, user.Email, user.Name, remember);

        // The second call runs only when the first returns false. If either returns true,
        // goOnboarding is false; only when both return false is it true.
        bool needsWizard = await _wizard.EnsureLaunchStateAsync(user.Id, ct).ConfigureAwait(false);
        if (!needsWizard)
            needsWizard = await _wizard.IsWizardCompleteAsync(user.Id, ct).ConfigureAwait(false);

        return needsWizard
            ? (true, null, user.Id, false)
            : (true, null, user.Id, true);
    }
}
