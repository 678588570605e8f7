/*
 * Builds read models for list screens from the local SQLite database: the Journal screen, plus
 * compact catalogs of payment methods, suppliers, origins, vaults, purposes, open projects and
 * open income sources. The public journal entry point opens a read-only connection. The core
 * loader resolves the current user, reads categories and up to 100 entries, and filters those
 * entries in memory by month, section, mood, tag and search text. It then gathers stats, counts,
 * mood chart, tag cloud and streaks through further loaders, and derives the calendar and
 * gamification from the same loaded entries. A missing database or any exception yields an empty
 * journal shell, and catalog loaders swallow SqliteException so a schema without a table gives an
 * empty list.
 */
using System.Globalization;
using System.Text;
using System.Text.Json;
using Galnovex.Application.Abstractions;
using Galnovex.Application.ReadModels;
using Galnovex.Domain.Finance;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;

namespace Galnovex.Infrastructure.Persistence;

/// <summary>
/// Read-only enterprise module catalog queries (IModuleListStore path only).
/// </summary>
public sealed partial class SqliteModuleListStore : IModuleListStore
{
    private readonly SqliteConnectionFactory _factory;
    private readonly IAppDataPaths _paths;
    private readonly IFinancialEngine _engine;
    private readonly ICurrencyService _currency;
    private readonly ILogger<SqliteModuleListStore> _logger;
    /// <summary>
    /// Assigned on every construction, so it holds the currency service of the most recently built
    /// instance, and static members can reach it without an instance.
    /// </summary>
    private static ICurrencyService? _currencySvc;

    private const string FavoriteTagName = "Favoritas";

    public SqliteModuleListStore(
        SqliteConnectionFactory factory,
        IAppDataPaths paths,
        IFinancialEngine engine,
        ICurrencyService currency,
        ILogger<SqliteModuleListStore> logger)
    {
        _factory = factory;
        _paths = paths;
        _engine = engine;
        _currency = currency;
        _currencySvc = currency;
        _logger = logger;
    }

    // ── Journal enterprise module ─────────────────────────────────────────

    public async Task<ModuleListReadModel> LoadJournalModuleAsync(
        string? monthYm = null,
        string section = "all",
        string? search = "",
        string? filterMood = "",
        string? filterTag = "",
        CancellationToken cancellationToken = default)
    {
        // Returns before any connection is opened, so a first run without a database file still
        // gets a renderable screen.
        if (!_paths.DatabaseExists)
            return EmptyJournalShell(monthYm);

        try
        {
            // The connection is disposed by the await using only after the core loader has
            // finished every query on it.
            var connection = _factory.OpenReadOnly();
            await using var _ = connection.ConfigureAwait(false);
            return await LoadJournalModuleCoreAsync(connection, monthYm, section, search, filterMood, filterTag, cancellationToken)
                .ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            // Every failure ends here, cancellation included, since OperationCanceledException is
            // an Exception; the caller gets the empty shell instead of an exception.
            _logger.LogDebug(ex, "Journal module load failed");
            return EmptyJournalShell(monthYm);
        }
    }

    /// <summary>
    /// Mirrors the titles of the loaded model and normalizes the month, so an invalid month shows
    /// the current one. The mood chart lists each catalog mood at zero so the legend stays
    /// complete, and only the create action is offered.
    /// </summary>
    private static ModuleListReadModel EmptyJournalShell(string? monthYm)
    {
        var ym = NormalizeMonthYm(monthYm);
        return new ModuleListReadModel
        {
            Title = "Journal",
            Eyebrow = "Desarrollo personal",
            Subtitle = "Registra tus pensamientos, decisiones y aprendizajes para construir una memoria de tu crecimiento personal.",
            JournalMonthYm = ym,
            JournalMonthLabel = FormatMonthLabel(ym),
            JournalSectionCounts = new JournalSectionCountsRow(),
            JournalMonthlyStats = new JournalMonthlyStatsRow(),
            JournalGamification = new JournalGamificationRow(),
            JournalMoodChart = JournalMoodCatalog.Select(m => new JournalMoodSliceRow
            {
                Mood = m.Mood,
                Label = m.Label,
                Emoji = m.Emoji,
                Color = m.Color,
                Count = 0,
                Pct = 0
            }).ToList(),
            Actions =
            [
                new ModuleAction { Id = "create-journal", Label = "Nueva entrada", IsPrimary = true }
            ]
        };
    }

