/*
 * Loads the current user's habit and journal data from SQLite and builds the read model for the
 * habits-and-journal module screen. It resolves the user once and sends every query over the same
 * connection, filtered by that user id. It reads categories, journal tags, goals, habits and their
 * completed logs, then derives per-habit cards, a summary, statistics, achievements, today's
 * journal draft, recent entries and link options from those in-memory collections. Almost every
 * query sits in its own try block with an empty catch, so a failing query leaves its section empty
 * or at its default instead of aborting the load.
 */
using System.Linq;
using Galnovex.Application.Abstractions;
using Galnovex.Application.ReadModels;
using Galnovex.Domain;
using Galnovex.Domain.Finance;
using Microsoft.Data.Sqlite;

namespace Galnovex.Infrastructure.Persistence;

public sealed partial class SqliteModuleListStore : IModuleListStore
{
    /// <summary>
    /// Every "today" and "this week" value depends on weekRef, so the streaks, weekly grid, journal
    /// date and daily tip all refer to the same local day.
    /// </summary>
    public async Task<ModuleListReadModel> LoadHabitModuleAsync(SqliteConnection c, CancellationToken ct)
    {
        // Only this resolve call and the link-options call near the end run outside a try block,
        // so a failure in either propagates to the caller.
        long u = await SqliteCurrentUser.ResolveAsync(c, ct).ConfigureAwait(false);
        // DateTime.Now is local time, so the day boundary follows the machine's time zone rather
        // than UTC.
        var weekRef = DateOnly.FromDateTime(DateTime.Now);

        var cats = new List<(long Id, string Name, string Color, string Icon)>();
        try
        {
            await using var cmd0 = c.CreateCommand();
            // The subquery keeps only the lowest id for each name after lower() and trim(), so
            // "Salud" and " salud " collapse to one category. Ordering and the 100-row limit apply
            // after that deduplication.
            cmd0.CommandText = """
SELECT id, COALESCE(name,''), COALESCE(color,'#6D5DF6'), COALESCE(icon,'check-circle')
FROM habit_categories
WHERE user_id = $u
  AND id IN (
    SELECT MIN(id) FROM habit_categories WHERE user_id = $u GROUP BY lower(trim(name))
  )
ORDER BY sort_order ASC, name ASC
LIMIT 100;
""";
            cmd0.Parameters.AddWithValue("$u", u);
            await using var rdr = await cmd0.ExecuteReaderAsync(ct).ConfigureAwait(false);
            while (await rdr.ReadAsync(ct).ConfigureAwait(false))
            {
                cats.Add((Convert.ToInt64(rdr.GetValue(0)), rdr.GetValue(1)?.ToString() ?? "", rdr.GetValue(2)?.ToString() ?? "#6D5DF6", rdr.GetValue(3)?.ToString() ?? "check-circle"));
            }
        }
        catch { }

        // The habit cards look up category name and colour here. A habit whose category was not
        // among the loaded rows gets the "Sin categoría" fallback below.
        var catById = cats.ToDictionary(x => x.Id, x => x);
        var tags = new List<(long Id, string Name, string Color)>();
        try
        {
            await using var cmdT = c.CreateCommand();
            cmdT.CommandText = """
SELECT id, COALESCE(name,''), COALESCE(color,'#94A3B8')
FROM journal_tags WHERE user_id = $u ORDER BY name ASC LIMIT 100;
""";
            cmdT.Parameters.AddWithValue("$u", u);
            await using var rdrT = await cmdT.ExecuteReaderAsync(ct).ConfigureAwait(false);
            while (await rdrT.ReadAsync(ct).ConfigureAwait(false))
                tags.Add((Convert.ToInt64(rdrT.GetValue(0)), rdrT.GetValue(1)?.ToString() ?? "", rdrT.GetValue(2)?.ToString() ?? "#94A3B8"));
        }
        catch { }

        // The dictionary resolves a habit's goal title by id. The list keeps the title order for
        // the goal picker.
        var goalOptions = new Dictionary<long, string>();
        var goalPickerOptions = new List<(long Id, string Title)>();
        try
        {
            await using var goalCmd = c.CreateCommand();
            // A goal counts as live when deleted_at is NULL or an empty string.
            goalCmd.CommandText = """
SELECT id, COALESCE(title,'') FROM goals
WHERE user_id = $u
  AND (deleted_at IS NULL OR deleted_at = '')
ORDER BY title ASC LIMIT 200;
""";
            goalCmd.Parameters.AddWithValue("$u", u);
            await using var gr = await goalCmd.ExecuteReaderAsync(ct).ConfigureAwait(false);
            while (await gr.ReadAsync(ct).ConfigureAwait(false))
            {
                long gid = Convert.ToInt64(gr.GetValue(0));
                string gt = gr.GetValue(1)?.ToString() ?? "";
                goalOptions[gid] = gt;
                goalPickerOptions.Add((gid, gt));
            }
        }
        catch { }

        // Both habit queries fill this tuple shape. Only the first query fills PlanningRaw.
        var rawHabits = new List<(long Id, long? CategoryId, string Name, string Desc, string Icon, string Color, long? GoalId, decimal Contrib, decimal? TargetValue, string Unit, bool IsArchived, string? PlanningRaw)>();
        // Set to 1 when the first habit query throws, which triggers the retry below.
        int habitsQuery = 0;
        try
        {
            await using var cmd = c.CreateCommand();
            cmd.CommandText = """
SELECT id, category_id, COALESCE(name,''), COALESCE(description,''),
       COALESCE(icon,'check-circle'), COALESCE(color,'#6D5DF6'),
       goal_id, COALESCE(progress_contribution,0), target_value,
       COALESCE(unit,'count'), is_archived, planning
FROM habits WHERE user_id = $u ORDER BY sort_order ASC, name ASC LIMIT 300;
""";
            cmd.Parameters.AddWithValue("$u", u);
            await using var rdr = await cmd.ExecuteReaderAsync(ct).ConfigureAwait(false);
            while (await rdr.ReadAsync(ct).ConfigureAwait(false))
            {
                // Nullable columns are checked with IsDBNull first because Convert.ToInt64 and
                // Convert.ToDecimal throw on DBNull. Any nonzero is_archived value counts as
                // archived.
                rawHabits.Add((
                    Convert.ToInt64(rdr.GetValue(0)),
                    rdr.IsDBNull(1) ? null : Convert.ToInt64(rdr.GetValue(1)),
                    rdr.GetValue(2)?.ToString() ?? "",
                    rdr.GetValue(3)?.ToString() ?? "",
                    rdr.GetValue(4)?.ToString() ?? "check-circle",
                    rdr.GetValue(5)?.ToString() ?? "#6D5DF6",
                    rdr.IsDBNull(6) ? null : Convert.ToInt64(rdr.GetValue(6)),
                    Convert.ToDecimal(rdr.GetValue(7)),
                    rdr.IsDBNull(8) ? null : Convert.ToDecimal(rdr.GetValue(8)),
                    rdr.GetValue(9)?.ToString() ?? "count",
                    Convert.ToInt64(rdr.GetValue(10)) != 0,
                    rdr.IsDBNull(11) ? null : rdr.GetValue(11)?.ToString()));
            }
        }
        catch
        {
            // Any exception sends control to the retry, including a conversion error on one row,
            // not only a missing column.
            habitsQuery = 1;
            rawHabits.Clear();
        }
        // This retry runs the same query without the planning column and sets PlanningRaw to null.
        // Rows from a first attempt that failed partway are cleared first, so no habit appears
        // twice.
        if (habitsQuery == 1)
        {
            try
            {
                await using var cmd = c.CreateCommand();
                cmd.CommandText = """
SELECT id, category_id, COALESCE(name,''), COALESCE(description,''),
       COALESCE(icon,'check-circle'), COALESCE(color,'#6D5DF6'),
       goal_id, COALESCE(progress_contribution,0), target_value,
       COALESCE(unit,'count'), is_archived
FROM habits WHERE user_id = $u ORDER BY sort_order ASC, name ASC LIMIT 300;
""";
                cmd.Parameters.AddWithValue("$u", u);
                await using var rdr = await cmd.ExecuteReaderAsync(ct).ConfigureAwait(false);
                while (await rdr.ReadAsync(ct).ConfigureAwait(false))
                {
                    rawHabits.Add((
                        Convert.ToInt64(rdr.GetValue(0)),
                        rdr.IsDBNull(1) ? null : Convert.ToInt64(rdr.GetValue(1)),
                        rdr.GetValue(2)?.ToString() ?? "",
                        rdr.GetValue(3)?.ToString() ?? "",
                        rdr.GetValue(4)?.ToString() ?? "check-circle",
                        rdr.GetValue(5)?.ToString() ?? "#6D5DF6",
                        rdr.IsDBNull(6) ? null : Convert.ToInt64(rdr.GetValue(6)),
                        Convert.ToDecimal(rdr.GetValue(7)),
                        rdr.IsDBNull(8) ? null : Convert.ToDecimal(rdr.GetValue(8)),
                        rdr.GetValue(9)?.ToString() ?? "count",
                        Convert.ToInt64(rdr.GetValue(10)) != 0,
                        null));
                }
            }
            catch { }
        }

        // These ids are written directly into the IN list of the log query, and the whole block is
        // skipped when no habit loaded.
        var habitIds = rawHabits.Select(h => h.Id).ToList();
        var logDatesByHabit = new Dictionary<long, List<DateOnly>>();
        var logValueByKey = new Dictionary<(long HabitId, DateOnly Date), decimal>();
        if (habitIds.Count > 0)
        {
            try
            {
                await using var logCmd = c.CreateCommand();
                // Only completed = 1 logs are read, and only for the habits loaded above, which is
                // at most 300.
                logCmd.CommandText = $"""
SELECT habit_id, logged_date, COALESCE(value,0)
FROM habit_logs
WHERE user_id = $u AND completed = 1
  AND habit_id IN ({string.Join(",", habitIds)});
""";
                logCmd.Parameters.AddWithValue("$u", u);
                await using var rdr = await logCmd.ExecuteReaderAsync(ct).ConfigureAwait(false);
                while (await rdr.ReadAsync(ct).ConfigureAwait(false))
                {
                    long hid = Convert.ToInt64(rdr.GetValue(0));
                    // A row whose date does not parse is dropped entirely, contributing neither a
                    // date nor a value.
                    if (TryParseDate(rdr.GetValue(1)?.ToString(), out var ld))
                    {
                        if (!logDatesByHabit.TryGetValue(hid, out var list))
                        {
                            list = new List<DateOnly>();
                            logDatesByHabit[hid] = list;
                        }
                        list.Add(ld);
                        // If two completed logs share a habit and a date, the date list holds that
                        // date twice, so the counts below count it twice. The dictionary keeps
                        // only the value read last.
                        logValueByKey[(hid, ld)] = Convert.ToDecimal(rdr.GetValue(2));
                    }
                }
            }
            catch { }
        }

        // Index 0 of weekDone corresponds to weekStart. The loop below walks seven days from
        // there, and weekEnd is used only as the inclusive upper bound of the weekly count.
        var weekBounds = HabitJournalProgress.WeekBounds(weekRef);
        var weekStart = weekBounds.Item1;
        var weekEnd = weekBounds.Item2;

        var habits = new List<HabitCardRow>();
        foreach (var h in rawHabits)
        {
            // A habit with no completed logs gets an empty list, so the streak helpers and the
            // Contains checks see no dates.
            var completedDates = logDatesByHabit.TryGetValue(h.Id, out var gd) ? gd : new List<DateOnly>();
            bool[] weekDone = new bool[7];
            int weekDoneAll = 0;
            // For example, logs on the first and third day of the week give weekDone
            // [T,F,T,F,F,F,F], weekDoneAll 2 and ProgressPct round(2/7*100, 2) = 28.57.
            for (int i = 0; i < 7; i++)
            {
                var day = weekStart.AddDays(i);
                bool done = completedDates.Contains(day);
                weekDone[i] = done;
                if (done) weekDoneAll++;
            }

            // The fallback category takes the habit's own colour, so an uncategorised card keeps
            // its colour.
            var cat = h.CategoryId.HasValue && catById.TryGetValue(h.CategoryId.Value, out var catc) ? (catc.Name, catc.Color) : (Name: "Sin categoría", Color: h.Color);
            // Icon and Color are re-checked here because COALESCE in SQL replaces only NULL, not
            // empty or blank strings.
            habits.Add(new HabitCardRow
            {
                Id = h.Id,
                Name = h.Name,
                Description = h.Desc,
                Icon = string.IsNullOrWhiteSpace(h.Icon) ? "check-circle" : h.Icon,
                Color = string.IsNullOrWhiteSpace(h.Color) ? "#6D5DF6" : h.Color,
                CategoryId = h.CategoryId,
                CategoryName = cat.Name,
                CategoryColor = cat.Color,
                Streak = HabitJournalProgress.CurrentStreakFromDates(completedDates, weekRef),
                TodayCompleted = completedDates.Contains(weekRef),
                WeekDone = weekDone,
                ProgressPct = Math.Round(weekDoneAll / 7.0 * 100, 2),
                IsArchived = h.IsArchived,
                GoalId = h.GoalId,
                GoalTitle = h.GoalId.HasValue && goalOptions.TryGetValue(h.GoalId.Value, out var goalT) ? goalT : null,
                ProgressContribution = h.Contrib,
                TargetValue = h.TargetValue,
                Unit = h.Unit,
                Planning = SqliteFinancialMutationStore.ParsePlanning(h.PlanningRaw)
            });
        }

        // Archived habits still get a card above but are left out of every summary and statistic
        // computed from here on.
        var activeHabitRows = rawHabits.Where(h => !h.IsArchived).ToList();

        // Both values are maxima across active habits, not sums. Streaks of 3 and 5 give 5.
        int currentStreak = 0;
        int bestStreak = 0;
        foreach (var habitRow in activeHabitRows)
        {
            var completedDates = logDatesByHabit.TryGetValue(habitRow.Id, out var gd) ? gd : new List<DateOnly>();
            currentStreak = Math.Max(currentStreak, HabitJournalProgress.CurrentStreakFromDates(completedDates, weekRef));
            bestStreak = Math.Max(bestStreak, HabitJournalProgress.BestStreakFromDates(completedDates));
        }

        var activeHabitIds = activeHabitRows.Select(h => h.Id).ToHashSet();
        // Each active habit has seven possible completions per week. Three active habits with 10
        // completed logs inside the week give 10/21*100 = 47.62.
        int weeklyApplicable = activeHabitRows.Count * 7;
        // Counts every loaded completed date of an active habit between weekStart and weekEnd
        // inclusive.
        int weeklyDoneCount = logDatesByHabit
            .Where(kv => activeHabitIds.Contains(kv.Key))
            .SelectMany(kv => kv.Value)
            .Count(d => d >= weekStart && d <= weekEnd);
        double weeklyCompletion = activeHabitRows.Count == 0 ? 0 : Math.Round(weeklyDoneCount / (double)weeklyApplicable * 100, 2);

        var habitSummary = new HabitJournalSummaryRow
        {
            CurrentStreak = currentStreak,
            WeeklyCompletion = weeklyCompletion,
            BestStreak = bestStreak,
            ActiveHabits = activeHabitRows.Count
        };

        // This counts completed log dates of active habits over all time, not just this week.
        int totalCompletedLogs = logDatesByHabit
            .Where(kv => activeHabitIds.Contains(kv.Key))
            .Sum(kv => kv.Value.Count);
        int totalLogs = 0;
        try
        {
            if (activeHabitIds.Count > 0)
            {
                await using var cmdLogs = c.CreateCommand();
                // This count includes logs that are not completed, so successRate is completed
                // over all logs. For example, 40 of 50 gives 80. On failure, or with no active
                // habits, totalLogs stays 0 and successRate is 0.
                cmdLogs.CommandText = $"""
SELECT COUNT(*) FROM habit_logs
WHERE user_id = $u AND habit_id IN ({string.Join(",", activeHabitIds)});
""";
                cmdLogs.Parameters.AddWithValue("$u", u);
                var sn = await cmdLogs.ExecuteScalarAsync(ct).ConfigureAwait(false);
                totalLogs = Convert.ToInt32(sn ?? 0);
            }
        }
        catch { }
        double successRate = totalLogs == 0 ? 0 : Math.Round(totalCompletedLogs / (double)totalLogs * 100, 2);

        // Units are compared after trimming and lowercasing against HabitHourUnits. Only active
        // habits count.
        var hourHabitIds = rawHabits
            .Where(h => !h.IsArchived && HabitHourUnits.Contains((h.Unit ?? "").Trim().ToLowerInvariant()))
            .Select(h => h.Id)
            .ToHashSet();
        // The sum comes from logValueByKey, keyed by habit and date, so at most one value per
        // habit per day enters the hour total.
        decimal estimatedHours = logValueByKey
            .Where(kv => hourHabitIds.Contains(kv.Key.HabitId))
            .Sum(kv => kv.Value);

        // Computed the same way as bestStreak above, over the same active habits.
        int longestStreak = 0;
        foreach (var habitRow in activeHabitRows)
        {
            var completedDates = logDatesByHabit.TryGetValue(habitRow.Id, out var gd) ? gd : new List<DateOnly>();
            longestStreak = Math.Max(longestStreak, HabitJournalProgress.BestStreakFromDates(completedDates));
        }

        var weeklySeries = new List<HabitStatsWeekPoint>();
        // Max(1, ...) keeps the divisor nonzero. When no habit is active, pct is forced to 0
        // anyway.
        int denomActive = Math.Max(1, activeHabitRows.Count);
        // Produces eight points, oldest first. wOffset 7 starts 49 days before the current
        // weekStart, and wOffset 0 is the current week. Each point spans its start plus six days.
        for (int wOffset = 7; wOffset >= 0; wOffset--)
        {
            var wStart = weekStart.AddDays(-7 * wOffset);
            var wEnd = wStart.AddDays(6);
            int wDone = logDatesByHabit
                .Where(kv => activeHabitIds.Contains(kv.Key))
                .SelectMany(kv => kv.Value)
                .Count(d => d >= wStart && d <= wEnd);
            double pct = activeHabitRows.Count == 0 ? 0 : Math.Round(wDone / (double)(denomActive * 7) * 100, 2);
            weeklySeries.Add(new HabitStatsWeekPoint
            {
                WeekStart = wStart.ToString("yyyy-MM-dd"),
                WeekEnd = wEnd.ToString("yyyy-MM-dd"),
                CompletionPct = pct
            });
        }

        var habitStats = new HabitStatsRow
        {
            WeeklySeries = weeklySeries,
            TotalCompletedLogs = totalCompletedLogs,
            LongestStreak = longestStreak,
            SuccessRate = successRate,
            EstimatedHours = (double)Math.Round(estimatedHours, 2)
        };

        var achievements = new List<HabitAchievementRow>();
        try
        {
            Dictionary<long, string> nameByHabitId = rawHabits.ToDictionary(x => x.Id, x => x.Name);
            var done = new List<string>();
            await using var gcmd = c.CreateCommand();
            // This query covers all of the user's completed logs, not only those of the loaded
            // habits. Logs of habits outside rawHabits add to totalDone with an empty name, and
            // archived habits count too.
            gcmd.CommandText = "SELECT habit_id FROM habit_logs WHERE user_id = $u AND completed = 1;";
            gcmd.Parameters.AddWithValue("$u", u);
            await using var gr = await gcmd.ExecuteReaderAsync(ct).ConfigureAwait(false);
            while (await gr.ReadAsync(ct).ConfigureAwait(false))
            {
                long hid = Convert.ToInt64(gr.GetValue(0));
                done.Add(nameByHabitId.TryGetValue(hid, out var nn) ? nn : "");
            }

            int totalDone = done.Count;
            // The keyword checks run on the habit name of each completed log. One name can match
            // several groups and count toward each of them.
            int readingCount = done.Count(n => MatchesKeywords(n, "lectura", "leer", "reading", "libro", "book"));
            int healthCount = done.Count(n => MatchesKeywords(n, "ejercicio", "exercise", "gym", "correr", "run", "salud", "fitness"));
            int financeCount = done.Count(n => MatchesKeywords(n, "finanza", "ahorro", "presupuesto", "finance", "dinero", "patrimonio", "gasto"));
            var meta = new[]
            {
                (Title: "Primera victoria", Value: totalDone, Target: 10),
                (Title: "Lector constante", Value: readingCount, Target: 100),
                (Title: "Cuerpo activo", Value: healthCount, Target: 50),
                (Title: "Disciplina financiera", Value: financeCount, Target: 30),
                (Title: "Hábito consolidado", Value: totalDone, Target: 100)
            };
            // Progress is capped at Target, and Unlocked needs Value >= Target. With 37
            // completions, "Primera victoria" shows 10/10 unlocked while "Hábito consolidado"
            // shows 37/100 locked.
            achievements.AddRange(meta.Select(m => new HabitAchievementRow
            {
                Title = m.Title,
                Unlocked = m.Value >= m.Target,
                Progress = Math.Min(m.Value, m.Target),
                Target = m.Target
            }));
        }
        catch { }

        var journalToday = (JournalEntryDraftRow?)null;
        var journalRecent = new List<JournalRecentEntryRow>();
        try
        {
            // The entry_date lookup is a plain string equality, so only rows stored in this same
            // yyyy-MM-dd form match.
            var today = weekRef.ToString("yyyy-MM-dd");

            long? todayJid = null;
            await using (var jc = c.CreateCommand())
            {
                jc.CommandText = """
SELECT id, title, content, mood FROM journal_entries
WHERE user_id = $u AND entry_date = $d LIMIT 1;
""";
                jc.Parameters.AddWithValue("$u", u);
                jc.Parameters.AddWithValue("$d", today);
                await using var jr = await jc.ExecuteReaderAsync(ct).ConfigureAwait(false);
                // Because of LIMIT 1, only the first matching entry for the day is used.
                if (await jr.ReadAsync(ct).ConfigureAwait(false))
                {
                    todayJid = Convert.ToInt64(jr.GetValue(0));
                    journalToday = new JournalEntryDraftRow
                    {
                        Id = todayJid,
                        EntryDateIso = today,
                        Title = jr.IsDBNull(1) ? null : jr.GetValue(1)?.ToString(),
                        Content = jr.IsDBNull(2) ? null : jr.GetValue(2)?.ToString(),
                        Mood = jr.IsDBNull(3) ? null : jr.GetValue(3)?.ToString()
                    };
                }
            }

            // With no entry today, the draft carries only the date and no Id or tags.
            if (journalToday == null)
                journalToday = new JournalEntryDraftRow { EntryDateIso = today };
            else if (todayJid.HasValue)
            {
                long jid = todayJid.Value;
                var tagIds = new List<long>();
                await using var tc = c.CreateCommand();
                tc.CommandText = "SELECT journal_tag_id FROM journal_entry_tag WHERE journal_entry_id = $e;";
                tc.Parameters.AddWithValue("$e", jid);
                await using var tr = await tc.ExecuteReaderAsync(ct).ConfigureAwait(false);
                while (await tr.ReadAsync(ct).ConfigureAwait(false))
                    tagIds.Add(Convert.ToInt64(tr.GetValue(0)));
                // The record is copied with its tag ids attached. It is not mutated in place.
                journalToday = journalToday with { TagIds = tagIds };
            }

            await using var cmdRecent = c.CreateCommand();
            // Ordering is by the entry_date value, which for yyyy-MM-dd strings equals
            // chronological order. Only the 30 newest entries are kept.
            cmdRecent.CommandText = """
SELECT id, COALESCE(title,''), COALESCE(content,''), COALESCE(mood,''), entry_date
FROM journal_entries WHERE user_id = $u
ORDER BY entry_date DESC LIMIT 30;
""";
            cmdRecent.Parameters.AddWithValue("$u", u);
            await using var rr = await cmdRecent.ExecuteReaderAsync(ct).ConfigureAwait(false);
            while (await rr.ReadAsync(ct).ConfigureAwait(false))
            {
                string txt = rr.GetValue(2)?.ToString() ?? "";
                string title = rr.GetValue(1)?.ToString() ?? "";
                string? rawDate = rr.GetValue(4)?.ToString();
                journalRecent.Add(new JournalRecentEntryRow
                {
                    Id = Convert.ToInt64(rr.GetValue(0)),
                    Title = string.IsNullOrWhiteSpace(title) ? "Entrada del día" : title,
                    Preview = Truncate(txt, 90),
                    Content = txt,
                    Mood = rr.GetValue(3)?.ToString() ?? "",
                    DateIso = rawDate ?? "",
                    DateLabel = FormatJournalDate(rawDate)
                });
            }

            // One query fetches tags for all recent entries at once. Entries with no tag rows keep
            // their TagIds unchanged.
            if (journalRecent.Count > 0)
            {
                var tagsByEntry = new Dictionary<long, List<long>>();
                await using var tagJoin = c.CreateCommand();
                // No $u parameter is needed here because the entry ids already come from the
                // user-filtered query above.
                tagJoin.CommandText = $"""
SELECT journal_entry_id, journal_tag_id FROM journal_entry_tag
WHERE journal_entry_id IN ({string.Join(",", journalRecent.Select(r => r.Id))});
""";
                await using var trj = await tagJoin.ExecuteReaderAsync(ct).ConfigureAwait(false);
                while (await trj.ReadAsync(ct).ConfigureAwait(false))
                {
                    long eid = Convert.ToInt64(trj.GetValue(0));
                    if (!tagsByEntry.TryGetValue(eid, out var list))
                    {
                        list = new List<long>();
                        tagsByEntry[eid] = list;
                    }
                    list.Add(Convert.ToInt64(trj.GetValue(1)));
                }
                for (int i = 0; i < journalRecent.Count; i++)
                {
                    if (tagsByEntry.TryGetValue(journalRecent[i].Id, out var ids))
                        journalRecent[i] = journalRecent[i] with { TagIds = ids };
                }
            }
        }
        catch
        {
            // After any failure in the journal block, journalToday is still non-null.
            // journalRecent keeps whatever rows were added before the exception.
            if (journalToday == null)
                journalToday = new JournalEntryDraftRow { EntryDateIso = weekRef.ToString("yyyy-MM-dd") };
        }

        // Unlike the blocks above, this call is not wrapped, so an exception from it propagates
        // out of the method.
        IReadOnlyDictionary<string, IReadOnlyList<(long Id, string Title)>> journalLinkOptions =
            await LoadJournalLinkOptionsAsync(c, u, ct).ConfigureAwait(false);

        // The KPIs take the summary values, with streaks and counts formatted as whole numbers.
        // The tip and the quote are picked by DeterministicIndex from the user id and today's
        // date. The ":quote" suffix gives the quote its own key, so it changes daily but stays
        // stable within a day for the same user.
        return new ModuleListReadModel
        {
            Title = "Hábitos & Journal",
            Subtitle = "Construye disciplina, registra tu progreso y fortalece tu crecimiento financiero.",
            Eyebrow = "Desarrollo personal",
            Kpi1Label = "Racha actual",
            Kpi1 = habitSummary.CurrentStreak.ToString("0"),
            Kpi1Hint = "días seguidos",
            Kpi2Label = "Cumplimiento semanal",
            Kpi2 = HabitJournalProgress.FormatPercent0(habitSummary.WeeklyCompletion),
            Kpi2Hint = "esta semana",
            Kpi3Label = "Mejor racha",
            Kpi3 = habitSummary.BestStreak.ToString("0"),
            Kpi3Hint = "días récord",
            Kpi4Label = "Hábitos activos",
            Kpi4 = habitSummary.ActiveHabits.ToString("0"),
            Kpi4Hint = "en seguimiento",
            HabitCards = habits,
            HabitSummary = habitSummary,
            HabitStats = habitStats,
            HabitAchievements = achievements,
            HabitCategories = cats.Select(x => (x.Id, x.Color, x.Name, x.Icon)).ToList(),
            JournalTags = tags.Select(x => (x.Id, x.Color, x.Name)).ToList(),
            JournalToday = journalToday,
            JournalRecentEntries = journalRecent,
            HabitGoalOptions = goalPickerOptions,
            JournalLinkOptions = journalLinkOptions,
            HabitDailyTip = HabitDailyTips[HabitJournalProgress.DeterministicIndex(u, weekRef.ToString("yyyy-MM-dd"), HabitDailyTips.Length)],
            HabitDailyQuote = HabitDailyQuotes[HabitJournalProgress.DeterministicIndex(u, weekRef.ToString("yyyy-MM-dd") + ":quote", HabitDailyQuotes.Length)],
            Actions = new[]
            {
                new ModuleAction { Id = "create-habit", Label = "Nuevo hábito", IsPrimary = false },
                new ModuleAction { Id = "create-journal", Label = "Nueva entrada", IsPrimary = true }
            }
        };
    }
}
