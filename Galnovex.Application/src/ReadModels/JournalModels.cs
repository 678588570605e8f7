/*
 * Declares the read-only rows for the journal: an entry draft, recent and module entry listings,
 * tags, calendar days, monthly and mood statistics, gamification figures and section counts.
 * Properties are init-only. The two records get value equality from the compiler, while the rest
 * are classes that compare by reference.
 */
namespace Galnovex.Application.ReadModels;
public sealed record JournalEntryDraftRow
{
    /// <summary>
    /// Id is nullable, so a draft with no Id is distinguishable from one that refers to Id 0.
    /// </summary>
    public long? Id { get; init; }
    public string EntryDateIso { get; init; } = "";
    public string Title { get; init; } = "";
    public string Content { get; init; } = "";
    public string Mood { get; init; } = "";
    /// <summary>
    /// Record equality compares TagIds by reference, so two drafts with equal but separately built
    /// tag lists are not equal, and a with expression copies the list reference rather than the
    /// items.
    /// </summary>
    public IReadOnlyList<long> TagIds { get; init; } = Array.Empty<long>();
}
public sealed record JournalRecentEntryRow
{
    public long Id { get; init; }
    public string Title { get; init; } = "";
    public string Preview { get; init; } = "";
    public string Content { get; init; } = "";
    public string Mood { get; init; } = "";
    public string DateLabel { get; init; } = "";
    public string DateIso { get; init; } = "";
    public IReadOnlyList<long> TagIds { get; init; } = Array.Empty<long>();
}
public sealed class JournalModuleEntryRow
{
    public long Id { get; init; }
    public string Title { get; init; } = "";
    public string RawTitle { get; init; }
    public string Preview { get; init; } = "";
    public string Content { get; init; }
    public string Mood { get; init; }
    /// <summary>
    /// Tags uses named tuple elements, which exist only at compile time; AllTagIds is a separate
    /// list and is not derived from Tags here.
    /// </summary>
    public IReadOnlyList<(long Id, string Name, string Color)> Tags { get; init; } = Array.Empty<(long, string, string)>();
    public IReadOnlyList<long> AllTagIds { get; init; } = Array.Empty<long>();
    public bool IsFavorite { get; init; }
    public int AttachmentCount { get; init; }
    public bool HasLinks { get; init; }
    public string EntryDateIso { get; init; } = "";
    public string DateLabel { get; init; } = "";
}
public sealed class JournalModuleTagRow
{
    public long Id { get; init; }
    public string Name { get; init; } = "";
    public string Color { get; init; } = "#94A3B8";
    public int EntriesCount { get; init; }
}
public sealed class JournalCalendarDayRow
{
    public int Day { get; init; }
    public string DateIso { get; init; } = "";
    public string Label { get; init; } = "";
    public bool HasEntry { get; init; }
    /// <summary>
    /// Mood is nullable here, unlike the moods on the entry rows, so a day row can exist with no
    /// mood set.
    /// </summary>
    public string? Mood { get; init; }
    public bool IsToday { get; init; }
    public bool IsFuture { get; init; }
}
public sealed class JournalMonthlyStatsRow
{
    public int Entries { get; init; }
    public int Learnings { get; init; }
    public int Ideas { get; init; }
    public int Decisions { get; init; }
    public double WeeklyAvg { get; init; }
}
public sealed class JournalMoodSliceRow
{
    public string Mood { get; init; } = "";
    public string Label { get; init; } = "";
    public string Emoji { get; init; } = "";
    public string Color { get; init; } = "";
    public int Count { get; init; }
    /// <summary>
    /// Pct is a double held next to Count; this class does not compute it from Count or check that
    /// the slices add up to 100.
    /// </summary>
    public double Pct { get; init; }
}
public sealed class JournalGamificationRow
{
    public int Streak { get; init; }
    public int TotalWords { get; init; }
    public int Minutes { get; init; }
    public string BestMonth { get; init; } = "—";
}
public sealed class JournalSectionCountsRow
{
    public int All { get; init; }
    public int Favorites { get; init; }
    public int Ideas { get; init; }
    public int Learnings { get; init; }
    public int Decisions { get; init; }
    public int Gratitude { get; init; }
    public int Reflections { get; init; }
}
