/*
 * Records and classes that carry cloud storage data: connect outcomes with an optional remote
 * offer that lists versions, upload results with a SHA-256 checksum, quota figures and
 * credentials. CloudConnectionState is the one type here whose token fields can be reassigned
 * after creation.
 */
namespace Galnovex.Application.Abstractions;

public sealed record CloudRemoteOffer(
    int ConnectionId,
    string Provider,
    string Label,
    string Account,
    string RemoteId,
    string Filename,
    long SizeBytes,
    DateTimeOffset? ModifiedAt,
    IReadOnlyList<CloudRemoteVersion> Versions);

/// <summary>
/// Only Success and Message must be given; AccountEmail, ReadyForFirstSync (false) and RemoteOffer
/// fall back to defaults when omitted.
/// </summary>
public sealed record CloudConnectResult(
    bool Success,
    string Message,
    string? AccountEmail = null,
    bool ReadyForFirstSync = false,
    CloudRemoteOffer? RemoteOffer = null);

public sealed class CloudConnectionState
{
    public int ConnectionId { get; init; }
    public long UserId { get; init; } = 1;
    public required string Provider { get; init; }
    public string DisplayName { get; init; } = "";
    public string? AccountIdentifier { get; init; }
    /// <summary>
    /// The tokens and the expiry have setters, unlike the init-only identity fields, so one
    /// instance can have its credentials replaced in place.
    /// </summary>
    public string? AccessToken { get; set; }
    public string? RefreshToken { get; set; }
    public DateTimeOffset? ExpiresAt { get; set; }
    public string RemoteFolder { get; init; } = "Proyecto365";
    public IDictionary<string, string> Settings { get; init; } = new Dictionary<string, string>();
}

public sealed record CloudUploadResult(
    string RemoteId,
    long Size,
    string ChecksumSha256);

public sealed record CloudRemoteVersion(
    string RemoteId,
    string Name,
    long Size,
    DateTimeOffset? ModifiedAt);

/// <summary>
/// Both figures are nullable, so an unknown count stays distinct from zero.
/// </summary>
public sealed record CloudQuota(long? UsedBytes, long? TotalBytes);

public sealed class CloudCredentials
{
    public string? AccessToken { get; init; }
    public string? RefreshToken { get; init; }
    public DateTimeOffset? ExpiresAt { get; init; }
}
