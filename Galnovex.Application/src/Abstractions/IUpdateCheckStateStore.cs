namespace Galnovex.Application.Abstractions;

/// <summary>Remembered update-check state: last check, dismissed and applied versions.</summary>
public interface IUpdateCheckStateStore
{
    DateTimeOffset? LastCheckedAt { get; }
    string? DismissedOptionalVersion { get; }
    string? AppliedFeedVersion { get; }
    Task SaveCheckAsync(DateTimeOffset checkedAt, CancellationToken ct = default);
    Task DismissOptionalAsync(string version, CancellationToken ct = default);
}