    /// <summary>
    /// Shares the one connection across every query and in-memory step, and all of them are scoped
    /// to the user resolved first.
    /// </summary>
    private async Task<ModuleListReadModel> LoadJournalModuleCoreAsync(
        SqliteConnection c,
        string? monthYm,
        string? section,
        string? search,
        string? filterMood,
        string? filterTag,
        CancellationToken ct)
    {
        var userId = await SqliteCurrentUser.ResolveAsync(c, ct).ConfigureAwait(false);
        var ym = NormalizeMonthYm(monthYm);
        // A null section becomes "all"; an empty string stays empty, and the section tokens below
        // also treat that as "all".
        var sec = (section ?? "all").ToLowerInvariant();
        var q = (search ?? "").Trim();
        // Lowercased once so the per-row mood check can compare ordinally.
        var mood = (filterMood ?? "").Trim().ToLowerInvariant();
        var tag = (filterTag ?? "").Trim();
        // Local-clock date that drives the streak, the calendar's IsToday and IsFuture flags, and
        // the gamification streak.
        var today = DateOnly.FromDateTime(DateTime.Now);

        var categories = new List<JournalCategoryRow>();
        // A SqliteException, for example when the categories table does not exist, leaves the list
        // empty and loading continues.
        try
        {
            await using (var cmd = c.CreateCommand())
            {
                cmd.CommandText = "SELECT id, name, color, icon FROM journal_categories WHERE user_id = $u ORDER BY sort_order ASC, name ASC;";
                cmd.Parameters.AddWithValue("$u", userId);
                await using var rdr = await cmd.ExecuteReaderAsync(ct).ConfigureAwait(false);
                while (await rdr.ReadAsync(ct).ConfigureAwait(false))
                {
                    categories.Add(new JournalCategoryRow
                    {
                        Id = rdr.GetInt64(0),
                        Name = rdr.IsDBNull(1) ? "" : rdr.GetString(1),
                        Color = rdr.IsDBNull(2) ? null : rdr.GetString(2),
                        Icon = rdr.IsDBNull(3) ? null : rdr.GetString(3)
                    });
                }
            }
        }
        catch (SqliteException)
        {
            // Categorías opcionales.
        }

        var rawEntries = new List<RawJournalEntry>();
        await using (var cmd = c.CreateCommand())
        {
            // The CASE puts entries of the viewed month ahead of all others before the 100-row
            // cap. If the month has 30 entries and there are 500 older ones, all 30 are read,
            // followed by the 70 newest of the rest.
            cmd.CommandText = """
                SELECT id, entry_date, title, content, did_today, learned, mistake, financial_decision, improve_tomorrow,
                       mood, category_id, tags_json, created_at, updated_at
                FROM journal_entries
                WHERE user_id = $u AND deleted_at IS NULL
                ORDER BY CASE WHEN substr(entry_date, 1, 7) = $ym THEN 0 ELSE 1 END,
                         entry_date DESC, COALESCE(updated_at, created_at) DESC, id DESC
                LIMIT 100;
                """;
            cmd.Parameters.AddWithValue("$u", userId);
            cmd.Parameters.AddWithValue("$ym", ym);
            await using var rdr = await cmd.ExecuteReaderAsync(ct).ConfigureAwait(false);
            while (await rdr.ReadAsync(ct).ConfigureAwait(false))
            {
                // Null text columns become empty strings and a null mood becomes "good", so later
                // steps never see null for these fields.
                rawEntries.Add(new RawJournalEntry
                {
                    Id = rdr.GetInt64(0),
                    EntryDateRaw = rdr.IsDBNull(1) ? "" : rdr.GetString(1),
                    Title = rdr.IsDBNull(2) ? "" : rdr.GetString(2),
                    Content = rdr.IsDBNull(3) ? "" : rdr.GetString(3),
                    DidToday = rdr.IsDBNull(4) ? "" : rdr.GetString(4),
                    Learned = rdr.IsDBNull(5) ? "" : rdr.GetString(5),
                    Mistake = rdr.IsDBNull(6) ? "" : rdr.GetString(6),
                    FinancialDecision = rdr.IsDBNull(7) ? "" : rdr.GetString(7),
                    ImproveTomorrow = rdr.IsDBNull(8) ? "" : rdr.GetString(8),
                    Mood = rdr.IsDBNull(9) ? "good" : (rdr.GetString(9) ?? "good"),
                    CategoryId = rdr.IsDBNull(10) ? null : rdr.GetInt64(10),
                    TagsJson = rdr.IsDBNull(11) ? null : rdr.GetString(11),
                    CreatedAtRaw = rdr.IsDBNull(12) ? "" : rdr.GetString(12),
                    UpdatedAtRaw = rdr.IsDBNull(13) ? "" : rdr.GetString(13)
                });
            }
        }

        var rows = new List<ModuleListRow>();
        foreach (var raw in rawEntries)
        {
            // An entry date that does not parse stays MinValue, which skips the month check below,
            // so such entries appear in every month.
            var entryDate = DateOnly.MinValue;
            TryParseDate(raw.EntryDateRaw, out entryDate);

            if (entryDate != DateOnly.MinValue)
            {
                var rowYm = entryDate.ToString("yyyy-MM", CultureInfo.InvariantCulture);
                // Both sides are "yyyy-MM" keys, so an ordinal comparison is enough.
                if (!string.Equals(rowYm, ym, StringComparison.Ordinal))
                    continue;
            }

            // The favorites section keeps only entries whose tags include the favorite tag; other
            // sections do not filter here.
            if (sec == "favorites" && !HasFavoriteTag(raw.TagsJson))
                continue;

            // A mood of "" or "all" means no mood filter; otherwise the entry's lowercased mood
            // must match exactly.
            if (mood is not ("" or "all") && !string.Equals((raw.Mood ?? "").ToLowerInvariant(), mood, StringComparison.Ordinal))
                continue;

            if (!string.IsNullOrEmpty(tag) && !TagsContain(raw.TagsJson, tag))
                continue;

            // A blank title shows the placeholder "Nueva entrada".
            var title = string.IsNullOrWhiteSpace(raw.Title) ? "Nueva entrada" : raw.Title.Trim();
            // When the free-text content is blank, the structured fields joined by blank lines
            // stand in for it; this may be null if they are all blank.
            var legacyContent = string.IsNullOrWhiteSpace(raw.Content) ? ComposeLegacyContent(raw) : raw.Content;

            // Search is a case-insensitive substring match over the title, content and each
            // structured field after markup is removed, using the trimmed query.
            if (q.Length is > 0)
            {
                var plain = StripTags(string.Join(' ', new[] { title, legacyContent, raw.DidToday, raw.Learned, raw.Mistake, raw.FinancialDecision, raw.ImproveTomorrow }.Where(s => !string.IsNullOrWhiteSpace(s))));
                if (plain.IndexOf(q, StringComparison.OrdinalIgnoreCase) < 0)
                    continue;
            }

            // The word count leaves out the title; string.Join treats null parts as empty.
            var wordCount = CountWords(StripTags(string.Join(' ', new[] { legacyContent, raw.DidToday, raw.Learned, raw.Mistake, raw.FinancialDecision, raw.ImproveTomorrow })));
            var snippet = BuildSnippet(legacyContent ?? raw.DidToday ?? raw.Learned ?? raw.Mistake ?? raw.FinancialDecision ?? raw.ImproveTomorrow ?? "", 140);
            var dateLabel = FormatEntryDateLabel(entryDate, raw.UpdatedAtRaw ?? raw.CreatedAtRaw);
            // Normalized mood used both as the row status and as the key for label, emoji and
            // color.
            var moodOk = string.IsNullOrEmpty(raw.Mood) ? "good" : raw.Mood.Trim().ToLowerInvariant();
            var (moodLabel, moodEmoji, moodColor) = ResolveMood(moodOk);
            var tagsJoined = FormatTagsChips(raw.TagsJson);

            // Meta carries the ISO date for navigation, or "" when the date did not parse; Icon
            // and Color repeat the mood emoji and color.
            rows.Add(new ModuleListRow
            {
                Id = raw.Id,
                Primary = title,
                Secondary = dateLabel,
                Tertiary = snippet,
                Status = moodOk,
                Meta = entryDate == DateOnly.MinValue ? "" : entryDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                Icon = moodEmoji,
                Color = moodColor,
                JournalMoodLabel = moodLabel,
                JournalMoodEmoji = moodEmoji,
                JournalMoodColor = moodColor,
                JournalWords = wordCount,
                JournalTags = tagsJoined,
                JournalIsFavorite = HasFavoriteTag(raw.TagsJson)
            });
        }

        // These aggregates take only the user and month, not the section, mood, tag or search
        // filters, so badges and stats stay the same while rows are filtered. The calendar and
        // gamification use every loaded entry, unfiltered but within the 100-row cap.
        var stats = await LoadJournalMonthlyStatsAsync(c, userId, ym, ct).ConfigureAwait(false);
        var counts = await LoadJournalSectionCountsAsync(c, userId, ym, ct).ConfigureAwait(false);
        var moodChart = await LoadJournalMoodChartAsync(c, userId, ym, ct).ConfigureAwait(false);
        var tagCloud = await LoadJournalTagCloudAsync(c, userId, ym, 12, ct).ConfigureAwait(false);
        var streaks = await LoadJournalStreaksAsync(c, userId, today, ct).ConfigureAwait(false);
        var calendar = BuildJournalCalendar(ym, today, rawEntries);
        var achievements = BuildGamification(rawEntries, today);

        // The "recent" token shows the same badge count as "all".
        var sectionFilter = new List<JournalSectionFilterToken>
        {
            new()
            {
                Id = "all",
                Label = "Todo",
                BadgeCount = counts.All,
                Active = sec is "all" or "",
                BadgeVariant = "all"
            },
            new()
            {
                Id = "recent",
                Label = "Recientes",
                BadgeCount = counts.All,
                Active = sec == "recent",
                BadgeVariant = "all"
            },
            new()
            {
                Id = "favorites",
                Label = "Favoritos",
                BadgeCount = counts.Favorites,
                Active = sec == "favorites",
                BadgeVariant = "favorites"
            }
        };

        var moodFilter = new List<JournalMoodFilterToken>();
        // One filter token per catalog mood, marked active when it equals the requested mood. The
        // variant maps "ok" to "neutral" and "bad" to "low", and any other code falls back to
        // "good".
        foreach (var (code, label, emoji, color) in JournalMoodCatalog)
        {
            var active = mood == code;
            moodFilter.Add(new JournalMoodFilterToken
            {
                Code = code,
                Label = label,
                Emoji = emoji,
                Variant = code switch
                {
                    "great" => "great",
                    "good" => "good",
                    "ok" => "neutral",
                    "bad" => "low",
                    "awful" => "awful",
                    _ => "good"
                },
                Active = active
            });
        }

        // The full action set is offered only here; the empty shell has just the create action.
        return new ModuleListReadModel
        {
            Title = "Journal",
            Eyebrow = "Desarrollo personal",
            Subtitle = "Registra tus pensamientos, decisiones y aprendizajes para construir una memoria de tu crecimiento personal.",
            JournalMonthYm = ym,
            JournalMonthLabel = FormatMonthLabel(ym),
            JournalSectionCounts = counts,
            JournalSectionFilter = sectionFilter,
            JournalMoodFilter = moodFilter,
            JournalMonthlyStats = stats,
            JournalMoodChart = moodChart,
            JournalTagCloud = tagCloud,
            JournalStreaks = streaks,
            JournalCalendar = calendar,
            JournalGamification = achievements,
            JournalEntries = rows,
            Actions =
            [
                new ModuleAction { Id = "create-journal", Label = "Nueva entrada", IsPrimary = true },
                new ModuleAction { Id = "prev-month", Label = "Mes anterior" },
                new ModuleAction { Id = "next-month", Label = "Mes siguiente" },
                new ModuleAction { Id = "export", Label = "Exportar" },
                new ModuleAction { Id = "view-calendar", Label = "Ver calendario" },
                new ModuleAction { Id = "edit", Label = "Editar" },
                new ModuleAction { Id = "favorite", Label = "Favoritar" },
                new ModuleAction { Id = "delete", Label = "Eliminar", IsDestructive = true }
            ]
        };
    }

