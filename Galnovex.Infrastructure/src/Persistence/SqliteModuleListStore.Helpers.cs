/*
 * Helpers shared by the module list loaders: labels and money formatting, journal aggregates,
 * project lookups, generic row and donut queries, capital history and fund cards. Each journal
 * loader calls ReadJournalMonthAsync for one yyyy-MM month and computes its figures in memory, so
 * each one runs its own query. The generic queries and the project maps catch SqliteException and
 * return what was read so far, which lets optional tables or columns be absent. DisplayCurrency is
 * an AsyncLocal, so its value flows with the async flow that set it rather than being shared by
 * concurrent loads.
 */
using System.Globalization;
using System.Text.Json;
using Galnovex.Application.Abstractions;
using Galnovex.Application.ReadModels;
using Microsoft.Data.Sqlite;

namespace Galnovex.Infrastructure.Persistence;

/// <summary>Shared helpers of the module list loaders (formatting, journal aggregates, capital queries).</summary>
public sealed partial class SqliteModuleListStore : IModuleListStore
{
    /// <summary>User's base currency for the current load; set before any row is formatted.</summary>
    private static readonly AsyncLocal<string?> DisplayCurrency = new();

    /// <summary>Culture for dates and month names shown in Spanish.</summary>
    private static readonly CultureInfo EsCo = CultureInfo.GetCultureInfo("es-CO");

    /// <summary>Journal moods in display order: code, label, emoji and colour.</summary>
    private static readonly (string Mood, string Label, string Emoji, string Color)[] JournalMoodCatalog =
    [
        ("great", "Excelente", "🤩", "#10B981"),
        ("good", "Bien", "🙂", "#22C55E"),
        ("ok", "Normal", "😐", "#F59E0B"),
        ("bad", "Mal", "😕", "#F97316"),
        ("awful", "Terrible", "😞", "#EF4444"),
    ];

    /// <summary>
    /// Slice colours are assigned by position. QueryDonutAsync cycles through these eight, so a
    /// ninth slice reuses the first colour.
    /// </summary>
    private static readonly string[] DonutPalette =
        ["#6D5DF6", "#10B981", "#F59E0B", "#3B82F6", "#EF4444", "#14B8A6", "#EC4899", "#64748B"];

    /// <summary>Label, emoji and colour of a mood code; unknown codes read as "good".</summary>
    private static (string Label, string Emoji, string Color) ResolveMood(string mood)
    {
        // FirstOrDefault on a tuple array returns a default tuple whose Mood is null when nothing
        // matches. That case falls back to index 1, the "good" entry.
        var m = JournalMoodCatalog.FirstOrDefault(x => x.Mood == mood);
        if (m.Mood is null) m = JournalMoodCatalog[1];
        return (m.Label, m.Emoji, m.Color);
    }

