/*
 * Persists the update-check state (last check time, the optional version the user dismissed, and
 * the last applied feed version) as one indented JSON file in an "update" folder under the app
 * data root. The state is held in memory as an immutable record. The getters read that record, and
 * each save method swaps in a modified copy and then rewrites the whole file.
 */
using Galnovex.Application.Abstractions;
using System.Text.Json;

namespace Galnovex.Infrastructure.Updates;

public sealed class FileUpdateCheckStateStore : IUpdateCheckStateStore
{
    private readonly string _path;
    /// <summary>
    /// Always replaced with a new copy, never mutated. The getters read only this field, so the
    /// file is read just once, at construction.
    /// </summary>
    private State _state;

    public FileUpdateCheckStateStore(IAppDataPaths paths)
    {
        var dir = Path.Combine(paths.RootDirectory, "update");
        Directory.CreateDirectory(dir);
        _path = Path.Combine(dir, "check-state.json");
        // Load needs _path to be set first, because it reads that file.
        _state = Load();
    }

    public DateTimeOffset? LastCheckedAt => _state.LastCheckedAt;

    public string? DismissedOptionalVersion => _state.DismissedOptionalVersion;

    public string? AppliedFeedVersion => _state.AppliedFeedVersion;

    public async Task SaveCheckAsync(DateTimeOffset checkedAt, CancellationToken cancellationToken = default)
    {
        _state = _state with { LastCheckedAt = checkedAt };
        await PersistAsync(cancellationToken).ConfigureAwait(false);
    }

    public async Task DismissOptionalAsync(string version, CancellationToken cancellationToken = default)
    {
        _state = _state with { DismissedOptionalVersion = version.Trim() };
        await PersistAsync(cancellationToken).ConfigureAwait(false);
    }

    public async Task SaveAppliedAsync(string version, CancellationToken cancellationToken = default)
    {
        var normalized = version.Trim();
        // An applied version that matches the dismissed one, ignoring case, clears the dismissal.
        // For example, with "2.1.0" dismissed, SaveAppliedAsync(" 2.1.0 ") trims to "2.1.0",
        // matches, and stores null for the dismissed version.
        _state = _state with
        {
            AppliedFeedVersion = normalized,
            DismissedOptionalVersion = string.Equals(_state.DismissedOptionalVersion, normalized, StringComparison.OrdinalIgnoreCase)
                ? null
                : _state.DismissedOptionalVersion,
        };
        await PersistAsync(cancellationToken).ConfigureAwait(false);
    }

    private async Task PersistAsync(CancellationToken cancellationToken)
    {
        var json = JsonSerializer.Serialize(_state, JsonOptions);
        // Overwrites the file with the full state, so the most recent save wins.
        await File.WriteAllTextAsync(_path, json, cancellationToken).ConfigureAwait(false);
    }

    private State Load()
    {
        // A missing file, unreadable or malformed JSON, or a literal null document each yields an
        // empty state instead of failing construction.
        try
        {
            if (!File.Exists(_path))
                return new State();
            return JsonSerializer.Deserialize<State>(File.ReadAllText(_path), JsonOptions) ?? new State();
        }
        catch
        {
            return new State();
        }
    }

    private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };

    private sealed record State(
        DateTimeOffset? LastCheckedAt = null,
        string? DismissedOptionalVersion = null,
        string? AppliedFeedVersion = null);
}