    /// <summary>Días dentro del mes visible con color de ánimo si existe entrada.</summary>
    private static List<JournalCalendarDayRow> BuildJournalCalendar(string ym, DateOnly today, List<RawJournalEntry> rawEntries)
    {
        // A month key that does not parse falls back to the month of today.
        if (!DateOnly.TryParseExact(ym + "-01", "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var first))
            first = new DateOnly(today.Year, today.Month, 1);
        // The last day is one month after the first day, minus one day; for a 29-day February this
        // gives 29.
        var last = first.AddMonths(1).AddDays(-1);

        // TryAdd keeps the first entry seen for a day. Entries arrive newest date first and most
        // recently updated first within a date, so that entry's mood colors the day.
        var moodByDay = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (var e in rawEntries)
        {
            if (!TryParseDate(e.EntryDateRaw, out var d))
                continue;
            if (d < first || d > last)
                continue;
            var key = d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            moodByDay.TryAdd(key, e.Mood);
        }

        var cal = new List<JournalCalendarDayRow>();
        for (var d = first; d <= last; d = d.AddDays(1))
        {
            var key = d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            // The abbreviated weekday in EsCo has its trailing period removed and only its first
            // letter kept, uppercased; an abbreviation such as "abc." becomes "A".
            var dow = d.ToDateTime(TimeOnly.MinValue).ToString("ddd", EsCo);
            var label = string.IsNullOrEmpty(dow)
                ? ""
                : dow.TrimEnd('.').Length > 0
                    ? dow.TrimEnd('.')[..1].ToUpperInvariant()
                    : "";
            // md stays null on days without an entry.
            moodByDay.TryGetValue(key, out var md);
            cal.Add(new JournalCalendarDayRow
            {
                DateIso = key,
                Day = d.Day,
                Label = label,
                HasEntry = moodByDay.ContainsKey(key),
                Mood = md,
                IsToday = d == today,
                IsFuture = d > today
            });
        }

        return cal;
    }

    /// <summary>Racha ligada al día calendario actual; el récord usa agrupación por mes.</summary>
    private static JournalGamificationRow BuildGamification(List<RawJournalEntry> rawEntries, DateOnly today)
    {
        // A set of distinct entry days, so several entries on one day count once.
        var days = new HashSet<string>(StringComparer.Ordinal);
        foreach (var e in rawEntries)
        {
            if (!TryParseDate(e.EntryDateRaw, out var d))
                continue;
            days.Add(d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
        }

        var streak = 0;
        var cursor = today;
        // With no entry today, counting starts at yesterday, so the streak is not broken before
        // today's entry is written. Entries on each of the three days before today and none today
        // give 3.
        if (!days.Contains(cursor.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)))
            cursor = cursor.AddDays(-1);
        while (days.Contains(cursor.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)))
        {
            streak++;
            cursor = cursor.AddDays(-1);
        }

        // Only the 100 entries loaded (the viewed month's first, then the newest) are counted, so
        // the best month and the streak cannot reach further back than those rows.
        var byMonth = rawEntries
            .Where(e => TryParseDate(e.EntryDateRaw, out _))
            .GroupBy(e => { TryParseDate(e.EntryDateRaw, out var d); return d.ToString("yyyy-MM", CultureInfo.InvariantCulture); })
            .Select(g => new { Key = g.Key, Count = g.Count() })
            .OrderByDescending(x => x.Count)
            .ThenByDescending(x => x.Key)
            .FirstOrDefault();

        // The label stays "—" when no loaded entry has a parsable date. Otherwise it becomes the
        // abbreviated month and year followed by the entry count; ties go to the later month key.
        var bestLabel = "—";
        if (byMonth is { Count: > 0 } best
            && !string.IsNullOrEmpty(best.Key)
            && DateOnly.TryParseExact(best.Key + "-01", "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var bd))
        {
            bestLabel = $"{UcFirst(bd.ToDateTime(TimeOnly.MinValue).ToString("MMM yyyy", EsCo))} · {best.Count}";
        }

        var words = 0;
        foreach (var e in rawEntries)
        {
            // Counts only content and structured fields, without the title. It uses the raw
            // content, not the composed fallback, so structured text is counted once.
            var plain = StripTags(string.Join(' ', new[] { e.Content, e.DidToday, e.Learned, e.Mistake, e.FinancialDecision, e.ImproveTomorrow }.Where(s => !string.IsNullOrWhiteSpace(s))));
            words += CountWords(plain);
        }

        // Minutes assume 30 words per minute with banker's rounding: 45 words give 1.5, rounded to
        // 2, and 15 words give 0.5, rounded to 0.
        return new JournalGamificationRow
        {
            Streak = streak,
            BestMonth = bestLabel,
            TotalWords = words,
            Minutes = (int)Math.Round(words / 30d)
        };
    }

    private static string NormalizeMonthYm(string? monthYm)
    {
        // A month is valid only if appending "-01" gives an exact yyyy-MM-dd date, so a thirteenth
        // month fails. Valid input is returned trimmed; anything else becomes the current month
        // with zero-padded year and month.
        if (!string.IsNullOrWhiteSpace(monthYm) && DateOnly.TryParseExact(monthYm.Trim() + "-01", "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out _))
            return monthYm.Trim();
        var today = DateTime.Now;
        return $"{today.Year:D4}-{today.Month:D2}";
    }

    /// <summary>Nombre de mes en letra (primera letra en mayúscula) seguido de año en numerales.</summary>
    private static string FormatMonthLabel(string ym)
    {
        // An unparsable key is returned unchanged as its own label.
        if (!DateOnly.TryParseExact(ym + "-01", "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var d))
            return ym;
        return UcFirst(d.ToDateTime(TimeOnly.MinValue).ToString("MMMM yyyy", EsCo));
    }

    /// <summary>Encabezado de tarjeta: día de la semana · fecha abreviada · hora de la última actualización.</summary>
    private static string FormatEntryDateLabel(DateOnly entryDate, string? updatedAtRaw)
    {
        // Entries without a parsable date get "—" in place of a heading.
        if (entryDate == DateOnly.MinValue)
            return "—";
        var dt = entryDate.ToDateTime(TimeOnly.MinValue);
        var day = UcFirst(dt.ToString("dddd", EsCo));
        var month = dt.ToString("d MMM yyyy", EsCo);
        var date = day + " · " + month;
        // The time is appended only when the timestamp parses with the invariant culture, assumed
        // local, and is printed with an AM/PM designator.
        if (!string.IsNullOrWhiteSpace(updatedAtRaw) && DateTime.TryParse(updatedAtRaw, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out var u))
        {
            date += " · " + u.ToString("h:mm tt", CultureInfo.InvariantCulture);
        }

        return date;
    }

    /// <summary>
    /// Whitespace-only input is returned untouched; anything else is trimmed and has only its first
    /// character uppercased with EsCo.
    /// </summary>
    private static string UcFirst(string value)
    {
        if (string.IsNullOrWhiteSpace(value))
            return value;
        var chars = value.Trim().ToCharArray();
        chars[0] = char.ToUpper(chars[0], EsCo);
        return new string(chars);
    }

    /// <summary>
    /// Drops every character from a '&lt;' through the next '&gt;'. A '&lt;' with no closing '&gt;'
    /// hides the rest of the text, a stray '&gt;' is dropped, and entities are left as written.
    /// </summary>
    private static string StripTags(string html)
    {
        if (string.IsNullOrEmpty(html))
            return "";
        var sb = new StringBuilder(html.Length);
        var inTag = false;
        foreach (var ch in html)
        {
            if (ch == '<')
            {
                inTag = true;
                continue;
            }

            if (ch == '>')
            {
                inTag = false;
                continue;
            }

            if (!inTag)
                sb.Append(ch);
        }

        return sb.ToString();
    }

    private static int CountWords(string text)
    {
        if (string.IsNullOrWhiteSpace(text))
            return 0;
        // A null separator array splits on any whitespace, and RemoveEmptyEntries keeps repeated
        // spaces from adding words.
        return text.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries).Length;
    }

    private static string? ComposeLegacyContent(RawJournalEntry e)
    {
        var parts = new[] { e.DidToday, e.Learned, e.Mistake, e.FinancialDecision, e.ImproveTomorrow }
            .Where(s => !string.IsNullOrWhiteSpace(s))
            .ToList();
        // Returns null instead of an empty string when every structured field is blank, so callers
        // can tell there is no content.
        return parts.Count == 0 ? null : string.Join("\n\n", parts);
    }

    private static async Task<ModuleListReadModel> LoadNamedCatalogAsync(SqliteConnection connection, string table, long userId, CancellationToken cancellationToken)
    {
        var rows = new List<ModuleListRow>();
        try
        {
            await using var cmd = connection.CreateCommand();
            // Each known table has its own query with its own user, status and order rules, and
            // the column count varies. Rows below are therefore mapped by FieldCount, except for
            // financial_purposes.
            cmd.CommandText = table switch
            {
                "payment_methods" => """
                                    SELECT id, name, status FROM payment_methods
                                    WHERE user_id = $u AND status = 'active'
                                    ORDER BY sort_order ASC, name ASC;
                                    """,
                "financial_origins" => """
                                      SELECT id, name,
                                             CASE WHEN archived_at IS NULL THEN 'active' ELSE 'archived' END,
                                             COALESCE(notes, '')
                                      FROM financial_origins
                                      WHERE user_id = $u AND archived_at IS NULL
                                      ORDER BY name ASC;
                                      """,
                "money_vaults" => """
                                 SELECT id, name, COALESCE(status, 'active')
                                 FROM money_vaults
                                 WHERE user_id = $u
                                   AND lower(COALESCE(status, 'active')) = 'active'
                                 ORDER BY sort_order ASC, name COLLATE NOCASE;
                                 """,
                "suppliers" => """
                              SELECT id, name, COALESCE(status, 'active')
                              FROM suppliers
                              WHERE user_id = $u
                                AND COALESCE(status, 'active') = 'active'
                              ORDER BY name COLLATE NOCASE;
                              """,
                "financial_purposes" => """
                                        SELECT id, name, COALESCE(status, 'active'), COALESCE(description, ''),
                                               COALESCE(icon, 'target'), COALESCE(color, '#6D5DF6')
                                        FROM financial_purposes
                                        WHERE user_id = $u AND deleted_at IS NULL
                                        ORDER BY sort_order ASC, name ASC;
                                        """,
                _ => $"SELECT id, name, '' FROM \"{(table ?? "").Replace("\"", "\"\"")}\" ORDER BY name ASC;"
            };
            // Only the known tables' queries reference $u, so only they get the parameter.
            if (table is "payment_methods" or "financial_origins" or "money_vaults" or "suppliers" or "financial_purposes")
                cmd.Parameters.AddWithValue("$u", userId);
            await using var reader = await cmd.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);
            // financial_purposes has six columns with defaults for status, icon and color. Other
            // tables map a status and an optional description only when those columns exist in the
            // result.
            while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
                if (table == "financial_purposes")
                    rows.Add(new ModuleListRow
                    {
                        Id = reader.GetInt64(0),
                        Primary = reader.IsDBNull(1) ? "" : reader.GetString(1),
                        Status = reader.IsDBNull(2) ? "active" : reader.GetString(2),
                        Secondary = reader.IsDBNull(3) ? "" : reader.GetString(3),
                        Icon = reader.IsDBNull(4) ? "target" : reader.GetString(4),
                        Color = reader.IsDBNull(5) ? "#6D5DF6" : reader.GetString(5)
                    });
                else
                    rows.Add(new ModuleListRow
                    {
                        Id = reader.GetInt64(0),
                        Primary = reader.IsDBNull(1) ? "" : reader.GetString(1),
                        Status = reader.FieldCount > 2 && !reader.IsDBNull(2) ? reader.GetString(2) : "",
                        Secondary = reader.FieldCount > 3 && !reader.IsDBNull(3) ? reader.GetString(3) : ""
                    });
        }
        catch (SqliteException)
        {
            // Catálogo opcional.
        }

        // The model's title is the table key, so callers can tell which catalog they received.
        return new ModuleListReadModel { Title = table, Rows = rows };
    }

    /// <summary>Lista compacta para selector nuevo registro: solo proyectos que siguen abiertos.</summary>
    private static async Task<ModuleListReadModel> LoadOpenProjectsForNewRecordsAsync(SqliteConnection connection, CancellationToken cancellationToken)
    {
        var userId = await SqliteCurrentUser.ResolveAsync(connection, cancellationToken).ConfigureAwait(false);
        var rows = new List<ModuleListRow>();
        await using var cmd = connection.CreateCommand();
        // A null status counts as in_progress and is open. The comparison is lowercased, so any
        // casing of finished, completed or cancelled excludes the project.
        cmd.CommandText = """
            SELECT id, name
            FROM projects
            WHERE user_id = $u
              AND lower(COALESCE(status,'in_progress')) NOT IN ('finished','completed','cancelled')
            ORDER BY name ASC;
            """;
        cmd.Parameters.AddWithValue("$u", userId);
        await using var reader = await cmd.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);
        while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
            rows.Add(new ModuleListRow
            {
                Id = reader.GetInt64(0),
                Primary = reader.IsDBNull(1) ? "" : reader.GetString(1)
            });
        return new ModuleListReadModel { Title = "projects-open", Rows = rows };
    }

    private static async Task<ModuleListReadModel> LoadOpenIncomeSourcesForNewRecordsAsync(SqliteConnection connection, CancellationToken cancellationToken)
    {
        var userId = await SqliteCurrentUser.ResolveAsync(connection, cancellationToken).ConfigureAwait(false);
        var rows = new List<ModuleListRow>();
        await using var cmd = connection.CreateCommand();
        // Ocultar espejos "Proyecto: …" que corresponden a un proyecto ya cancelado/completado
        cmd.CommandText = """
            SELECT s.id, s.name
            FROM income_sources s
            WHERE s.user_id = $u
              AND lower(substr(COALESCE(s.name, ''), 1, 10)) <> 'proyecto: '
              AND NOT EXISTS (
                SELECT 1
                FROM projects p
                WHERE p.user_id = s.user_id
                  AND lower(s.name) = lower(
                        CASE
                            WHEN length('Proyecto: ' || p.name) > 120
                            THEN substr('Proyecto: ' || p.name, 1, 120)
                            ELSE 'Proyecto: ' || p.name
                        END)
                  AND lower(COALESCE(p.status, 'in_progress')) IN ('finished','completed','cancelled')
            )
            ORDER BY s.sort_order ASC, s.name ASC;
            """;
        cmd.Parameters.AddWithValue("$u", userId);
        await using var reader = await cmd.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);
        while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
            rows.Add(new ModuleListRow
            {
                Id = reader.GetInt64(0),
                Primary = reader.IsDBNull(1) ? "" : reader.GetString(1)
            });
        return new ModuleListReadModel { Title = "income-sources-open", Rows = rows };
    }

    private static async Task<ModuleListReadModel> LoadPaymentMethodsModuleAsync(SqliteConnection connection, CancellationToken cancellationToken)
    {
        var rows = new List<ModuleListRow>();
        // The user is resolved outside the try, so a failure there propagates, while a missing
        // table only yields an empty list.
        var userId = await SqliteCurrentUser.ResolveAsync(connection, cancellationToken).ConfigureAwait(false);
        try
        {
            await using var cmd = connection.CreateCommand();
            // Unlike the catalog path, this lists every status so the management screen can show
            // inactive methods. Nulls fall back to the same defaults as the mapping below.
            cmd.CommandText = """
                SELECT id, name, COALESCE(description,''), COALESCE(type,'other'),
                       COALESCE(icon,'credit-card'), COALESCE(color,'#159A91'), COALESCE(status,'active')
                FROM payment_methods
                WHERE user_id = $u
                ORDER BY sort_order ASC, name ASC;
                """;
            cmd.Parameters.AddWithValue("$u", userId);
            await using var reader = await cmd.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);
            while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
                rows.Add(new ModuleListRow
                {
                    Id = reader.GetInt64(0),
                    Primary = reader.IsDBNull(1) ? "" : reader.GetString(1),
                    Secondary = reader.IsDBNull(2) ? "" : reader.GetString(2),
                    Tertiary = reader.IsDBNull(3) ? "other" : reader.GetString(3),
                    Icon = reader.IsDBNull(4) ? "credit-card" : reader.GetString(4),
                    Color = reader.IsDBNull(5) ? "#159A91" : reader.GetString(5),
                    Status = reader.IsDBNull(6) ? "active" : reader.GetString(6)
                });
        }
        catch (SqliteException)
        {
            // Tabla opcional en esquemas antiguos.
        }

        return new ModuleListReadModel { Title = "Métodos de pago", Rows = rows };
    }

