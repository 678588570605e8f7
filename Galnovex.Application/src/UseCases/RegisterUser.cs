using Galnovex.Application.Abstractions;

namespace Galnovex.Application.UseCases;

/// <summary>
/// Registra una nueva cuenta local. Valida unicidad de email.
/// Tras registrarse vincula la sesión.
/// </summary>
public sealed class RegisterUser
{
    private readonly IAuthStore _store;
    private readonly IAuthSession _session;

    public RegisterUser(IAuthStore store, IAuthSession session)
    {
        _store = store;
        _session = session;
    }

    /// <returns>
    /// En éxito: <c>ok=true, newUserId &gt; 0</c>. En fallo:
    /// <c>ok=false, newUserId=0</c> + mensaje apto para mostrar al usuario.
    /// </returns>
    public async Task<(bool ok, string? error, long newUserId)> ExecuteAsync(
        string name,
        string email,
        string password,
        string passwordConfirmation,
        CancellationToken ct = default)
    {
        // Null inputs become empty strings so the checks below never see null; emails are stored
        // trimmed and lower-cased.
        name = (name ?? "").Trim();
        email = (email ?? "").Trim().ToLowerInvariant();
        password ??= "";
        passwordConfirmation ??= "";

        // The name must be non-blank and at most 120 characters after trimming.
        if (string.IsNullOrWhiteSpace(name) || name.Length > 120)
            return (false, "El nombre es obligatorio (máx. 120).", 0);

        // Validación básica de email (no estricta)
        if (string.IsNullOrWhiteSpace(email) || !email.Contains('@') || email.Length > 160)
            return (false, "El correo electrónico no es válido.", 0);

        // The minimum length here is 6, while a reset requires 8.
        if (password.Length < 6)
            return (false, "La contraseña debe tener al menos 6 caracteres.", 0);

        if (!string.Equals(password, passwordConfirmation, StringComparison.Ordinal))
            return (false, "Las contraseñas no coinciden.", 0);

        // The email is checked before writing so a duplicate gets a specific message instead of
        // the generic failure below.
        if (await _store.EmailExistsAsync(email, ct).ConfigureAwait(false))
            return (false, "Este email ya está registrado. Usa Iniciar sesión.", 0);

        try
        {
            // The session is bound only after the store returns an id, and it is always
            // remembered.
            long newId = await _store.RegisterAsync(name, email, password, ct).ConfigureAwait(false);
            _session.Bind(newId, email, name, remember: true);
            return (true, null, newId);
        }
        catch (Exception)
        {
            // Any store failure becomes a user-facing message; the exception detail is not
            // returned.
            return (false, "No se pudo crear la cuenta en este equipo. Reintenta o usa Iniciar sesión.", 0);
        }
    }
}
