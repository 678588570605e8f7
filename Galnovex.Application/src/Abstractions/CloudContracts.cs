/*
 * Describes a cloud backup version in two shapes: an immutable record as read back, and an
 * init-only input for writing one, whose required members must be set in the object initializer.
 */
namespace Galnovex.Application.Abstractions;

public sealed record CloudVersionRecord(
    int Id,
    int ConnectionId,
    string RemoteId,
    string Filename,
    long SizeBytes,
    string SourceChecksumSha256,
    string EncryptedChecksumSha256,
    DateTime? SyncedAt,
    DateTime? RestoredAt);

public sealed class CloudVersionUpsert
{
    public required int ConnectionId { get; init; }
    public int? BackupArchiveId { get; init; }
    public required string VersionUuid { get; init; }
    public required string Filename { get; init; }
    public required string RemoteId { get; init; }
    public string? AppVersion { get; init; }
    public long SizeBytes { get; init; }
    public required string SourceChecksumSha256 { get; init; }
    public required string EncryptedChecksumSha256 { get; init; }
    /// <summary>
    /// Stays "synced" unless the caller sets another status.
    /// </summary>
    public string Status { get; init; } = "synced";
}
