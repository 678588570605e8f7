/*
 * Builds the journal screen's read model for the current user from SQLite. It loads the user's
 * tags and all of their entries, then, for those entries, their tag links, attachment counts and
 * whether they have links. It filters the entries into at most 60 display rows. The full entry
 * list, not the filtered one, feeds tag usage counts, the calendar, monthly stats, a 90-day mood
 * chart, section counts and gamification. Most queries sit in their own try with an empty catch,
 * so a missing or failing table leaves its collection empty and the rest still renders.
 */
using System.Globalization;
using System.Text.Json;
using Galnovex.Application.Abstractions;
using Galnovex.Application.ReadModels;
using Galnovex.Domain.Finance;
using Microsoft.Data.Sqlite;

namespace Galnovex.Infrastructure.Persistence;

public sealed partial class SqliteModuleListStore : IModuleListStore
{
    /// <summary>
    /// Returns a populated model whenever it completes; exceptions from user resolution or
    /// LoadJournalLinkOptionsAsync propagate, because those calls are outside any try block.
    /// </summary>
    private static async Task<ModuleListReadModel?> LoadJournalModuleAsync(
        SqliteConnection c,
        string section,
        string? search,
        string? filterMood,
        string? filterTag,
        string? monthYm,
        CancellationToken ct)
    {
        var user = await SqliteCurrentUser.ResolveAsync(c, ct).ConfigureAwait(false);
        // Taken from the local clock; it drives the monthly stats window, the 90-day mood window,
        // the calendar, gamification and the daily quote seed.
        var today = DateOnly.FromDateTime(DateTime.Now);
        // The normalized month only selects which month the calendar and month label show; the
        // monthly stats below use today's month instead.
        var ym = NormalizeMonthYm(monthYm);
        // Stays null when no tag's name matches FavoriteTagName; every favorite-related value
        // below checks for that case.
        long? favoriteTagId = null;
        var tagsRaw = new List<(long Id, string Name, string Color)>();

        try
        {
            await using var cmd = c.CreateCommand();
            cmd.CommandText = """
                SELECT id, COALESCE(name,''), COALESCE(color,'#94A3B8')
                FROM journal_tags WHERE user_id = $u ORDER BY name ASC;
                """;
            cmd.Parameters.AddWithValue("$u", user);
            await using var r = await cmd.ExecuteReaderAsync(ct).ConfigureAwait(false);
            while (await r.ReadAsync(ct).ConfigureAwait(false))
            {
                var id = Convert.ToInt64(r.GetValue(0));
                var name = r.GetValue(1)?.ToString() ?? "";
                var color = r.GetValue(2)?.ToString() ?? "#94A3B8";
                // The favorite is matched by name ignoring case and kept out of tagsRaw, so it
                // never shows in the tag list, top tags or per-tag counts; if several names match,
                // the last row read wins.
                if (string.Equals(name, FavoriteTagName, StringComparison.OrdinalIgnoreCase))
                {
                    favoriteTagId = id;
                }
                else
                {
                    tagsRaw.Add((id, name, color));
                }
            }
        }
        catch { /* sin tags */ }

        var tagById = tagsRaw.ToDictionary(t => t.Id, t => t);

        // The favorite is added to the lookup with a fixed name and color even though tagsRaw
        // excludes it.
        if (favoriteTagId is { } favId)
            tagById[favId] = (favId, FavoriteTagName, "#F59E0B");

        // Holds every entry of the user, newest entry_date first; stats and counts use this full
        // list, while only the filtered subset becomes rows.
        var raw = new List<RawJournalEntry>();

        try
        {
            await using var cmd = c.CreateCommand();
            cmd.CommandText = """
                SELECT id, entry_date, title, content, mood, updated_at,
                       did_today, learned, mistake, financial_decision, improve_tomorrow
                FROM journal_entries
                WHERE user_id = $u
                ORDER BY entry_date DESC;
                """;
            cmd.Parameters.AddWithValue("$u", user);
            await using var r = await cmd.ExecuteReaderAsync(ct).ConfigureAwait(false);
            while (await r.ReadAsync(ct).ConfigureAwait(false))
            {
                // Columns 2 to 10 map database NULL to null so later blank checks treat them as
                // absent; entry_date falls back to an empty string instead.
                raw.Add(new RawJournalEntry(
                    Convert.ToInt64(r.GetValue(0)),
                    r.GetValue(1)?.ToString() ?? "",
                    r.IsDBNull(2) ? null : r.GetValue(2)?.ToString(),
                    r.IsDBNull(3) ? null : r.GetValue(3)?.ToString(),
                    r.IsDBNull(4) ? null : r.GetValue(4)?.ToString(),
                    r.IsDBNull(5) ? null : r.GetValue(5)?.ToString(),
                    r.IsDBNull(6) ? null : r.GetValue(6)?.ToString(),
                    r.IsDBNull(7) ? null : r.GetValue(7)?.ToString(),
                    r.IsDBNull(8) ? null : r.GetValue(8)?.ToString(),
                    r.IsDBNull(9) ? null : r.GetValue(9)?.ToString(),
                    r.IsDBNull(10) ? null : r.GetValue(10)?.ToString()));
            }
        }
        catch { /* sin tabla */ }

        var tagsByEntry = new Dictionary<long, List<long>>();
        var attachmentsByEntry = new Dictionary<long, int>();
        var linksByEntry = new HashSet<long>();

        // With no entries, the three follow-up queries are skipped, which also avoids an empty IN
        // () list.
        if (raw.Count > 0)
        {
            // Built from long ids joined by commas; entries 7 and 3 produce "7,3" inside the IN
            // list.
            var ids = string.Join(",", raw.Select(e => e.Id));
            try
            {
                await using var cmd = c.CreateCommand();
                cmd.CommandText =
                    $"""
                    SELECT journal_entry_id, journal_tag_id FROM journal_entry_tag
                    WHERE journal_entry_id IN ({ids});
                    """;
                await using var r = await cmd.ExecuteReaderAsync(ct).ConfigureAwait(false);
                while (await r.ReadAsync(ct).ConfigureAwait(false))
                {
                    var entryId = Convert.ToInt64(r.GetValue(0));
                    var tagId = Convert.ToInt64(r.GetValue(1));
                    // Groups tag ids per entry in the order the join table returns them; an entry
                    // with no links gets no key and is treated as tagless later.
                    if (!tagsByEntry.TryGetValue(entryId, out var list))
                    {
                        list = new List<long>();
                        tagsByEntry[entryId] = list;
                    }

                    list.Add(tagId);
                }
            }
            catch { /* sin join */ }

            try
            {
                await using var cmd = c.CreateCommand();
                cmd.CommandText =
                    $"""
                    SELECT journal_entry_id, COUNT(*) FROM journal_attachments
                    WHERE journal_entry_id IN ({ids}) GROUP BY journal_entry_id;
                    """;
                await using var r = await cmd.ExecuteReaderAsync(ct).ConfigureAwait(false);
                // Counts are grouped in SQL; entries with no attachments have no key and later
                // read as 0 through GetValueOrDefault.
                while (await r.ReadAsync(ct).ConfigureAwait(false))
                    attachmentsByEntry[Convert.ToInt64(r.GetValue(0))] = Convert.ToInt32(r.GetValue(1));
            }
            catch { /* tabla opcional */ }

            try
            {
                await using var cmd = c.CreateCommand();
                cmd.CommandText =
                    $"""
                    SELECT DISTINCT journal_entry_id FROM journal_links
                    WHERE journal_entry_id IN ({ids});
                    """;
                await using var r = await cmd.ExecuteReaderAsync(ct).ConfigureAwait(false);
                while (await r.ReadAsync(ct).ConfigureAwait(false))
                    linksByEntry.Add(Convert.ToInt64(r.GetValue(0)));
            }
            catch { /* tabla opcional */ }
        }

        // Filtering keeps the newest-first order, and Take(60) caps the rows after filtering, so
        // an older matching entry can be dropped while the counts elsewhere still include it.
        var filtered = raw
            .Where(e => MatchesJournalEntryFilter(e, section, search, filterMood, filterTag, tagsByEntry, favoriteTagId))
            .Take(60)
            .ToList();
        var entries = new List<JournalModuleEntryRow>(filtered.Count);

        foreach (var e in filtered)
        {
            // The parse result is ignored; on failure entryDate stays default, and the title and
            // ISO date fall back by checking for default.
            TryParseDate(e.EntryDateRaw, out var entryDate);
            var entryTagIds = tagsByEntry.TryGetValue(e.Id, out var ids) ? ids : new List<long>();
            // The favorite flag comes from tag membership; the favorite id is removed from the
            // displayed tags but kept in AllTagIds.
            var isFav = favoriteTagId is { } fav && entryTagIds.Contains(fav);
            var tags = entryTagIds
                .Where(tid => !favoriteTagId.HasValue || tid != favoriteTagId.Value)
                .Select(tid => tagById.TryGetValue(tid, out var t) ? t : (tid, $"Etiqueta #{tid}", "#94A3B8"))
                .Select(t => (t.Item1, t.Item2, t.Item3))
                .ToList();

            // When Content is blank, the nonblank guided fields are joined with " · "; DidToday
            // "Run", a blank Learned and ImproveTomorrow "Sleep" give "Run · Sleep". Mistake is
            // not included.
            var content = !string.IsNullOrWhiteSpace(e.Content)
                ? e.Content!
                : string.Join(" · ", new[]
                {
                    e.DidToday, e.Learned, e.FinancialDecision, e.ImproveTomorrow,
                }.Where(s => !string.IsNullOrWhiteSpace(s)));

            var rawTitle = string.IsNullOrWhiteSpace(e.Title) ? null : e.Title!.Trim();
            // Without a title, the label uses the day and full month name in the EsCo culture, or
            // a generic label when the date did not parse.
            var title = rawTitle ?? (entryDate == default
                ? "Entrada de journal"
                : "Entrada del " + entryDate.ToDateTime(TimeOnly.MinValue).ToString("d 'de' MMMM", EsCo));

            // Content falls back to ComposeLegacyContent only when it is null, while the preview
            // also falls back when it is whitespace; EntryDateIso falls back to the first ten
            // characters of the raw date.
            entries.Add(new JournalModuleEntryRow
            {
                Id = e.Id,
                Title = title,
                RawTitle = rawTitle,
                Preview = Truncate(StripTags(content), 220),
                Content = e.Content ?? ComposeLegacyContent(e),
                Mood = e.Mood,
                EntryDateIso = entryDate != default
                    ? entryDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)
                    : (e.EntryDateRaw.Length >= 10 ? e.EntryDateRaw[..10] : e.EntryDateRaw),
                DateLabel = FormatEntryDateLabel(entryDate, e.UpdatedAtRaw),
                IsFavorite = isFav,
                AttachmentCount = attachmentsByEntry.GetValueOrDefault(e.Id),
                HasLinks = linksByEntry.Contains(e.Id),
                Tags = tags,
                AllTagIds = entryTagIds,
            });
        }

