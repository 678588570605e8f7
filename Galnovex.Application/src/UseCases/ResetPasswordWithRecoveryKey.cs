/*
 * Resets a local account password once the recovery ownership proof accepts the given key for that
 * account. Input is normalised first. It is then checked for an email containing '@', a new
 * password of at least eight characters and a matching confirmation, before the user is looked up.
 */
using Galnovex.Application.Abstractions;

namespace Galnovex.Application.UseCases;

/// <summary>
/// Restablece la contraseña solo en base de datos cuando el usuario prueba posesión de la
/// Clave FNTY.
/// </summary>
public sealed class ResetPasswordWithRecoveryKey
{
    private readonly IAuthStore _store;
    private readonly IRecoveryKeyOwnershipProof _proof;

    public ResetPasswordWithRecoveryKey(IAuthStore store, IRecoveryKeyOwnershipProof proof)
    {
        _store = store;
        _proof = proof;
    }

    public async Task<(bool ok, string? error)> ExecuteAsync(
        string email,
        string? recoveryKey,
        string newPassword,
        string newPasswordConfirmation,
        CancellationToken ct = default)
    {
        email = (email ?? "").Trim().ToLowerInvariant();
        recoveryKey ??= "";
        newPassword ??= "";
        newPasswordConfirmation ??= "";

        if (string.IsNullOrWhiteSpace(email) || !email.Contains('@'))
            return (false, "Ingresa el correo de tu cuenta.");
        if (newPassword.Length < 8)
            return (false, "La nueva contraseña debe tener al menos 8 caracteres.");
        if (!string.Equals(newPassword, newPasswordConfirmation, StringComparison.Ordinal))
            return (false, "Las contraseñas no coinciden.");

        AuthUserRecord? user = await _store.FindByEmailAsync(email, ct).ConfigureAwait(false);
        // An unknown email and an account without a password hash share one message.
        if (user is null || string.IsNullOrWhiteSpace(user.PasswordHash))
            return (false, "No se pudo verificar la cuenta con esos datos. Revisa el correo y la Clave FNTY.");

        // An empty recovery key is still passed to the proof. Only InvalidOperationException from
        // the proof or the reset becomes a returned message; other exceptions propagate.
        try
        {
            await _proof.ProveAsync(user.Id, recoveryKey, ct).ConfigureAwait(false);
        }
        catch (InvalidOperationException ex)
        {
            return (false, ex.Message);
        }

        try
        {
            await _store.ResetPasswordAsync(user.Id, newPassword, ct).ConfigureAwait(false);
        }
        catch (InvalidOperationException ex)
        {
            return (false, ex.Message);
        }

        return (true, null);
    }
}
