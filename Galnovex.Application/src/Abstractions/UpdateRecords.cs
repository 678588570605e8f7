namespace Galnovex.Application.Abstractions;

/// <summary>A release published on the update feed.</summary>
public sealed record AppUpdateRelease(
    string ProductName,
    string Version,
    string Platform,
    DateTimeOffset? ReleaseDate,
    bool Mandatory,
    string DownloadUrl,
    IReadOnlyList<string> ReleaseNotes,
    string ChecksumHex);

/// <summary>Outcome of an update check.</summary>
public sealed record AppUpdateCheckResult(
    bool CheckSucceeded,
    bool UpdateAvailable,
    string CurrentVersion,
    AppUpdateRelease? Release,
    string Message);