        // Usage counts cover every entry's tag links, not only the filtered rows, and skip the
        // favorite.
        var entryCountByTag = new Dictionary<long, int>();
        foreach (var (_, entryTagIds) in tagsByEntry)
        {
            foreach (var tagId in entryTagIds)
            {
                if (favoriteTagId is { } fav && tagId == fav) continue;
                entryCountByTag[tagId] = entryCountByTag.GetValueOrDefault(tagId) + 1;
            }
        }

        // Only tags defined in journal_tags are listed, so placeholder tag ids never appear here;
        // this culture-aware sort replaces the SQL order by name.
        var tagList = tagsRaw.Select(t => new JournalModuleTagRow
        {
            Id = t.Id,
            Name = t.Name,
            Color = t.Color,
            EntriesCount = entryCountByTag.GetValueOrDefault(t.Id),
        }).OrderBy(t => t.Name, StringComparer.CurrentCultureIgnoreCase).ToList();

        // Keeps the six most used tags, breaking ties alphabetically; unused tags are excluded, so
        // the list can be shorter than six.
        var popularTags = tagList
            .Where(t => t.EntriesCount > 0)
            .OrderByDescending(t => t.EntriesCount)
            .ThenBy(t => t.Name, StringComparer.CurrentCultureIgnoreCase)
            .Take(6)
            .ToList();

