using System.Text.Json;
using Galnovex.Application.Abstractions;
using Galnovex.Application.Localization;

namespace Galnovex.Application.DeviceLink;

/// <summary>Desktop profile this device was linked to.</summary>
public sealed record DeviceLinkProfile(long UserId, string Email, string Name, DateTimeOffset LinkedAtUtc);

/// <summary>Outcome of checking a device-link code; the identity and key fields are only set on success.</summary>
public sealed class DeviceLinkAcceptResult
{
    public bool Success { get; init; }
    public string? Error { get; init; }
    public string Email { get; init; } = "";
    public string DisplayName { get; init; } = "";
    public long UserId { get; init; }
    public string Jti { get; init; } = "";
    public string? LicenseKey { get; init; }
    public string? WrappedRecoveryKey { get; init; }
    public string? Nonce { get; init; }

    public static DeviceLinkAcceptResult Fail(string error) => new() { Error = error };
}

/// <summary>
/// Device linking: checks "GALNOVEX365-LINK:" codes shown by the desktop app, consumes each code id once and
/// remembers the linked profile in device-link/link.json under the app data root.
/// </summary>
public sealed class DeviceLinkService
{
    /// <summary>Marker that starts every link code.</summary>
    public const string TokenMarker = "GALNOVEX365-LINK";

    private readonly IAppDataPaths _paths;
    private readonly object _gate = new();

    public DeviceLinkService(IAppDataPaths paths) => _paths = paths;

    private string StatePath => Path.Combine(_paths.RootDirectory, "device-link", "link.json");

    /// <summary>
    /// Checks a pasted or scanned code. The code's contents are opaque and its signing key is not part of this
    /// build, so a code can't be verified here: every code is refused and nothing in it is read.
    /// </summary>
    public DeviceLinkAcceptResult Validate(string? rawToken)
    {
        var token = (rawToken ?? "").Trim();
        if (token.Length == 0)
            return DeviceLinkAcceptResult.Fail(GalnovexLocale.T("deviceLink.empty", "Pega o escanea el código de vinculación."));
        if (!token.Contains(TokenMarker, StringComparison.OrdinalIgnoreCase))
            return DeviceLinkAcceptResult.Fail(GalnovexLocale.T("deviceLink.invalid", "Código de vinculación inválido."));
        return DeviceLinkAcceptResult.Fail(GalnovexLocale.T(
            "deviceLink.unverifiable",
            "Este dispositivo no puede verificar el código de vinculación. Inicia sesión con tu correo y contraseña."));
    }

    /// <summary>Marks the code id as used and records the linked profile; false when the id is blank or already used.</summary>
    public bool TryConsume(string jti, string email, string name, long userId)
    {
        if (string.IsNullOrWhiteSpace(jti))
            return false;

        lock (_gate)
        {
            var state = Load();
            if (state.UsedJti.Contains(jti, StringComparer.Ordinal))
                return false;

            state.UsedJti.Add(jti);
            state.Profile = new DeviceLinkProfile(userId, email, name, DateTimeOffset.UtcNow);
            Directory.CreateDirectory(Path.GetDirectoryName(StatePath)!);
            File.WriteAllText(StatePath, JsonSerializer.Serialize(state));
            return true;
        }
    }

    /// <summary>Profile this device is linked to, or null when it was never linked.</summary>
    public DeviceLinkProfile? GetLinkedProfile()
    {
        lock (_gate)
            return Load().Profile;
    }

    private LinkState Load()
    {
        try
        {
            return File.Exists(StatePath)
                ? JsonSerializer.Deserialize<LinkState>(File.ReadAllText(StatePath)) ?? new LinkState()
                : new LinkState();
        }
        catch (Exception ex) when (ex is IOException or JsonException or UnauthorizedAccessException)
        {
            return new LinkState();
        }
    }

    private sealed class LinkState
    {
        public DeviceLinkProfile? Profile { get; set; }
        public List<string> UsedJti { get; set; } = [];
    }
}