    private static async Task<ModuleListReadModel> LoadSuppliersModuleAsync(SqliteConnection connection, CancellationToken cancellationToken)
    {
        var rows = new List<ModuleListRow>();
        // As with payment methods, the user lookup is outside the try and its exceptions reach the
        // caller.
        var userId = await SqliteCurrentUser.ResolveAsync(connection, cancellationToken).ConfigureAwait(false);
        try
        {
            await using var cmd = connection.CreateCommand();
            cmd.CommandText = """
                SELECT id, name, COALESCE(type,'company'), COALESCE(phone,''), COALESCE(email,''),
                       COALESCE(status,'active')
                FROM suppliers
                WHERE user_id = $u
                ORDER BY name COLLATE NOCASE;
                """;
            cmd.Parameters.AddWithValue("$u", userId);
            await using var reader = await cmd.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);
            while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
            {
                var type = reader.IsDBNull(2) ? "company" : reader.GetString(2);
                var phone = reader.IsDBNull(3) ? "" : reader.GetString(3);
                var email = reader.IsDBNull(4) ? "" : reader.GetString(4);
                // The secondary line joins the trimmed phone and email with " · " and skips empty
                // parts, so a supplier with only an email shows just the email. With neither, it
                // shows "Persona" for type person, in any casing, and "Empresa" for every other
                // type.
                var secondary = string.Join(" · ", new[] { phone.Trim(), email.Trim() }.Where(s => s.Length > 0));
                if (secondary.Length == 0)
                    secondary = string.Equals(type, "person", StringComparison.OrdinalIgnoreCase) ? "Persona" : "Empresa";
                rows.Add(new ModuleListRow
                {
                    Id = reader.GetInt64(0),
                    Primary = reader.IsDBNull(1) ? "" : reader.GetString(1),
                    Secondary = secondary,
                    Status = reader.IsDBNull(5) ? "active" : reader.GetString(5)
                });
            }
        }
        catch (SqliteException)
        {
            // Tabla opcional en esquemas antiguos.
        }

        return new ModuleListReadModel { Title = "Proveedores", Rows = rows };
    }
}