        var calendar = BuildJournalCalendar(ym, today, raw);
        // The stats window is the current calendar month from today, regardless of the month the
        // calendar shows.
        var monthStart = new DateOnly(today.Year, today.Month, 1);
        var monthEnd = monthStart.AddMonths(1).AddDays(-1);

        var monthEntries = raw
            .Where(e => TryParseDate(e.EntryDateRaw, out var d) && d >= monthStart && d <= monthEnd)
            .ToList();
        // Elapsed weeks are rounded up with a minimum of one; on day 10, ceil(10/7) = 2, so 5
        // entries give a weekly average of 2.5.
        var weeks = Math.Max(1, (int)Math.Ceiling(today.Day / 7.0));
        // Ideas counts entries in which ContentContains finds "idea"; Learnings and Decisions
        // count entries whose matching field is not blank.
        var monthlyStats = new JournalMonthlyStatsRow
        {
            Entries = monthEntries.Count,
            Learnings = monthEntries.Count(e => !string.IsNullOrWhiteSpace(e.Learned)),
            Ideas = monthEntries.Count(e => ContentContains(e, "idea")),
            Decisions = monthEntries.Count(e => !string.IsNullOrWhiteSpace(e.FinancialDecision)),
            WeeklyAvg = Math.Round((double)monthEntries.Count / weeks, 1),
        };

