/*
 * Goal and habit writes against SQLite, each opening its own read-write connection after calling
 * EngineWriteGate.EnsureInside. Goal update input goes through ValidateGoal and then
 * PrepareGoalWriteAsync, which clamps and rounds amounts, takes the current amount from a capital
 * fund share when one is set, and resolves the status. BindGoalParams then turns that result into
 * SQL parameters. Goal updates run in one transaction that also resyncs goal and vault projections
 * for the funds involved. Goals are soft-deleted through deleted_at, while habits are removed
 * outright.
 */
using System.Text.Json;
using Galnovex.Domain.Finance;
using Microsoft.Data.Sqlite;

namespace Galnovex.Infrastructure.Persistence;

/// <summary>Writes on Galnovex schema (category_id, goal_id, …).</summary>
public sealed partial class SqliteFinancialMutationStore : IFinancialMutationStore
{
    /// <summary>
    /// Reads the goal's old fund, writes the prepared values, then resyncs projections, all in one
    /// transaction so a failure at any step leaves the goal and its funds unchanged.
    /// </summary>
    public async Task UpdateGoalAsync(long goalId, GoalWriteData data, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        using var c = _factory.OpenReadWrite();
        using var tx = await c.BeginTransactionAsync(cancellationToken).ConfigureAwait(false);
        long? previousFundId = null;
        // The old fund is read before the UPDATE because afterwards only the new fund is known,
        // and the fund the goal left also needs its projections recomputed.
        await using (var prev = c.CreateCommand())
        {
            prev.Transaction = (SqliteTransaction)tx;
            prev.CommandText = "SELECT capital_fund_id FROM goals WHERE id = $id AND deleted_at IS NULL;";
            prev.Parameters.AddWithValue("$id", goalId);
            var o = await prev.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false);
            if (o != null && o is not DBNull)
                previousFundId = Convert.ToInt64(o);
        }

        // Passing goalId lets the share check know which goal is being edited, and the resolved
        // data may carry a current amount different from the caller's.
        var (resolved, status) = await PrepareGoalWriteAsync(c, data, goalId, cancellationToken).ConfigureAwait(false);
        await using var cmd = c.CreateCommand();
        cmd.Transaction = (SqliteTransaction)tx;
        cmd.CommandText = """
UPDATE goals SET
    title = $title,
    description = $desc,
    target_amount = $target,
    current_amount = $current,
    currency = $cur,
    target_date = $tdate,
    status = $st,
    capital_fund_id = $fund,
    fund_share_percentage = $share,
    color = $color,
    icon = $icon,
    updated_at = datetime('now')
WHERE id = $id AND deleted_at IS NULL;
""";
        // A userId of 0 makes BindGoalParams skip $u, which this UPDATE has no placeholder for.
        BindGoalParams(cmd, 0, resolved, status);
        cmd.Parameters.AddWithValue("$id", goalId);
        var n = await cmd.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
        // Zero rows means the id is missing or soft-deleted; the throw skips CommitAsync, so
        // disposing the uncommitted transaction rolls the write back.
        if (n == 0)
            throw new InvalidOperationException("No se pudo actualizar el objetivo.");

        // The set removes duplicates, so moving from fund 3 to fund 5 syncs both, while staying on
        // fund 3 syncs it once; missing or non-positive ids are skipped.
        var fundsToSync = new HashSet<long>();
        if (previousFundId is > 0)
            fundsToSync.Add(previousFundId.Value);
        if (resolved.CapitalFundId is > 0)
            fundsToSync.Add(resolved.CapitalFundId.Value);

        foreach (var fundId in fundsToSync)
        {
            await SqliteGoalFundProjection.SyncProjectionsForFundAsync(c, (SqliteTransaction)tx, fundId, cancellationToken)
                .ConfigureAwait(false);
            await SqliteVaultFundProjection.SyncProjectionsForFundAsync(c, (SqliteTransaction)tx, fundId, cancellationToken)
                .ConfigureAwait(false);
        }

