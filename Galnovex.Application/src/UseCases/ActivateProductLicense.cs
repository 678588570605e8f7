/*
 * Activates a license on this device for the first time, stopping at the first failed step with a
 * Spanish message and an error code. It first cleans up and checks the typed name, email and key
 * locally. It then asks the licensing API to validate the key and checks that the typed email and
 * name match the customer the server returns. Only after that does it register this device with
 * the server and persist the session through the store. Network exceptions become "network_error".
 * MapServerMessage is internal and is also used by EnsureLicenseGate.
 */
using System.Text.RegularExpressions;
using Galnovex.Application.Abstractions;
using Galnovex.Application.Licensing;

namespace Galnovex.Application.UseCases;

/// <summary>
/// First-time activation: validar licencia + binding de dispositivo.
/// Datos deben coincidir con la fila de la licencia en la BD de licencias.
/// </summary>
public sealed class ActivateProductLicense
{
    private readonly ILicensingApiClient _api;
    private readonly ILicenseSessionStore _store;
    private readonly IAppDataPaths _paths;

    public ActivateProductLicense(ILicensingApiClient api, ILicenseSessionStore store, IAppDataPaths paths)
    {
        _api = api;
        _store = store;
        _paths = paths;
    }

    public async Task<LicenseActivateResult> ExecuteAsync(
        string fullName,
        string email,
        string licenseKey,
        int? replaceDeviceId = null,
        CancellationToken ct = default)
    {
        // The name keeps its case here. NamesMatch lowercases both sides later, so case never
        // affects the name check.
        fullName = (fullName ?? "").Trim();
        email = (email ?? "").Trim().ToLowerInvariant();
        // Keys are normalized before the format check, so " galnovex-ab12-cd34-ef56 " becomes
        // "GALNOVEX-AB12-CD34-EF56" and passes.
        licenseKey = NormalizeKey(licenseKey);

        // The 120-character limit is measured after trimming.
        if (string.IsNullOrWhiteSpace(fullName) || fullName.Length > 120)
            return LicenseActivateResult.Fail("El nombre completo es obligatorio.", "validation_error");
        // This is only a presence check for '@'. The real check is the later comparison with the
        // server's customer email.
        if (string.IsNullOrWhiteSpace(email) || !email.Contains('@'))
            return LicenseActivateResult.Fail("El correo electrónico no es válido.", "validation_error");
        if (!IsKeyFormat(licenseKey))
            return LicenseActivateResult.Fail("El formato de licencia no es válido (GALNOVEX-XXXX-XXXX-XXXX).", "validation_error");

        LicensingValidateResponse validated;
        try
        {
            validated = await _api.ValidateAsync(licenseKey, ct).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            return LicenseActivateResult.Fail("No se pudo contactar el servidor de licencias: " + ex.Message, "network_error");
        }

        // Both Ok and Valid must be true; a reply with Ok true but Valid false still fails, using
        // the server's error code.
        if (!validated.Ok || !validated.Valid)
            return LicenseActivateResult.Fail(MapServerMessage(validated.ErrorCode, validated.Message), validated.ErrorCode);
        // A valid key alone is not enough: the typed email and name must also match the server's
        // customer record.
        if (!EmailsMatch(email, validated.CustomerEmail))
            return LicenseActivateResult.Fail("El correo no corresponde a esta licencia.", "customer_mismatch");
        if (!NamesMatch(fullName, validated.CustomerFullName))
            return LicenseActivateResult.Fail("El nombre no corresponde a esta licencia.", "customer_mismatch");

        var platform = LicenseDeviceIdentity.ResolvePlatform();
        // The device identity is only resolved after server validation and the customer checks
        // have passed.
        var deviceId = LicenseDeviceIdentity.EnsureDeviceId(_paths);
        var displayName = LicenseDeviceIdentity.DefaultDisplayName(platform);

        LicensingActivateResponse server;
        try
        {
            // replaceDeviceId is passed through unchanged and is null for a plain activation.
            server = await _api.ActivateDeviceAsync(licenseKey, deviceId, platform, displayName, replaceDeviceId, ct)
                .ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            return LicenseActivateResult.Fail("No se pudo activar el dispositivo: " + ex.Message, "network_error");
        }

        if (!server.Ok || !server.Activated)
        {
            // DevicesAtLimit is forwarded only on this failure path.
            return LicenseActivateResult.Fail(
                MapServerMessage(server.ErrorCode, server.Message),
                server.ErrorCode,
                server.DevicesAtLimit);
        }

        // If the activate reply has no positive limit, the device limit falls back to the validate
        // reply. For example, activate 0 and validate 3 stores 3. A null license status is stored
        // as "active".
        _store.Save(
            licenseKey,
            fullName,
            email,
            deviceId,
            platform,
            displayName,
            server.DeviceLimit > 0 ? server.DeviceLimit : validated.DeviceLimit,
            server.DevicesActive,
            validated.LicenseStatus ?? "active",
            server.ServerDeviceId);
        // The success result comes from TryLoad rather than from the local values, so it reflects
        // what the store actually saved.
        return LicenseActivateResult.Success(_store.TryLoad());
    }

    /// <summary>
    /// Only the space character is removed. Other whitespace inside the key stays and then fails
    /// IsKeyFormat.
    /// </summary>
    internal static string NormalizeKey(string? key)
        => (key ?? "").Trim().ToUpperInvariant().Replace(" ", "", StringComparison.Ordinal);

    /// <summary>
    /// The pattern is case-sensitive, so it relies on NormalizeKey having uppercased the key
    /// already.
    /// </summary>
    internal static bool IsKeyFormat(string key)
        => Regex.IsMatch(key, @"^GALNOVEX-[A-Z0-9]{4}-[A-Z0-9]{4}-[A-Z0-9]{4}$");

    /// <summary>
    /// Both sides are trimmed and compared case-insensitively; null is treated as empty.
    /// </summary>
    internal static bool EmailsMatch(string typed, string registered)
        => string.Equals((typed ?? "").Trim(), (registered ?? "").Trim(), StringComparison.OrdinalIgnoreCase);

    internal static bool NamesMatch(string typed, string registered)
    {
        // Runs of spaces collapse to one, so "Ana  María" and "ana maría" both normalize to "ana
        // maría". Only spaces split words; tabs do not.
        static string Norm(string? s) => string.Join(' ', (s ?? "").Trim().ToLowerInvariant().Split(' ', StringSplitOptions.RemoveEmptyEntries));
        return Norm(typed) == Norm(registered);
    }

    /// <summary>
    /// Three codes always get fixed text. For device_limit_reached, any non-empty server message
    /// wins, even whitespace only. Unknown or null codes use the server message unless it is blank.
    /// </summary>
    internal static string MapServerMessage(string? code, string? message) => code switch
    {
        "license_not_found" => "La licencia no existe.",
        "license_inactive" => "Esta licencia está desactivada. Contacta a soporte.",
        "license_expired" => "Esta licencia ha expirado.",
        "device_limit_reached" => string.IsNullOrEmpty(message)
            ? "Has alcanzado el límite de dispositivos de tu licencia."
            : message,
        _ => string.IsNullOrWhiteSpace(message) ? "No se pudo activar la licencia." : message,
    };
}