        // The window includes the day 90 days back; entries with a blank mood or an unparseable
        // date are skipped, and case-insensitive keys merge "Happy" and "happy".
        var since = today.AddDays(-90);
        var moodCounts = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        foreach (var e in raw)
        {
            if (string.IsNullOrWhiteSpace(e.Mood)) continue;
            if (!TryParseDate(e.EntryDateRaw, out var d) || d < since) continue;
            moodCounts[e.Mood] = moodCounts.GetValueOrDefault(e.Mood) + 1;
        }

        // The floor of one keeps the percentage math from dividing by zero when no moods exist;
        // the chart follows JournalMoodCatalog order, so moods outside the catalog are not
        // charted.
        var moodTotal = Math.Max(1, moodCounts.Values.Sum());
        var moodChart = JournalMoodCatalog.Select(m => TotalMood(m, moodCounts, moodTotal)).ToList();

        // Section counts cover all entries, not the filtered rows; Favorites is 0 when no favorite
        // tag exists.
        var sectionCounts = new JournalSectionCountsRow
        {
            All = raw.Count,
            Favorites = favoriteTagId is { } favId2
                ? raw.Count(e => tagsByEntry.TryGetValue(e.Id, out var tagIds) && tagIds.Contains(favId2))
                : 0,
            Ideas = raw.Count(e => EntryHasSectionIdea(e)),
            Learnings = raw.Count(e => EntryHasSectionLearnings(e)),
            Decisions = raw.Count(e => EntryHasSectionDecisions(e)),
            Gratitude = raw.Count(e => EntryHasSectionGratitude(e)),
            Reflections = raw.Count(e => EntryHasSectionReflections(e)),
        };

        var gamification = BuildGamification(raw, today);
        var linkOptions = await LoadJournalLinkOptionsAsync(c, user, ct).ConfigureAwait(false);

        try
        {
            var projects = new List<(long Id, string Name)>();
            await using var cmd = c.CreateCommand();
            // Lists up to 30 open projects; a null status counts as in_progress, and the finished
            // statuses are compared in lowercase.
            cmd.CommandText = """
                SELECT id, COALESCE(name,'Proyecto') FROM projects
                WHERE user_id = $u
                  AND lower(COALESCE(status,'in_progress')) NOT IN ('finished','completed','cancelled')
                ORDER BY name LIMIT 30;
                """;
            cmd.Parameters.AddWithValue("$u", user);
            await using var r = await cmd.ExecuteReaderAsync(ct).ConfigureAwait(false);
            while (await r.ReadAsync(ct).ConfigureAwait(false))
                projects.Add((Convert.ToInt64(r.GetValue(0)), r.GetValue(1)?.ToString() ?? ""));

            // When the loaded options are a mutable Dictionary, the project list is written into
            // it; otherwise it is copied into a new case-insensitive dictionary. If the query
            // fails, the options keep no added project key.
            if (linkOptions is Dictionary<string, IReadOnlyList<(long, string)>> map)
            {
                map["project"] = projects;
            }
            else
            {
                linkOptions = new Dictionary<string, IReadOnlyList<(long, string)>>(linkOptions, StringComparer.OrdinalIgnoreCase)
                {
                    ["project"] = projects,
                };
            }
        }
        catch { /* tabla opcional */ }

        // The index depends only on the user and today's date string plus ":quote", so each user
        // sees the same quote throughout the day.
        var habitQuote = HabitDailyQuotes[HabitJournalProgress.DeterministicIndex(
            user,
            today.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + ":quote",
            HabitDailyQuotes.Length)];

        // JournalTags is derived from tagList, so like JournalModuleTags it excludes the favorite
        // tag.
        return new ModuleListReadModel
        {
            Title = "Journal",
            Eyebrow = "Desarrollo personal",
            Subtitle = "Registra tus pensamientos, decisiones y aprendizajes para construir una memoria de tu crecimiento personal.",
            JournalModuleEntries = entries,
            JournalModuleTags = tagList,
            JournalCalendarDays = calendar,
            JournalMonthYm = ym,
            JournalMonthLabel = FormatMonthLabel(ym),
            JournalMonthlyStats = monthlyStats,
            JournalMoodChart = moodChart,
            JournalTopTags = popularTags,
            JournalGamification = gamification,
            JournalSectionCounts = sectionCounts,
            JournalFavoriteTagId = favoriteTagId,
            JournalDailyQuote = habitQuote,
            JournalLinkOptions = linkOptions,
            JournalTags = tagList.Select(t => (t.Id, t.Name, t.Color)).ToList(),
            Actions = new[]
            {
                new ModuleAction { Id = "create-journal", Label = "Nueva entrada", IsPrimary = true },
            },
        };
    }
}
