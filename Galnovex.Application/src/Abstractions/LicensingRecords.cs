/*
 * Holds the data passed between the licensing client and the licence flow: the server's validate
 * and activate answers, a device row, the session saved on the device, and two result types with
 * factory methods, one for activation and one for the start-up gate. All properties are init-only,
 * so instances are set once through object initializers or the factories.
 */
namespace Galnovex.Application.Abstractions;

/// <summary>Answer of the licensing server to a key validation.</summary>
public sealed class LicensingValidateResponse
{
    public bool Ok { get; init; }
    public string? ErrorCode { get; init; }
    public string? Message { get; init; }
    public bool Valid { get; init; }
    public string? CustomerFullName { get; init; }
    public string? CustomerEmail { get; init; }
    public string? LicenseStatus { get; init; }
    public string? MaskedKey { get; init; }
    public int DeviceLimit { get; init; }
    public int DevicesActive { get; init; }
    /// <summary>
    /// DevicesRemaining is carried as given beside DeviceLimit and DevicesActive; nothing here
    /// computes it.
    /// </summary>
    public int DevicesRemaining { get; init; }
}

/// <summary>Answer of the licensing server to a device activation.</summary>
public sealed class LicensingActivateResponse
{
    public bool Ok { get; init; }
    public string? ErrorCode { get; init; }
    public string? Message { get; init; }
    /// <summary>
    /// Defaults to an empty list rather than null.
    /// </summary>
    public IReadOnlyList<LicenseDeviceInfo> DevicesAtLimit { get; init; } = [];
    public bool Activated { get; init; }
    public bool Reused { get; init; }
    public int? ServerDeviceId { get; init; }
    public int DeviceLimit { get; init; }
    public int DevicesActive { get; init; }
}

/// <summary>A device bound to a licence, as listed by the licensing server.</summary>
public sealed class LicenseDeviceInfo
{
    public int Id { get; init; }
    public string Platform { get; init; } = "";
    public string DisplayName { get; init; } = "";
    public string Status { get; init; } = "";
    public string? LastSeenAt { get; init; }
}

/// <summary>The licence session kept on this device.</summary>
public sealed class LicenseSessionState
{
    public bool IsActivated { get; init; }
    public string? MaskedKey { get; init; }
    public string? FullName { get; init; }
    public string? Email { get; init; }
    public string DeviceId { get; init; } = "";
    public int? ServerDeviceId { get; init; }
    public string Platform { get; init; } = "";
    public string? DisplayName { get; init; }
    public int DeviceLimit { get; init; }
    public int DevicesActive { get; init; }
    public DateTimeOffset? LastValidatedUtc { get; init; }
    public string Status { get; init; } = "";
}

/// <summary>Outcome of a licence activation.</summary>
public sealed class LicenseActivateResult
{
    public bool Ok { get; init; }
    public string? Error { get; init; }
    public string? ErrorCode { get; init; }
    public IReadOnlyList<LicenseDeviceInfo> DevicesAtLimit { get; init; } = [];
    public LicenseSessionState? Session { get; init; }

    /// <summary>
    /// Leaves Ok false and Session null, and turns a null devicesAtLimit into an empty list, so
    /// DevicesAtLimit stays non-null.
    /// </summary>
    public static LicenseActivateResult Fail(string message, string? code, IReadOnlyList<LicenseDeviceInfo>? devicesAtLimit = null)
        => new() { Error = message, ErrorCode = code, DevicesAtLimit = devicesAtLimit ?? [] };

    /// <summary>
    /// Sets only Ok and Session, so Error and ErrorCode stay null and DevicesAtLimit stays empty;
    /// the session itself may be null.
    /// </summary>
    public static LicenseActivateResult Success(LicenseSessionState? session) => new() { Ok = true, Session = session };
}

/// <summary>Outcome of the start-up licence check.</summary>
public sealed class LicenseGateResult
{
    public bool Allowed { get; init; }
    public string? Message { get; init; }
    public LicenseSessionState? Session { get; init; }

    /// <summary>
    /// Sets Allowed with the given session, which may be null, and leaves Message null.
    /// </summary>
    public static LicenseGateResult Allow(LicenseSessionState? session) => new() { Allowed = true, Session = session };

    /// <summary>
    /// Leaves Allowed false and Session null, so a blocked start carries only the message.
    /// </summary>
    public static LicenseGateResult RequireActivation(string message) => new() { Message = message };
}