        await tx.CommitAsync(cancellationToken).ConfigureAwait(false);
    }

    public async Task SetGoalStatusAsync(long goalId, string status, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        // Accepts English or Spanish words in any case with surrounding spaces, so " Pausada "
        // becomes "paused"; null and any unknown word become "active".
        var st = (status ?? "active").Trim().ToLowerInvariant() switch
        {
            "archived" or "archivada" => "archived",
            "paused" or "pausada" => "paused",
            "completed" or "completada" => "completed",
            _ => "active"
        };
        using var c = _factory.OpenReadWrite();
        await using var cmd = c.CreateCommand();
        cmd.CommandText = """
UPDATE goals SET status = $st, updated_at = datetime('now')
WHERE id = $id AND deleted_at IS NULL;
""";
        cmd.Parameters.AddWithValue("$st", st);
        cmd.Parameters.AddWithValue("$id", goalId);
        var n = await cmd.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
        if (n == 0)
            throw new InvalidOperationException("No se pudo cambiar el estado del objetivo.");
    }

    public async Task DeleteGoalAsync(long goalId, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        using var c = _factory.OpenReadWrite();
        await using var cmd = c.CreateCommand();
        // Soft delete: the row stays but gets deleted_at, so a second call matches nothing and
        // throws.
        cmd.CommandText = """
UPDATE goals SET deleted_at = datetime('now'), updated_at = datetime('now')
WHERE id = $id AND deleted_at IS NULL;
""";
        cmd.Parameters.AddWithValue("$id", goalId);
        var n = await cmd.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
        if (n == 0)
            throw new InvalidOperationException("No se pudo eliminar el objetivo.");
    }

    private static void ValidateGoal(GoalWriteData data)
    {
        // Length is checked after trimming, so 165 characters with padding spaces can pass if the
        // trimmed title is 160 or fewer.
        if (string.IsNullOrWhiteSpace(data.Title) || data.Title.Trim().Length > 160)
            throw new InvalidOperationException("El nombre es obligatorio (máx. 160).");
        if (data.TargetAmount < 0.01m)
            throw new InvalidOperationException("La meta económica debe ser mayor a 0.");
        // The upper bound allows up to 100.01, a small margin above 100.
        if (data.FundSharePercentage < 0 || data.FundSharePercentage > 100.01m)
            throw new InvalidOperationException("El porcentaje del fondo debe estar entre 0 y 100.");
        // Shares of 0.009 or less count as zero, so only a real share requires a fund.
        if (data.CapitalFundId is not > 0 && data.FundSharePercentage > 0.009m)
            throw new InvalidOperationException("Selecciona un fondo de capital para asignar un porcentaje.");
        // A negative current amount is rejected only when there is a fund with no share, because
        // in that case the caller's value is kept (after clamping) rather than derived.
        if (data.CapitalFundId is > 0 && data.FundSharePercentage <= 0.009m && data.CurrentAmount < 0)
            throw new InvalidOperationException("El valor actual no puede ser negativo.");
    }

    /// <summary>
    /// Returns the data to store and its status; the caller's CurrentAmount and FundSharePercentage
    /// can both be replaced.
    /// </summary>
    private static async Task<(GoalWriteData data, string status)> PrepareGoalWriteAsync(
        Microsoft.Data.Sqlite.SqliteConnection c,
        GoalWriteData data,
        long? editingGoalId,
        CancellationToken ct)
    {
        ValidateGoal(data);
        await SqliteGoalFundProjection.EnsureSchemaAsync(c, ct).ConfigureAwait(false);
        // Without a positive fund id the share is forced to 0 whatever the caller sent.
        var share = data.CapitalFundId is > 0
            ? GoalFundShareRules.RoundShare(data.FundSharePercentage)
            : 0m;
        // Negative amounts are clamped to 0 and rounded to two decimals, so -5 becomes 0 and
        // 12.345 goes through Round2.
        var currentAmount = SnapshotIdentity.Round2(Math.Max(0m, data.CurrentAmount));
        // With a fund and a real share, the share is checked against the fund, and the current
        // amount is recomputed from the fund balance, overriding the value the caller sent.
        if (data.CapitalFundId is { } fundId and > 0 && share > 0.009m)
        {
            await SqliteGoalFundProjection.ValidateNewShareAsync(c, fundId, share, editingGoalId, ct)
                .ConfigureAwait(false);
            var fundBalance = await SqliteGoalFundProjection.ComputeFundBalanceAsync(c, fundId, ct).ConfigureAwait(false);
            currentAmount = GoalFundShareRules.ComputeAllocatedAmount(fundBalance, share);
        }
        else if (data.CapitalFundId is not > 0)
            share = 0m;

        var resolved = data with { CurrentAmount = currentAmount, FundSharePercentage = share };
        // Status is resolved from the final current and target amounts, so a derived amount can
        // change the requested status.
        var status = GoalProgress.ResolveStatus(resolved.Status, currentAmount, resolved.TargetAmount);
        return (resolved, status);
    }

    private static void BindGoalParams(SqliteCommand cmd, long userId, GoalWriteData data, string status)
    {
        // Only inserts that bind $u pass a positive userId.
        if (userId > 0)
            cmd.Parameters.AddWithValue("$u", userId);
        cmd.Parameters.AddWithValue("$title", data.Title.Trim());
        cmd.Parameters.AddWithValue("$desc",
            string.IsNullOrWhiteSpace(data.Description) ? DBNull.Value : data.Description.Trim());
        cmd.Parameters.AddWithValue("$target", SnapshotIdentity.Round2(data.TargetAmount));
        cmd.Parameters.AddWithValue("$current", SnapshotIdentity.Round2(data.CurrentAmount));
        // Blank currency defaults to "COP"; other values are trimmed and upper-cased, so " usd"
        // becomes "USD".
        cmd.Parameters.AddWithValue("$cur", string.IsNullOrWhiteSpace(data.Currency) ? "COP" : data.Currency.Trim().ToUpperInvariant());
        cmd.Parameters.AddWithValue("$tdate",
            string.IsNullOrWhiteSpace(data.TargetDate) ? DBNull.Value : data.TargetDate.Trim());
        cmd.Parameters.AddWithValue("$st", status);
        // Null or non-positive fund ids are stored as NULL, and the share is rounded again with
        // the same rule.
        cmd.Parameters.AddWithValue("$fund", data.CapitalFundId is null or <= 0 ? DBNull.Value : data.CapitalFundId.Value);
        cmd.Parameters.AddWithValue("$share", GoalFundShareRules.RoundShare(data.FundSharePercentage));
        cmd.Parameters.AddWithValue("$color", string.IsNullOrWhiteSpace(data.Color) ? "#6D5DF6" : data.Color.Trim());
        cmd.Parameters.AddWithValue("$icon", string.IsNullOrWhiteSpace(data.Icon) ? "target" : data.Icon.Trim());
    }

    private static string? SoftSlug(string? name) => Slugify(name);

    public async Task<long> RegisterHabitAsync(long userId, HabitWriteData data, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        ValidateHabit(data);
        using var c = _factory.OpenReadWrite();
        // The owner written to the row is the user resolved here on the connection; the userId
        // argument does not appear in the statement.
        long uid = await SqliteCurrentUser.ResolveAsync(c, cancellationToken).ConfigureAwait(false);
        await using var cmd = c.CreateCommand();
        // sort_order is the user's current maximum plus one, so an existing maximum of 4 gives 5
        // and a user with no habits gets 1; type is always 'custom'. The trailing SELECT returns
        // the new row id from the same batch.
        cmd.CommandText = """
INSERT INTO habits (
    user_id, category_id, type, name, description, icon, color,
    goal_id, progress_contribution, target_value, unit, is_archived,
    sort_order, planning, created_at, updated_at
) VALUES (
    $u, $cat, 'custom', $name, $desc, $icon, $color,
    $goal, $contrib, $target, $unit, $archived,
    (SELECT COALESCE(MAX(sort_order),0) + 1 FROM habits WHERE user_id = $u),
    $planning,
    datetime('now'), datetime('now')
);
SELECT last_insert_rowid();
""";
        cmd.Parameters.AddWithValue("$u", uid);
        BindHabitParams(cmd, data);
        var obj = await cmd.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false);
        return Convert.ToInt64(obj);
    }

    public async Task UpdateHabitAsync(long habitId, HabitWriteData data, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        // Unlike goals, habits have no deleted_at filter, so any row with this id is updated.
        ValidateHabit(data);
        using var c = _factory.OpenReadWrite();
        await using var cmd = c.CreateCommand();
        cmd.CommandText = """
UPDATE habits SET
    category_id = $cat,
    name = $name,
    description = $desc,
    icon = $icon,
    color = $color,
    goal_id = $goal,
    progress_contribution = $contrib,
    target_value = $target,
    unit = $unit,
    is_archived = $archived,
    planning = $planning,
    updated_at = datetime('now')
WHERE id = $id;
""";
        BindHabitParams(cmd, data);
        cmd.Parameters.AddWithValue("$id", habitId);
        var n = await cmd.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
        if (n == 0)
            throw new InvalidOperationException("No se pudo actualizar el hábito.");
    }

    public async Task SetHabitArchivedAsync(long habitId, bool archived, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        using var c = _factory.OpenReadWrite();
        await using var cmd = c.CreateCommand();
        // Archiving keeps the row and stores the flag as 1 or 0.
        cmd.CommandText = "UPDATE habits SET is_archived = $a, updated_at = datetime('now') WHERE id = $id;";
        cmd.Parameters.AddWithValue("$a", archived ? 1 : 0);
        cmd.Parameters.AddWithValue("$id", habitId);
        var n = await cmd.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
        if (n == 0)
            throw new InvalidOperationException("No se pudo cambiar el estado del hábito.");
    }

    public async Task DeleteHabitAsync(long habitId, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        using var c = _factory.OpenReadWrite();
        await using var cmd = c.CreateCommand();
        // Hard delete, so a second call finds no row and throws.
        cmd.CommandText = "DELETE FROM habits WHERE id = $id;";
        cmd.Parameters.AddWithValue("$id", habitId);
        var n = await cmd.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
        if (n == 0)
            throw new InvalidOperationException("No se pudo eliminar el hábito.");
    }

    /// <summary>
    /// Alterna la completitud del hábito hoy. Al marcar como hecho, suma
    /// <c>habits.progress_contribution</c> al goal vinculado si existe.
    /// </summary>
    public async Task<bool> ToggleHabitTodayAsync(long habitId, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        using var c = _factory.OpenReadWrite();
        // SQLite needs a unique index on habit_id and logged_date for the ON CONFLICT clause below
        // to be accepted.
        await EnsureUpsertUniqueIndexesAsync(c, cancellationToken).ConfigureAwait(false);
        long uid = await SqliteCurrentUser.ResolveAsync(c, cancellationToken).ConfigureAwait(false);
        // "Today" is the machine's local date formatted yyyy-MM-dd, which is the key for the day's
        // log row.
        var today = DateOnly.FromDateTime(DateTime.Now).ToString("yyyy-MM-dd");

        decimal targetValue = 1m;
        long? goalId = null;
        decimal contribution = 0m;
        await using (var habitCmd = c.CreateCommand())
        {
            habitCmd.CommandText = """
SELECT COALESCE(target_value, 1), goal_id, COALESCE(progress_contribution, 0)
FROM habits WHERE id = $id;
""";
            habitCmd.Parameters.AddWithValue("$id", habitId);
            await using var hr = await habitCmd.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);
            if (!await hr.ReadAsync(cancellationToken).ConfigureAwait(false))
                throw new InvalidOperationException("El hábito no existe.");
            targetValue = Convert.ToDecimal(hr.GetValue(0));
            // A missing, zero or negative target is treated as 1, so a completed log always
            // records a positive value.
            if (targetValue <= 0) targetValue = 1m;
            goalId = hr.IsDBNull(1) ? null : Convert.ToInt64(hr.GetValue(1));
            contribution = Convert.ToDecimal(hr.GetValue(2));
        }

        bool wasCompleted = false;
        await using (var habitCmd = c.CreateCommand())
        {
            habitCmd.CommandText = """
SELECT completed FROM habit_logs WHERE habit_id = $h AND logged_date = $d LIMIT 1;
""";
            habitCmd.Parameters.AddWithValue("$h", habitId);
            habitCmd.Parameters.AddWithValue("$d", today);
            var existing = await habitCmd.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false);
            // No log row for today counts as not completed, so the first toggle of a day marks the
            // habit done.
            wasCompleted = existing is not null && Convert.ToInt64(existing) != 0;
        }

        var nowCompleted = !wasCompleted;

        await using (var habitCmd = c.CreateCommand())
        {
            // On conflict the completed flag is overwritten, but value changes only when
            // completing a row whose value is 0 or less. For example, target 3 on a row with value
            // 0 stores 3, while un-completing keeps the old value.
            habitCmd.CommandText = """
INSERT INTO habit_logs (user_id, habit_id, logged_date, value, completed, created_at, updated_at)
VALUES ($u, $h, $d, $v, $c, datetime('now'), datetime('now'))
ON CONFLICT(habit_id, logged_date) DO UPDATE SET
    completed = excluded.completed,
    value = CASE WHEN excluded.completed = 1 AND habit_logs.value <= 0
                 THEN excluded.value ELSE habit_logs.value END,
    updated_at = datetime('now');
""";
            habitCmd.Parameters.AddWithValue("$u", uid);
            habitCmd.Parameters.AddWithValue("$h", habitId);
            habitCmd.Parameters.AddWithValue("$d", today);
            habitCmd.Parameters.AddWithValue("$v", nowCompleted ? targetValue : 0m);
            habitCmd.Parameters.AddWithValue("$c", nowCompleted ? 1 : 0);
            await habitCmd.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
        }

        // The contribution is added when the habit goes from not done to done, and subtracted
        // when it goes back from done to not done.
        if (nowCompleted != wasCompleted && goalId is > 0 && contribution > 0m)
        {
            // Because nowCompleted is always the opposite of wasCompleted, this runs on every
            // toggle whose habit links a positive goal id and has a positive contribution; a
            // soft-deleted goal is read as missing and left alone.
            await using var habitCmd = c.CreateCommand();
            habitCmd.CommandText = """
SELECT current_amount, target_amount, status FROM goals
WHERE id = $g AND deleted_at IS NULL;
""";
            habitCmd.Parameters.AddWithValue("$g", goalId.Value);
            await using var hr = await habitCmd.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);
            if (await hr.ReadAsync(cancellationToken).ConfigureAwait(false))
            {
                // The result is clamped at 0. For example, current 2 with contribution 5 being
                // undone gives max(0, -3) = 0, so undoing after a clamp does not restore the
                // earlier amount.
                var current = Math.Max(0m, Convert.ToDecimal(hr.GetValue(0)) + (nowCompleted ? contribution : -contribution));
                var target = Convert.ToDecimal(hr.GetValue(1));
                var status = hr.GetValue(2)?.ToString();
                // The reader is released before the UPDATE is run on the same connection.
                await hr.DisposeAsync().ConfigureAwait(false);
                // Status is recomputed with the same rule used for goal edits, so crossing the
                // target can change it.
                var newStatus = GoalProgress.ResolveStatus(status, current, target);
                await using var upd = c.CreateCommand();
                upd.CommandText = """
UPDATE goals SET current_amount = $cur, status = $st, updated_at = datetime('now')
WHERE id = $g;
""";
                upd.Parameters.AddWithValue("$cur", SnapshotIdentity.Round2(current));
                upd.Parameters.AddWithValue("$st", newStatus);
                upd.Parameters.AddWithValue("$g", goalId.Value);
                await upd.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
            }
        }

        // Returns the new state: true when the habit is now marked done for today.
        return nowCompleted;
    }
}
