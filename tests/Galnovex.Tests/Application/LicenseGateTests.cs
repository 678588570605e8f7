using Galnovex.Application.Abstractions;
using Galnovex.Application.UseCases;

namespace Galnovex.Tests.Application;

public sealed class LicenseGateTests
{
    private sealed class Store : ILicenseSessionStore
    {
        public LicenseSessionState? Session;
        public string? Key = "GALNOVEX-AAAA-BBBB-CCCC";
        public int Clears;
        public (int Limit, int Active, string Status)? Touched;
        public LicenseSessionState? TryLoad() => Session;
        public string? TryGetLicenseKey() => Key;
        public void Save(string licenseKey, string fullName, string email, string deviceId, string platform, string displayName,
            int deviceLimit, int devicesActive, string status, int? serverDeviceId = null) => throw new NotSupportedException();
        public void TouchValidated(int deviceLimit, int devicesActive, string status)
        {
            Touched = (deviceLimit, devicesActive, status);
            // Touching replaces Session, so a result can be checked to carry the refreshed state
            // rather than the one loaded before validation.
            Session = new LicenseSessionState { IsActivated = true, DeviceLimit = deviceLimit, Status = status };
        }
        public void Clear() { Clears++; Session = null; }
    }

    private sealed class Api : ILicensingApiClient
    {
        public Func<LicensingValidateResponse> Validate = () => new() { Ok = true, Valid = true };
        public Func<LicensingActivateResponse> Activate = () => new() { Ok = true, Activated = true };
        public int Calls;
        public (string Key, string Device, string Platform, string? Name)? ActivateArgs;
        public Task<LicensingValidateResponse> ValidateAsync(string licenseKey, CancellationToken ct = default)
        { Calls++; return Task.FromResult(Validate()); }
        public Task<LicensingActivateResponse> ActivateDeviceAsync(string licenseKey, string deviceId, string platform,
            string? displayName = null, int? replaceDeviceId = null, CancellationToken ct = default)
        { Calls++; ActivateArgs = (licenseKey, deviceId, platform, displayName); return Task.FromResult(Activate()); }
        public Task DeactivateDeviceByRowIdAsync(string licenseKey, int deviceRowId, CancellationToken ct = default) => throw new NotSupportedException();
        public Task<IReadOnlyList<LicenseDeviceInfo>> ListDevicesAsync(string licenseKey, bool activeOnly = true, CancellationToken ct = default) => throw new NotSupportedException();
    }

    private readonly Store _store = new();
    private readonly Api _api = new();

    private void SessionValidatedHoursAgo(double? hours) => _store.Session = new LicenseSessionState
    {
        IsActivated = true, DeviceId = "dev-1", Platform = "android", DisplayName = "Mi Pixel",
        LastValidatedUtc = hours is null ? null : DateTimeOffset.UtcNow.AddHours(-hours.Value),
    };

    /// <summary>
    /// The third dependency is passed as null, so every path exercised here must complete without
    /// it.
    /// </summary>
    private Task<LicenseGateResult> Run() => new EnsureLicenseGate(_api, _store, null!).ExecuteAsync();

    [Theory]
    [InlineData(false, true, "GALNOVEX-AAAA-BBBB-CCCC")]
    [InlineData(true, false, "GALNOVEX-AAAA-BBBB-CCCC")]
    [InlineData(true, true, " ")]
    public async Task Missing_inactive_or_keyless_session_requires_activation_offline(bool hasSession, bool activated, string key)
    {
        _store.Session = hasSession ? new LicenseSessionState { IsActivated = activated } : null;
        _store.Key = key;

        var result = await Run();

        Assert.False(result.Allowed);
        Assert.Equal("Activa tu licencia Galnovex365 para continuar.", result.Message);
        Assert.Equal(0, _api.Calls);
    }

    [Fact]
    public async Task Validated_within_24h_is_allowed_without_calling_the_server()
    {
        // 23 hours falls inside the 24-hour window in which the stored session is accepted as is.
        SessionValidatedHoursAgo(23);
        var session = _store.Session;

        var result = await Run();

        Assert.True(result.Allowed);
        Assert.Same(session, result.Session);
        Assert.Equal(0, _api.Calls);
    }

    [Theory]
    [InlineData(30.0, 5, 5)]
    [InlineData(null, 0, 3)] // server activation reports no limit -> validation's limit
    public async Task Stale_or_never_validated_session_is_revalidated_and_touched(double? hoursAgo, int activateLimit, int expectedLimit)
    {
        SessionValidatedHoursAgo(hoursAgo);
        _api.Validate = () => new() { Ok = true, Valid = true, DeviceLimit = 3, LicenseStatus = null };
        _api.Activate = () => new() { Ok = true, Activated = true, DeviceLimit = activateLimit, DevicesActive = 2 };

        var result = await Run();

        Assert.True(result.Allowed);
        // Revalidation reactivates with the device id, platform and display name stored in the
        // session.
        Assert.Equal(("GALNOVEX-AAAA-BBBB-CCCC", "dev-1", "android", "Mi Pixel"), _api.ActivateArgs);
        Assert.Equal((expectedLimit, 2, "active"), _store.Touched);
        Assert.Same(_store.Session, result.Session);
        Assert.Equal(0, _store.Clears);
    }

    [Theory]
    [InlineData(false, true, "license_expired", null, "Esta licencia ha expirado.")]
    [InlineData(true, false, null, "Clave revocada", "Clave revocada")]
    public async Task Server_rejecting_the_key_clears_session_even_inside_grace(bool ok, bool valid, string? code, string? msg, string expected)
    {
        SessionValidatedHoursAgo(30);
        _api.Validate = () => new() { Ok = ok, Valid = valid, ErrorCode = code, Message = msg };

        var result = await Run();

        Assert.False(result.Allowed);
        Assert.Equal(expected, result.Message);
        Assert.Equal(1, _store.Clears);
        Assert.Null(_api.ActivateArgs);
    }

    /// <summary>
    /// The device-limit code matches case-insensitively and is tolerated only when the last
    /// validation was under 72 hours ago. A never-validated session is not tolerated. Other codes
    /// clear the session and show the server message.
    /// </summary>
    [Theory]
    [InlineData("DEVICE_LIMIT_REACHED", 50.0, true)]
    [InlineData("device_limit_reached", 80.0, false)]
    [InlineData("device_limit_reached", null, false)]
    [InlineData("device_revoked", 30.0, false)]
    public async Task Failed_reactivation_is_tolerated_only_for_device_limit_within_72h(string code, double? hoursAgo, bool allowed)
    {
        SessionValidatedHoursAgo(hoursAgo);
        _api.Activate = () => new() { Ok = true, Activated = false, ErrorCode = code, Message = "Límite: 2 equipos" };

        var result = await Run();

        Assert.Equal(allowed, result.Allowed);
        Assert.Equal(allowed ? 0 : 1, _store.Clears);
        if (!allowed) Assert.Equal("Límite: 2 equipos", result.Message);
        // A failed reactivation never records a touch, whether or not access is allowed.
        Assert.Null(_store.Touched);
    }

    [Theory]
    [InlineData(50, true)]
    [InlineData(80, false)]
    public async Task Network_failure_allows_only_within_72h_and_keeps_session(double hoursAgo, bool allowed)
    {
        SessionValidatedHoursAgo(hoursAgo);
        _api.Validate = () => throw new HttpRequestException("offline");

        var result = await Run();

        Assert.Equal(allowed, result.Allowed);
        if (!allowed) Assert.StartsWith("No se pudo validar la licencia", result.Message);
        Assert.Equal(0, _store.Clears);
    }
}
