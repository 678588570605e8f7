/*
 * Stores the trial session and the journey-dismissal marker as JSON files in a "trial" folder
 * under the app data root. Every public method locks one shared gate, so one store instance never
 * overlaps two file operations. Save writes the full session, with its dates as round-trip "O"
 * strings. TryLoad reads the file back and fills in defaults for missing values. The dismissal
 * marker is read and written apart from the session, and Clear deletes both files.
 */
using System.Text.Json;
using Galnovex.Application.Abstractions;

namespace Galnovex.Infrastructure.Licensing;

/// <summary>
/// Persists one trial session as <c>trial\session.json</c> under the app data root (plus the
/// journey-dismissal marker). Reads and deletes are wrapped in try/catch — a busy or locked file
/// must never surface as an error there, it just means "not right now".
/// </summary>
public sealed class FileTrialSessionStore : ITrialSessionStore
{
    private readonly IAppDataPaths _paths;
    /// <summary>
    /// Shared by every public method, so a save can't interleave with a load, clear or dismissal
    /// write on the same instance.
    /// </summary>
    private readonly object _gate = new();

    public FileTrialSessionStore(IAppDataPaths paths) => _paths = paths;

    private string TrialDir => Path.Combine(_paths.RootDirectory, "trial");
    private string SessionPath => Path.Combine(TrialDir, "session.json");
    private string DismissPath => Path.Combine(TrialDir, "journey-dismiss.json");

    /// <summary>
    /// Returns null both when no session file exists and when it can't be read or parsed, so
    /// callers can't tell those cases apart.
    /// </summary>
    public TrialSessionState? TryLoad()
    {
        lock (_gate)
        {
            var dto = ReadDto();
            return dto is null ? null : ToState(dto);
        }
    }

    public void Save(TrialSessionState state)
    {
        lock (_gate)
        {
            // Creates the folder if it is missing and does nothing if it already exists; unlike
            // reads, write failures reach the caller.
            Directory.CreateDirectory(TrialDir);
            var dto = new SessionDto
            {
                Email = state.Email,
                FullName = state.FullName,
                State = state.State,
                TrialStartedAt = state.TrialStartedAt?.ToString("O"),
                TrialEndsAt = state.TrialEndsAt?.ToString("O"),
                TrialDay = state.TrialDay,
                TrialDurationDays = state.TrialDurationDays,
                HasAccess = state.HasAccess,
                ServerNow = state.ServerNow?.ToString("O"),
                LastSyncedUtc = state.LastSyncedUtc.ToString("O"),
                LocalUtcAtSync = state.LocalUtcAtSync?.ToString("O"),
                Envelope = state.Envelope,
            };
            // Default options write PascalCase names, which matches the case-sensitive default
            // that ReadDto uses to deserialize.
            File.WriteAllText(SessionPath, JsonSerializer.Serialize(dto, new JsonSerializerOptions
            {
                WriteIndented = true,
            }));
        }
    }

    /// <summary>
    /// Every exception is swallowed, so afterwards callers can't be sure either file is gone.
    /// </summary>
    public void Clear()
    {
        lock (_gate)
        {
            try
            {
                if (File.Exists(SessionPath)) File.Delete(SessionPath);
                if (File.Exists(DismissPath)) File.Delete(DismissPath);
            }
            catch { /* best effort */ }
        }
    }

    public int? TryGetDismissedJourneyDay()
    {
        lock (_gate)
        {
            try
            {
                if (!File.Exists(DismissPath)) return null;
                using var doc = JsonDocument.Parse(File.ReadAllText(DismissPath));
                // Only a numeric "day" counts: {"day":3} gives 3, while {"day":"3"} makes
                // TryGetInt32 throw, the catch runs, and the result is null.
                if (doc.RootElement.TryGetProperty("day", out var day) && day.TryGetInt32(out var n))
                    return n;
            }
            catch
            {
                // corrupt/unreadable dismissal must never surface as an error
            }
            return null;
        }
    }

    public void MarkJourneyDismissed(int day)
    {
        lock (_gate)
        {
            Directory.CreateDirectory(TrialDir);
            // The lowercase "day" name is what TryGetDismissedJourneyDay looks up; dismissedAt is
            // written but never read here.
            File.WriteAllText(DismissPath, JsonSerializer.Serialize(new
            {
                day,
                dismissedAt = DateTimeOffset.UtcNow.ToString("O"),
            }));
        }
    }

    /// <summary>
    /// Any exception, such as a locked file or malformed JSON, gives the same null as a missing
    /// file.
    /// </summary>
    private SessionDto? ReadDto()
    {
        try
        {
            if (!File.Exists(SessionPath)) return null;
            return JsonSerializer.Deserialize<SessionDto>(File.ReadAllText(SessionPath));
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// An explicit 0 duration becomes 5. A missing or unparseable LastSyncedUtc becomes MinValue,
    /// so the value is never null.
    /// </summary>
    private static TrialSessionState ToState(SessionDto dto) => new()
    {
        Email = dto.Email ?? "",
        FullName = dto.FullName,
        State = dto.State,
        TrialStartedAt = Parse(dto.TrialStartedAt),
        TrialEndsAt = Parse(dto.TrialEndsAt),
        TrialDay = dto.TrialDay,
        TrialDurationDays = dto.TrialDurationDays == 0 ? 5 : dto.TrialDurationDays,
        HasAccess = dto.HasAccess,
        ServerNow = Parse(dto.ServerNow),
        LastSyncedUtc = Parse(dto.LastSyncedUtc) ?? DateTimeOffset.MinValue,
        LocalUtcAtSync = Parse(dto.LocalUtcAtSync),
        Envelope = dto.Envelope,
    };

    /// <summary>
    /// Blank or unparseable text gives null instead of throwing, so one bad date only clears that
    /// one field.
    /// </summary>
    private static DateTimeOffset? Parse(string? value) =>
        !string.IsNullOrWhiteSpace(value) && DateTimeOffset.TryParse(value, out var parsed)
            ? parsed
            : null;

    private sealed class SessionDto
    {
        public string? Email { get; set; }
        public string? FullName { get; set; }
        public string? State { get; set; }
        public string? TrialStartedAt { get; set; }
        public string? TrialEndsAt { get; set; }
        public int TrialDay { get; set; }
        /// <summary>
        /// The initializer covers files with no TrialDurationDays property; a stored 0 is handled
        /// by ToState instead.
        /// </summary>
        public int TrialDurationDays { get; set; } = 5;
        public bool HasAccess { get; set; }
        public string? ServerNow { get; set; }
        public string? LastSyncedUtc { get; set; }
        public string? LocalUtcAtSync { get; set; }
        public string? Envelope { get; set; }
    }
}