    /// <summary>Plain-text preview: tags removed, whitespace collapsed, cut at <paramref name="max"/>.</summary>
    private static string BuildSnippet(string text, int max)
        => Truncate(string.Join(' ', StripTags(text).Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries)), max);

    /// <summary>Tag names stored in <c>tags_json</c> (array of names or of objects with "name").</summary>
    private static List<string> ParseTags(string? json)
    {
        // Null or blank JSON gives no tags, without any parse attempt.
        if (string.IsNullOrWhiteSpace(json)) return [];
        try
        {
            using var doc = JsonDocument.Parse(json);
            // An object element yields its "name" property, and any other element yields its text;
            // blank names are dropped and the rest trimmed. For example, ["Viaje", {"name":" Ideas
            // "}] gives ["Viaje", "Ideas"].
            return doc.RootElement.EnumerateArray()
                .Select(e => e.ValueKind == JsonValueKind.Object && e.TryGetProperty("name", out var n) ? n.ToString() : e.ToString())
                .Where(s => !string.IsNullOrWhiteSpace(s)).Select(s => s.Trim()).ToList();
        }
        catch
        {
            // Any failure falls back to comma-separated names, including text that is not JSON or
            // a root that is not an array. For example, "viaje, trabajo" gives ["viaje",
            // "trabajo"].
            return [.. json.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)];
        }
    }

    /// <summary>
    /// The match ignores case and the spaces around the searched tag.
    /// </summary>
    private static bool TagsContain(string? json, string tag)
        => ParseTags(json).Contains(tag.Trim(), StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// The favourite marker is stored as an ordinary tag and compared without case.
    /// </summary>
    private static bool HasFavoriteTag(string? json) => TagsContain(json, FavoriteTagName);

    /// <summary>Entry tags joined for the card, without the favourite marker.</summary>
    private static string FormatTagsChips(string? json)
        => string.Join(" · ", ParseTags(json).Where(t => !t.Equals(FavoriteTagName, StringComparison.OrdinalIgnoreCase)));

    /// <summary>Journal entries of one month (yyyy-MM) with the fields the aggregates read.</summary>
    private static async Task<List<RawJournalEntry>> ReadJournalMonthAsync(SqliteConnection c, long userId, string ym, CancellationToken ct)
    {
        var list = new List<RawJournalEntry>();
        await using var cmd = c.CreateCommand();
        // Title and content are joined into one text so that Mentions searches both. The month
        // filter compares the first seven characters of entry_date, so only dates stored as
        // yyyy-MM... match. Mood is lower-cased and defaults to 'good'.
        cmd.CommandText = """
            SELECT id, entry_date, COALESCE(title,'') || ' ' || COALESCE(content,''), lower(COALESCE(mood,'good')),
                   did_today, learned, financial_decision, improve_tomorrow, tags_json
            FROM journal_entries
            WHERE user_id = $u AND deleted_at IS NULL AND substr(entry_date, 1, 7) = $ym;
            """;
        cmd.Parameters.AddWithValue("$u", userId);
        cmd.Parameters.AddWithValue("$ym", ym);
        await using var r = await cmd.ExecuteReaderAsync(ct).ConfigureAwait(false);
        // Every column after id is read through this helper, so a NULL column reaches the entry as
        // null.
        string? S(int i) => r.IsDBNull(i) ? null : r.GetString(i);
        while (await r.ReadAsync(ct).ConfigureAwait(false))
            list.Add(new RawJournalEntry
            {
                Id = r.GetInt64(0), EntryDateRaw = S(1), Content = S(2), Mood = S(3), DidToday = S(4),
                Learned = S(5), FinancialDecision = S(6), ImproveTomorrow = S(7), TagsJson = S(8)
            });
        return list;
    }

    private static bool HasText(string? s) => !string.IsNullOrWhiteSpace(s);

    /// <summary>
    /// A plain substring search that ignores case: "idea" also matches "ideales". Text that is null
    /// or empty never matches.
    /// </summary>
    private static bool Mentions(RawJournalEntry e, params string[] words)
        => words.Any(w => (e.Content ?? "").Contains(w, StringComparison.OrdinalIgnoreCase));

    /// <summary>Month figures: entries, learnings, ideas, decisions and entries per week elapsed.</summary>
    private static async Task<JournalMonthlyStatsRow> LoadJournalMonthlyStatsAsync(SqliteConnection c, long userId, string ym, CancellationToken ct)
    {
        var e = await ReadJournalMonthAsync(c, userId, ym, ct).ConfigureAwait(false);
        var first = DateOnly.ParseExact(ym + "-01", "yyyy-MM-dd", CultureInfo.InvariantCulture);
        var today = DateOnly.FromDateTime(DateTime.Now);
        // Elapsed days are today's day number for the current month and the full month length for
        // any other month. A 30-day month gives ceil(30/7) = 5 weeks, so 12 entries average 2.4.
        // The current month on day 10 gives ceil(10/7) = 2 weeks, so 12 entries average 6.0.
        // Math.Max keeps the divisor at least 1.
        var days = first.Year == today.Year && first.Month == today.Month ? today.Day : first.AddMonths(1).AddDays(-1).Day;
        return new JournalMonthlyStatsRow
        {
            Entries = e.Count,
            Learnings = e.Count(x => HasText(x.Learned)),
            Ideas = e.Count(x => Mentions(x, "idea")),
            Decisions = e.Count(x => HasText(x.FinancialDecision)),
            WeeklyAvg = Math.Round(e.Count / Math.Max(1d, Math.Ceiling(days / 7d)), 1)
        };
    }

    /// <summary>Badge counts of the journal sections for one month.</summary>
    private static async Task<JournalSectionCountsRow> LoadJournalSectionCountsAsync(SqliteConnection c, long userId, string ym, CancellationToken ct)
    {
        var e = await ReadJournalMonthAsync(c, userId, ym, ct).ConfigureAwait(false);
        // Reflections counts entries that have either the did-today text or the improve-tomorrow
        // text. Gratitude matches either "gratitud" or "agradec" in the text.
        return new JournalSectionCountsRow
        {
            All = e.Count,
            Favorites = e.Count(x => HasFavoriteTag(x.TagsJson)),
            Ideas = e.Count(x => Mentions(x, "idea")),
            Learnings = e.Count(x => HasText(x.Learned)),
            Decisions = e.Count(x => HasText(x.FinancialDecision)),
            Gratitude = e.Count(x => Mentions(x, "gratitud", "agradec")),
            Reflections = e.Count(x => HasText(x.DidToday) || HasText(x.ImproveTomorrow))
        };
    }

    /// <summary>Share of each catalog mood among the month's entries.</summary>
    private static async Task<IReadOnlyList<JournalMoodSliceRow>> LoadJournalMoodChartAsync(SqliteConnection c, long userId, string ym, CancellationToken ct)
    {
        var e = await ReadJournalMonthAsync(c, userId, ym, ct).ConfigureAwait(false);
        // There is one slice per catalog mood, in catalog order, even when its count is 0. Moods
        // outside the catalog count toward the total but get no slice, so the percentages can add
        // up to less than 100. Three of 8 entries gives 37.5.
        return JournalMoodCatalog.Select(m =>
        {
            var n = e.Count(x => x.Mood == m.Mood);
            return new JournalMoodSliceRow
            {
                Mood = m.Mood, Label = m.Label, Emoji = m.Emoji, Color = m.Color, Count = n,
                Pct = e.Count == 0 ? 0 : Math.Round(n * 100d / e.Count, 1)
            };
        }).ToList();
    }

    /// <summary>Most used tags of the month (favourite marker excluded), at most <paramref name="top"/>.</summary>
    private static async Task<IReadOnlyList<JournalModuleTagRow>> LoadJournalTagCloudAsync(SqliteConnection c, long userId, string ym, int top, CancellationToken ct)
    {
        var e = await ReadJournalMonthAsync(c, userId, ym, ct).ConfigureAwait(false);
        // Tags are de-duplicated within each entry first, so a count is the number of entries
        // using a tag, not its occurrences. Equal counts are ordered by name, and Id is the rank
        // starting at 1. A group's name keeps the casing of its first occurrence.
        return e.SelectMany(x => ParseTags(x.TagsJson).Distinct(StringComparer.OrdinalIgnoreCase))
            .Where(t => !t.Equals(FavoriteTagName, StringComparison.OrdinalIgnoreCase))
            .GroupBy(t => t, StringComparer.OrdinalIgnoreCase)
            .OrderByDescending(g => g.Count()).ThenBy(g => g.Key, StringComparer.CurrentCultureIgnoreCase)
            .Take(top)
            .Select((g, i) => new JournalModuleTagRow { Id = i + 1, Name = g.Key, EntriesCount = g.Count() })
            .ToList();
    }

    /// <summary>Current streak (ending today, or yesterday while today has no entry) and longest streak in days.</summary>
    private static async Task<(int Current, int Best)> LoadJournalStreaksAsync(SqliteConnection c, long userId, DateOnly today, CancellationToken ct)
    {
        var days = new SortedSet<DateOnly>();
        await using (var cmd = c.CreateCommand())
        {
            // Only distinct dates are read, so several entries on one day count once. Values that
            // cannot be parsed as dates are skipped.
            cmd.CommandText = "SELECT DISTINCT entry_date FROM journal_entries WHERE user_id = $u AND deleted_at IS NULL;";
            cmd.Parameters.AddWithValue("$u", userId);
            await using var r = await cmd.ExecuteReaderAsync(ct).ConfigureAwait(false);
            while (await r.ReadAsync(ct).ConfigureAwait(false))
                if (!r.IsDBNull(0) && TryParseDate(r.GetValue(0).ToString()!, out var d)) days.Add(d);
        }

        // The walk back starts today when today has an entry and yesterday otherwise, and
        // continues while each earlier day has one. Entries yesterday, two days ago and four days
        // ago, with none today, give a current streak of 2.
        var cursor = days.Contains(today) ? today : today.AddDays(-1);
        var current = 0;
        while (days.Contains(cursor)) { current++; cursor = cursor.AddDays(-1); }
        int best = 0, run = 0;
        DateOnly? prev = null;
        foreach (var d in days)
        {
            // Dates arrive in ascending order, and a run grows only when the previous date is
            // exactly the day before. No dates at all give (0, 0).
            run = prev == d.AddDays(-1) ? run + 1 : 1;
            best = Math.Max(best, run);
            prev = d;
        }
        return (current, best);
    }

    /// <summary>Cache key of the incomes list, per display currency.</summary>
    private static string BuildIncomesFinancialListScopeKey() => "incomes|" + (DisplayCurrency.Value ?? "COP");

    /// <summary>
    /// Priority is trimmed and lower-cased; null, empty and unknown values all read as "Media".
    /// </summary>
    private static string CapitalPriorityLabel(string? priority) => (priority ?? "").Trim().ToLowerInvariant() switch
    {
        "critical" => "Crítica",
        "high" => "Alta",
        "low" => "Baja",
        "none" => "Sin prioridad",
        _ => "Media"
    };

    /// <summary>
    /// The kind is lower-cased but not trimmed. Null and unknown kinds read as "Otros ingresos".
    /// </summary>
    private static string IncomeKindLabel(string? kind) => (kind ?? "").ToLowerInvariant() switch
    {
        "salary" => "Sueldo",
        "business" => "Negocio",
        "investment" => "Inversión",
        "project" => "Proyecto",
        _ => "Otros ingresos"
    };

    /// <summary>
    /// An unknown status comes back as its lower-cased text rather than as a fixed label. A null or
    /// empty status shows as a dash.
    /// </summary>
    private static string IncomeStatusLabel(string? status) => (status ?? "").ToLowerInvariant() switch
    {
        "received" => "Recibido",
        "pending" => "Pendiente",
        "scheduled" => "Programado",
        "cancelled" or "canceled" => "Cancelado",
        "" => "—",
        var s => s
    };

    /// <summary>Income id → project id, from the incomes created by project payments.</summary>
    private static async Task<Dictionary<long, long>> LoadIncomeProjectMapAsync(SqliteConnection c, CancellationToken ct)
    {
        var map = new Dictionary<long, long>();
        try
        {
            await using var cmd = c.CreateCommand();
            // When one income appears in several payment rows, it keeps the project of the row
            // read last. A missing table leaves the map empty.
            cmd.CommandText = "SELECT income_id, project_id FROM project_payments WHERE income_id IS NOT NULL AND project_id IS NOT NULL;";
            await using var r = await cmd.ExecuteReaderAsync(ct).ConfigureAwait(false);
            while (await r.ReadAsync(ct).ConfigureAwait(false))
                map[r.GetInt64(0)] = r.GetInt64(1);
        }
        catch (SqliteException) { /* tabla opcional */ }
        return map;
    }

    /// <summary>Project name (case-insensitive) → id.</summary>
    private static async Task<Dictionary<string, long>> LoadProjectNameMapAsync(SqliteConnection c, CancellationToken ct)
    {
        var map = new Dictionary<string, long>(StringComparer.OrdinalIgnoreCase);
        try
        {
            await using var cmd = c.CreateCommand();
            cmd.CommandText = "SELECT id, name FROM projects WHERE name IS NOT NULL ORDER BY id;";
            await using var r = await cmd.ExecuteReaderAsync(ct).ConfigureAwait(false);
            while (await r.ReadAsync(ct).ConfigureAwait(false))
                map.TryAdd(r.GetString(1).Trim(), r.GetInt64(0));
        }
        catch (SqliteException) { /* tabla opcional */ }
        return map;
    }

    /// <summary>Project id named by a label such as "Proyecto: X · detalle", or null.</summary>
    private static long? ResolveProjectIdByName(string? label, IReadOnlyDictionary<string, long> projects)
    {
        if (string.IsNullOrWhiteSpace(label)) return null;
        // The label loses its "Proyecto:" prefix and is cut at the first " · ". For example,
        // "Proyecto: Casa · abono" looks up "Casa", without case.
        var name = CleanUtilityOrigin(label, null).Split(" · ")[0].Trim();
        return projects.TryGetValue(name, out var id) ? id : null;
    }

    /// <summary>Display origin of a utility: its label (or source) without the "Proyecto: " prefix.</summary>
    private static string CleanUtilityOrigin(string? origin, string? source)
    {
        // A blank origin falls back to the source, and a null source to empty text.
        var o = (string.IsNullOrWhiteSpace(origin) ? source ?? "" : origin).Trim();
        // The prefix is matched without case and its nine characters are dropped. An empty result
        // becomes "Utilidad".
        if (o.StartsWith("Proyecto:", StringComparison.OrdinalIgnoreCase)) o = o[9..].Trim();
        return o.Length == 0 ? "Utilidad" : o;
    }

    /// <summary>Rows by column position: id, primary, secondary, tertiary, amount, status (extra columns optional).</summary>
    private static async Task<IReadOnlyList<ModuleListRow>> QueryRowsAsync(SqliteConnection c, string sql, CancellationToken ct, long? userId = null)
    {
        var rows = new List<ModuleListRow>();
        try
        {
            await using var cmd = c.CreateCommand();
            cmd.CommandText = sql;
            // $u is bound only when a user id is given.
            if (userId is { } u) cmd.Parameters.AddWithValue("$u", u);
            await using var r = await cmd.ExecuteReaderAsync(ct).ConfigureAwait(false);
            // A column past the row's width, or a NULL column, reads as empty text. Values are
            // converted with the invariant culture, so 1.5 shows as "1.5".
            string Col(int i) => i < r.FieldCount && !r.IsDBNull(i) ? Convert.ToString(r.GetValue(i), CultureInfo.InvariantCulture) ?? "" : "";
            // Column 0 must hold a numeric id. Amount is read only when column 4 comes back as
            // long or double, SQLite's integer or real; text or NULL amounts read as 0.
            while (await r.ReadAsync(ct).ConfigureAwait(false))
                rows.Add(new ModuleListRow
                {
                    Id = Convert.ToInt64(r.GetValue(0)),
                    Primary = Col(1),
                    Secondary = Col(2),
                    Tertiary = Col(3),
                    Amount = r.FieldCount > 4 && r.GetValue(4) is long or double ? Convert.ToDecimal(r.GetValue(4)) : 0m,
                    Status = Col(5)
                });
        }
        catch (SqliteException) { /* tabla o columna opcional */ }
        // A SqliteException, such as one for a missing table or column, ends the read; the rows
        // gathered before it are returned.
        return rows;
    }

    /// <summary>Donut slices from a (label, total) query; percentages over the listed totals.</summary>
    private static async Task<IReadOnlyList<DonutSlice>> QueryDonutAsync(SqliteConnection c, string sql, CancellationToken ct, long? userId = null)
    {
        var raw = new List<(string Label, decimal Total)>();
        try
        {
            await using var cmd = c.CreateCommand();
            cmd.CommandText = sql;
            if (userId is { } u) cmd.Parameters.AddWithValue("$u", u);
            await using var r = await cmd.ExecuteReaderAsync(ct).ConfigureAwait(false);
            while (await r.ReadAsync(ct).ConfigureAwait(false))
                raw.Add((r.IsDBNull(0) ? "—" : r.GetValue(0).ToString() ?? "—", r.IsDBNull(1) ? 0m : Convert.ToDecimal(r.GetValue(1))));
        }
        catch (SqliteException) { /* tabla opcional */ }
        // Percent is each total over the sum of all listed totals, so 300 and 100 give 75.0 and
        // 25.0. A sum of zero or less gives 0 for every slice. Null labels show as "—" and null
        // totals as 0.
        var sum = raw.Sum(x => x.Total);
        return raw.Select((x, i) => new DonutSlice
        {
            Label = x.Label,
            Amount = x.Total,
            Percent = sum > 0 ? Math.Round((double)(x.Total / sum) * 100d, 1) : 0d,
            Color = DonutPalette[i % DonutPalette.Length]
        }).ToList();
    }

    /// <summary>Latest capital distribution items with their utility, fund and goal.</summary>
    private static async Task<IReadOnlyList<CapitalHistoryRow>> QueryCapitalHistoryAsync(SqliteConnection c, long userId, CancellationToken ct)
    {
        var rows = new List<CapitalHistoryRow>();
        await using var cmd = c.CreateCommand();
        // Returns the newest 100 items of the user's distributions. Source is "Ingreso" when the
        // utility's source type contains Income, "Ajuste" for adjustments, and "Utilidad"
        // otherwise. The fund name prefers the item's stored name, then the fund's current name,
        // then "Sin fondo". Notes prefer the item's own, then the distribution's.
        cmd.CommandText = """
            SELECT i.id, COALESCE(d.distributed_at, i.created_at), u.origin_label,
                   CASE WHEN u.sourceable_type LIKE '%Income%' THEN 'Ingreso'
                        WHEN u.source_kind = 'adjustment' THEN 'Ajuste' ELSE 'Utilidad' END,
                   COALESCE(NULLIF(i.fund_name,''), f.name, 'Sin fondo'), COALESCE(i.goal_name,''),
                   COALESCE(i.percentage,0), COALESCE(i.amount,0), COALESCE(NULLIF(i.notes,''), d.notes, '')
            FROM capital_distribution_items i
            INNER JOIN capital_distributions d ON d.id = i.capital_distribution_id
            LEFT JOIN capital_utilities u ON u.id = d.capital_utility_id
            LEFT JOIN capital_funds f ON f.id = i.capital_fund_id
            WHERE d.user_id = $u
            ORDER BY COALESCE(d.distributed_at, i.created_at) DESC, i.id DESC
            LIMIT 100;
            """;
        cmd.Parameters.AddWithValue("$u", userId);
        await using var r = await cmd.ExecuteReaderAsync(ct).ConfigureAwait(false);
        while (await r.ReadAsync(ct).ConfigureAwait(false))
        {
            // The percent label turns 12.5 into "12,5%" and 10 into "10%", writing the decimal dot
            // as a comma.
            var pct = Convert.ToDecimal(r.GetValue(6));
            var notes = r.GetValue(8)?.ToString();
            // Dates that cannot be parsed show as "—", and the origin loses its "Proyecto:"
            // prefix.
            rows.Add(new CapitalHistoryRow
            {
                Id = r.GetInt64(0),
                DateLabel = TryParseDate(r.IsDBNull(1) ? null : r.GetValue(1).ToString())?.ToString("d MMM yyyy", EsCo) ?? "—",
                Origin = CleanUtilityOrigin(r.IsDBNull(2) ? null : r.GetString(2), null),
                Source = r.GetString(3),
                FundName = r.GetString(4),
                GoalName = r.GetString(5),
                PercentLabel = $"{pct:0.#}%".Replace(".", ",", StringComparison.Ordinal),
                AmountLabel = FormatKpiMoney(Convert.ToDecimal(r.GetValue(7))),
                Notes = string.IsNullOrWhiteSpace(notes) ? "—" : notes
            });
        }
        return rows;
    }

    /// <summary>
    /// A timeline entry reuses a history row: the fund name becomes the title, and the date and
    /// origin form the meta line.
    /// </summary>
    private static CapitalTimelineItem BuildTimelineItem(CapitalHistoryRow h) => new()
    {
        Id = h.Id,
        Title = h.FundName,
        Meta = $"{h.DateLabel} · {h.Origin}",
        AmountLabel = h.AmountLabel
    };

    /// <summary>
    /// Fund cards: balance (assigned minus debt payments, floored at 0), goals and linked assets.
    /// Archived (or deleted) funds are listed only when <paramref name="includeArchived"/> is set.
    /// </summary>
    private static async Task<IReadOnlyList<CapitalFundCardRow>> QueryCapitalFundCardsAsync(
        SqliteConnection c, long userId, CancellationToken ct, bool includeArchived = false, int limit = 40)
    {
        var cards = new List<CapitalFundCardRow>();
        await using var cmd = c.CreateCommand();
        // Per-fund totals come from correlated subqueries. They cover the assigned sum and the
        // count of positive assignments, debt payments (movements whose type contains "debt" in
        // any case), the movement count and latest time, live goals with their target and current
        // sums, and unarchived assets with their value. $all = 1 also lists archived and deleted
        // funds. Rows are ordered by sort_order, then name, and capped at $lim.
        cmd.CommandText = """
            SELECT f.id, COALESCE(f.name,''), COALESCE(f.description,''), COALESCE(f.color,'#6D5DF6'),
                   f.priority, COALESCE(f.purpose, f.financial_purpose, ''), lower(COALESCE(f.status,'active')), f.deleted_at,
                   COALESCE((SELECT SUM(i.amount) FROM capital_distribution_items i WHERE i.capital_fund_id = f.id),0),
                   (SELECT COUNT(*) FROM capital_distribution_items i WHERE i.capital_fund_id = f.id AND i.amount > 0),
                   COALESCE((SELECT SUM(m.amount) FROM capital_movements m
                             INNER JOIN capital_distribution_items i ON i.id = m.capital_distribution_item_id
                             WHERE i.capital_fund_id = f.id AND lower(COALESCE(m.movement_type,'')) LIKE '%debt%'),0),
                   (SELECT COUNT(*) FROM capital_movements m
                    INNER JOIN capital_distribution_items i ON i.id = m.capital_distribution_item_id WHERE i.capital_fund_id = f.id),
                   (SELECT MAX(m.occurred_at) FROM capital_movements m
                    INNER JOIN capital_distribution_items i ON i.id = m.capital_distribution_item_id WHERE i.capital_fund_id = f.id),
                   (SELECT COUNT(*) FROM goals g WHERE g.capital_fund_id = f.id AND g.deleted_at IS NULL),
                   COALESCE((SELECT SUM(g.target_amount) FROM goals g WHERE g.capital_fund_id = f.id AND g.deleted_at IS NULL),0),
                   COALESCE((SELECT SUM(g.current_amount) FROM goals g WHERE g.capital_fund_id = f.id AND g.deleted_at IS NULL),0),
                   (SELECT COUNT(*) FROM assets a WHERE a.capital_fund_id = f.id AND COALESCE(a.is_archived,0) = 0),
                   COALESCE((SELECT SUM(a.current_value) FROM assets a WHERE a.capital_fund_id = f.id AND COALESCE(a.is_archived,0) = 0),0)
            FROM capital_funds f
            WHERE f.user_id = $u
              AND ($all = 1 OR (f.deleted_at IS NULL AND lower(COALESCE(f.status,'active')) <> 'archived'))
            ORDER BY COALESCE(f.sort_order,0), f.name
            LIMIT $lim;
            """;
        cmd.Parameters.AddWithValue("$u", userId);
        cmd.Parameters.AddWithValue("$all", includeArchived ? 1 : 0);
        cmd.Parameters.AddWithValue("$lim", limit);
        await using var r = await cmd.ExecuteReaderAsync(ct).ConfigureAwait(false);
        while (await r.ReadAsync(ct).ConfigureAwait(false))
        {
            var status = r.GetString(6);
            // A fund counts as archived when its status says so or when it has a deleted_at,
            // whatever its status.
            var archived = status == "archived" || !r.IsDBNull(7);
            var m = new FundCardMetricsAgg
            {
                Description = r.GetString(2),
                PurposeName = r.GetString(5),
                Assigned = r.GetDecimal(8),
                AssignmentsCount = r.GetInt32(9),
                DebtPayments = r.GetDecimal(10),
                MovementsCount = r.GetInt32(11),
                GoalsCount = r.GetInt32(13),
                MetaTarget = r.GetDecimal(14),
                MetaCurrent = r.GetDecimal(15),
                AssetsCount = r.GetInt32(16),
                InvestedCapital = r.GetDecimal(17)
            };
            // LastMovementAgo stays unset when the fund has no movements.
            if (!r.IsDBNull(12)) m.LastMovementAgo = HumanAgo(r.GetString(12));
            // Balance is assignments minus debt payments, floored at 0: 1,000 assigned and 1,200
            // paid give 0. Progress is current over target in percent, rounded to one decimal and
            // capped at 100, so 750 of 1,000 gives 75. No target gives 0.
            var balance = Math.Max(0m, m.Assigned - m.DebtPayments);
            var progress = m.MetaTarget > 0 ? (double)Math.Min(100m, Math.Round(m.MetaCurrent / m.MetaTarget * 100m, 1)) : 0d;
            // The status label is Archivado for archived funds, Activo for status "active" and
            // Inactivo for any other status. The capital total adds the floored balance to the
            // value of the linked assets.
            cards.Add(new CapitalFundCardRow
            {
                Id = r.GetInt64(0),
                Name = r.GetString(1),
                Description = m.Description,
                Color = r.GetString(3),
                PriorityLabel = CapitalPriorityLabel(r.IsDBNull(4) ? null : r.GetString(4)),
                Purpose = string.IsNullOrWhiteSpace(m.PurposeName) ? "Sin finalidad" : m.PurposeName,
                BalanceLabel = FormatKpiMoney(balance),
                AssignedLabel = FormatKpiMoney(m.Assigned),
                InvestedCapitalLabel = FormatKpiMoney(m.InvestedCapital),
                AvailableRemainingLabel = FormatKpiMoney(balance),
                CapitalTotalLabel = FormatKpiMoney(balance + m.InvestedCapital),
                HasMeta = m.MetaTarget > 0,
                MetaLabel = m.MetaTarget > 0 ? FormatKpiMoney(m.MetaTarget) : "—",
                Progress = progress,
                ProgressLabel = $"{progress:0.#}%".Replace(".", ",", StringComparison.Ordinal),
                StatusLabel = archived ? "Archivado" : status == "active" ? "Activo" : "Inactivo",
                IsActive = !archived && status == "active",
                IsArchived = archived,
                GoalsCount = m.GoalsCount,
                AssetsCount = m.AssetsCount,
                AssignmentsCount = m.AssignmentsCount,
                MovementsCount = m.MovementsCount,
                LastMovementAgo = m.LastMovementAgo
            });
        }
        return cards;
    }

    /// <summary>Owner filter for list queries; the SQL and its parameter go together through <see cref="BindToCommand"/>.</summary>
    private static class SqliteRecordScope
    {
        /// <summary>
        /// The user id is kept per thread between Filter and BindToCommand. Filter must run first,
        /// on the same thread, and BindToCommand binds whichever id Filter last stored on that
        /// thread.
        /// </summary>
        [ThreadStatic] private static long _userId;

        public static string Filter(string table, long userId)
        {
            _userId = userId;
            // The returned clause, such as "incomes.user_id = $scope_user", needs BindToCommand to
            // add that parameter before the command runs.
            return $"{table}.user_id = $scope_user";
        }

        public static void BindToCommand(SqliteCommand cmd) => cmd.Parameters.AddWithValue("$scope_user", _userId);
    }

    /// <summary>Reads an asset type's <c>form_fields</c> JSON; malformed or empty text gives no fields.</summary>
    private static class AssetTypeFormFieldParser
    {
        public static IReadOnlyList<AssetTypeFormField> Parse(string? raw)
        {
            try
            {
                // Blank text and a JSON null both give an empty list. Only JsonException is
                // caught, so other exceptions reach the caller.
                return string.IsNullOrWhiteSpace(raw) ? [] : JsonSerializer.Deserialize<List<AssetTypeFormField>>(raw) ?? [];
            }
            catch (JsonException)
            {
                return [];
            }
        }
    }

    /// <summary>Detects module tables still in the legacy column layout.</summary>
    private static class CanonicalDataMigration
    {
        /// <summary>
        /// True when <paramref name="table"/> lacks the canonical columns, or still holds rows written
        /// in the legacy layout (a description but no name).
        /// </summary>
        public static bool ModuleTableNeedsCanonicalMigration(SqliteConnection c, string table)
        {
            using var cmd = c.CreateCommand();
            cmd.CommandText = "SELECT COUNT(*) FROM pragma_table_info($t) WHERE name IN ('name', 'source_id', 'deleted_at', 'removed_at');";
            cmd.Parameters.AddWithValue("$t", table);
            if (Convert.ToInt64(cmd.ExecuteScalar()) < 4) return true;
            // The same command is reused for a second query that has no $t parameter, so the
            // parameter list is cleared first. The table name is placed in a quoted identifier
            // because identifiers cannot be bound as parameters.
            cmd.Parameters.Clear();
            cmd.CommandText = $"SELECT EXISTS (SELECT 1 FROM \"{table}\" WHERE name IS NULL AND description IS NOT NULL);";
            // A row with a description but no name was written in the legacy layout, and EXISTS
            // returns 1 as soon as one such row is found.
            return Convert.ToInt64(cmd.ExecuteScalar()) == 1;
        }
    }
}
