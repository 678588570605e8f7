/*
 * Signs in through a device link token. It prepares the local database and validates the token,
 * then resolves or creates the matching local user. It registers a license seat when the token
 * carries a key, consumes the token, binds a remembered session and caches the recovery key data.
 * With a provisioner and a token holding wrapped key and nonce, it also provisions the local
 * recovery key. Failures before the session bind return a Spanish message with user id 0.
 */
using Galnovex.Application.Abstractions;
using Galnovex.Application.DeviceLink;

namespace Galnovex.Application.UseCases;

public sealed class LoginViaDeviceLink
{
    private readonly DeviceLinkService _deviceLink;
    private readonly IAuthStore _store;
    private readonly IAuthSession _session;
    private readonly RegisterLinkedDeviceSeat _registerSeat;
    private readonly IAppDataPaths _paths;
    private readonly IDeviceLinkRecoveryKeyProvisioner? _recoveryProvisioner;

    public LoginViaDeviceLink(
        DeviceLinkService deviceLink,
        IAuthStore store,
        IAuthSession session,
        RegisterLinkedDeviceSeat registerSeat,
        IAppDataPaths paths,
        IDeviceLinkRecoveryKeyProvisioner? recoveryProvisioner = null)
    {
        _deviceLink = deviceLink;
        _store = store;
        _session = session;
        _registerSeat = registerSeat;
        _paths = paths;
        _recoveryProvisioner = recoveryProvisioner;
    }

    public async Task<(bool ok, string? error, long userId)> ExecuteAsync(string? rawToken,
        CancellationToken ct = default)
    {
        try
        {
            // The database file must exist before any store lookup below.
            _paths.EnsureDatabaseFile();
        }
        catch (Exception ex)
        {
            return (false, "No se pudo preparar la base de datos en este dispositivo: " + ex.Message, 0);
        }

        DeviceLinkAcceptResult validated = _deviceLink.Validate(rawToken);
        if (!validated.Success)
            return (false, validated.Error ?? "Código de vinculación inválido.", 0);

        AuthUserRecord? user = await ResolveLocalUserAsync(validated, ct).ConfigureAwait(false);
        // A user without a password hash gets the same message as a missing user.
        if (user is null || string.IsNullOrWhiteSpace(user.PasswordHash))
        {
            return (false,
                "No hay una cuenta local para «" + validated.Email +
                "» y ya existen otras cuentas en este dispositivo. " +
                "Inicia sesión con esa cuenta o restaura una copia del mismo perfil.",
                0);
        }

        // A seat error aborts before the token is consumed.
        if (!string.IsNullOrWhiteSpace(validated.LicenseKey))
        {
            string? seatError =
                await _registerSeat.TryRegisterAsync(validated.LicenseKey!, ct).ConfigureAwait(false);
            if (!string.IsNullOrWhiteSpace(seatError))
                return (false, seatError, 0);
        }

        // Consumption happens only after the user and seat checks succeed. A false result is
        // reported as an already used code.
        if (!_deviceLink.TryConsume(validated.Jti, user.Email, user.Name, user.Id))
            return (false, "Este código ya fue utilizado.", 0);

        _session.Bind(user.Id, user.Email, user.Name, remember: true);
        await _store.TouchLastLoginAsync(user.Id, ct).ConfigureAwait(false);

        // Cachea la wrappedRecoveryKey del QR para poder rotarla más adelante.
        DeviceLinkQrRecoveryCache.Save(
            _paths,
            user.Id,
            validated.WrappedRecoveryKey,
            validated.Nonce,
            validated.Jti);

        // Si tenemos el wrapped + nonce + jti, aprovisionamos la Clave FNTY
        // local para este dispositivo.
        if (_recoveryProvisioner is not null
            && !string.IsNullOrWhiteSpace(validated.WrappedRecoveryKey)
            && !string.IsNullOrWhiteSpace(validated.Nonce))
        {
            // Unlike the other awaits here, this one resumes on the captured context.
            await _recoveryProvisioner
                .TryProvisionFromDeviceLinkAsync(
                    user.Id, validated.WrappedRecoveryKey!, validated.Nonce!, validated.Jti, ct)
                .ConfigureAwait(continueOnCapturedContext: true);
        }

        return (true, null, user.Id);
    }

    private async Task<AuthUserRecord?> ResolveLocalUserAsync(
        DeviceLinkAcceptResult validated,
        CancellationToken ct)
    {
        // Lookup order is by email first. The token's user id is used only if that account's email
        // matches the token's email case-insensitively. Both paths require a password hash.
        AuthUserRecord? byEmail = await _store.FindByEmailAsync(validated.Email, ct).ConfigureAwait(false);
        if (byEmail is not null && !string.IsNullOrWhiteSpace(byEmail.PasswordHash))
            return byEmail;

        AuthUserRecord? byId = await _store.FindByIdAsync(validated.UserId, ct).ConfigureAwait(false);
        if (byId is not null
            && !string.IsNullOrWhiteSpace(byId.PasswordHash)
            && string.Equals(byId.Email, validated.Email, StringComparison.OrdinalIgnoreCase))
        {
            return byId;
        }

        // A new account is created only on a device with no registered users. Otherwise null leads
        // to the no-local-account message.
        if (await _store.HasRegisteredUsersAsync(ct).ConfigureAwait(false))
            return null;

        // The new account gets a random password of 64 hex characters from 32 random bytes, passed
        // only to RegisterAsync.
        string throwawayPassword = Convert.ToHexString(
            System.Security.Cryptography.RandomNumberGenerator.GetBytes(32));
        long newId = await _store
            .RegisterAsync(validated.DisplayName, validated.Email, throwawayPassword, ct)
            .ConfigureAwait(false);

        return await _store.FindByIdAsync(newId, ct).ConfigureAwait(false);
    }
}
