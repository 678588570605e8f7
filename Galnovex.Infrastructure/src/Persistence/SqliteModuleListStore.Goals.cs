/*
 * Builds the goals screen's read model for the current user from SQLite. LoadGoalsAsync resolves
 * the user id first, then runs two queries on the same connection. Capital funds are read into a
 * list and a lookup by id, and each goal row becomes a GoalCardRow whose fund name comes from that
 * lookup. Non-archived cards feed four KPI strings, and the same cards serve both as GoalCards and
 * as simplified Rows. Each query has its own try block with an empty catch, so a failing query
 * leaves its list holding whatever rows were read before the failure.
 */
using Galnovex.Application.Abstractions;
using Galnovex.Application.ReadModels;
using Galnovex.Domain.Finance;
using Microsoft.Data.Sqlite;

namespace Galnovex.Infrastructure.Persistence;

public sealed partial class SqliteModuleListStore : IModuleListStore
{
    public async Task<ModuleListReadModel> LoadGoalsAsync(SqliteConnection c, CancellationToken ct)
    {
        // Both queries bind this id as $u, filter by it and exclude soft-deleted rows.
        var uid = await SqliteCurrentUser.ResolveAsync(c, ct).ConfigureAwait(false);
        var goalRows = new List<GoalCardRow>();
        // Holds fund id and name pairs, ordered by sort_order then name and capped at 200; the
        // list is passed unchanged to GoalFundOptions.
        var funds    = new List<(long, string)>();
        try
        {
            await using var cmd = c.CreateCommand();
            cmd.CommandText = """
SELECT id, COALESCE(name,'')
FROM capital_funds
WHERE user_id = $u AND deleted_at IS NULL
ORDER BY COALESCE(sort_order,0), name ASC
LIMIT 200;
""";
            cmd.Parameters.AddWithValue("$u", uid);
            await using var r = await cmd.ExecuteReaderAsync(ct);
            while (await r.ReadAsync(ct))
                funds.Add((Convert.ToInt64(r.GetValue(0)), r.GetValue(1)?.ToString() ?? ""));
        }
        catch { }

        // ToDictionary throws on a repeated key, and this line sits outside any try block, so it
        // relies on the fund ids read being distinct.
        var fundById = funds.ToDictionary(x => x.Item1, x => x.Item2);

        try
        {
            await using var cmd = c.CreateCommand();
            // Rows come back grouped by status rank, then by title. Rank is 0 for anything other
            // than 'archived' or 'completed', 1 for completed and 2 for archived. At most 200
            // goals load.
            cmd.CommandText = """
SELECT id,
       COALESCE(title,''),
       COALESCE(description,''),
       COALESCE(color,'#6D5DF6'),
       COALESCE(icon,'target'),
       lower(COALESCE(status,'active')),
       COALESCE(current_amount,0),
       COALESCE(target_amount,0),
       COALESCE(currency,'COP'),
       capital_fund_id,
       COALESCE(fund_share_percentage, 0),
       target_date
FROM goals
WHERE user_id = $u AND deleted_at IS NULL
ORDER BY
    CASE lower(COALESCE(status,'active'))
        WHEN 'archived' THEN 2
        WHEN 'completed' THEN 1
        ELSE 0
    END,
    title ASC
LIMIT 200;
""";
            cmd.Parameters.AddWithValue("$u", uid);
            await using var r = await cmd.ExecuteReaderAsync(ct);
            while (await r.ReadAsync(ct))
            {
                var statusRaw = (r.GetValue(5)?.ToString() ?? "active").ToLowerInvariant();
                var current = Convert.ToDecimal(r.GetValue(6));
                var target = Convert.ToDecimal(r.GetValue(7));
                var currency = r.GetValue(8)?.ToString() ?? "COP";
                var percentage = GoalProgress.Percentage(current, target);
                var completed = GoalProgress.IsCompleted(statusRaw, current, target);

                // A NULL capital_fund_id stays null, which sends FundName below to its fallback
                // text.
                long? fundId = r.IsDBNull(9) ? null : Convert.ToInt64(r.GetValue(9));
                // The FieldCount checks only guard the index, since the query above returns twelve
                // columns; a NULL share becomes 0.
                var share = r.FieldCount > 10 && !r.IsDBNull(10) ? Convert.ToDecimal(r.GetValue(10)) : 0m;
                var targetDateIso = r.FieldCount > 11 && !r.IsDBNull(11) ? r.GetValue(11)?.ToString() : null;

                // FundName falls back to "Sin fondo asociado" in three cases: the goal has no
                // fund, its fund is not among the loaded funds, or the fund name is blank. A share
                // of 0.005 gets an empty FundShareLabel, while 0.01 passes the 0.009 threshold and
                // is formatted. IsArchived accepts both "archived" and "archivada".
                goalRows.Add(new GoalCardRow
                {
                    Id             = Convert.ToInt64(r.GetValue(0)),
                    Title          = r.GetValue(1)?.ToString() ?? "",
                    Description    = r.GetValue(2)?.ToString() ?? "",
                    Color          = r.GetValue(3)?.ToString() ?? "#6D5DF6",
                    Icon           = r.GetValue(4)?.ToString() ?? "target",
                    StatusKey      = statusRaw,
                    StatusLabel    = GoalProgress.StatusLabel(statusRaw),
                    IsArchived     = (statusRaw is "archived" or "archivada"),
                    IsCompleted    = completed,
                    CurrentAmount  = current,
                    TargetAmount   = target,
                    Currency       = currency,
                    CurrentLabel   = FormatMoney(current, currency),
                    TargetLabel    = FormatMoney(target, currency),
                    ProgressPercent = percentage,
                    ProgressLabel  = GoalProgress.FormatPercent(percentage),
                    CapitalFundId  = fundId,
                    FundName       = fundId.HasValue && fundById.TryGetValue(fundId.Value, out var fn) && !string.IsNullOrWhiteSpace(fn)
                                        ? fn
                                        : "Sin fondo asociado",
                    FundSharePercentage = share,
                    FundShareLabel = share > 0.009m ? GoalFundShareRules.FormatShare(share) : "",
                    TargetDateIso  = string.IsNullOrWhiteSpace(targetDateIso) ? null : targetDateIso,
                    TargetDateLabel = FormatGoalDate(targetDateIso),
                });
            }
        }
        catch { }

        // Archived goals are left out of every KPI but remain in GoalCards and Rows, which both
        // use the full goalRows list.
        var activeGoals         = goalRows.Where(g => !g.IsArchived).ToList();
        // Counts by status key alone, so a non-archived goal with status active or activa is
        // counted here even when its IsCompleted is true; such a goal appears in both KPI counts.
        var activeGoalsOnly     = activeGoals.Count(g => g.StatusKey is "active" or "activa");
        var completedGoals      = activeGoals.Count(g => g.IsCompleted);
        // Amounts are summed with no regard to each goal's currency, and the sum is then shown
        // through FormatKpiMoney.
        var totalTargetAmount   = activeGoals.Sum(g => g.TargetAmount);
        var totalCurrentAmount  = activeGoals.Sum(g => g.CurrentAmount); // aggregate saved across goals

        // Each row reuses its card's title, status label and progress label, with the current
        // amount as Amount.
        return new ModuleListReadModel
        {
            Title     = "Objetivos Financieros",
            Subtitle  = "Crea metas personales y vincúlalas al Fondo de Capital que las financiará.",
            Eyebrow   = "Planificación patrimonial",
            Kpi1Label = "Objetivos activos",
            Kpi1      = activeGoalsOnly.ToString("0"),
            Kpi2Label = "Objetivos completados",
            Kpi2      = completedGoals.ToString("0"),
            Kpi3Label = "Meta económica total",
            Kpi3      = FormatKpiMoney(totalTargetAmount),
            Kpi4Label = "Capital registrado",
            Kpi4      = FormatKpiMoney(totalCurrentAmount),
            GoalCards     = goalRows,
            GoalFundOptions = funds,
            Actions   = new[]
            {
                new ModuleAction { Id = "toggle-archived", Label = "Ver archivados", IsPrimary = false },
                new ModuleAction { Id = "create", Label = "+ Nuevo objetivo", IsPrimary = true },
            },
            Rows = goalRows.Select(g => new ModuleListRow
            {
                Id        = g.Id,
                Primary   = g.Title,
                Secondary = g.StatusLabel,
                Tertiary  = g.ProgressLabel,
                Amount    = g.CurrentAmount,
            }).ToList(),
        };
    }
}
