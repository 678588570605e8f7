/*
 * Reads and writes savings "vaults" in SQLite and turns them into display models with Spanish
 * (es-CO) labels. LoadAsync ensures the schemas, reads every vault card for the resolved user,
 * builds metrics from the full list and only then applies search, filter and sort; it catches any
 * failure and returns an error model instead of throwing. Create and Update share one path:
 * normalize through MoneyVaultWriteRules, validate, ensure schemas, then inside one transaction
 * check the name and the automatic-percentage cap, write the row and save fund allocations. Card
 * balances come from the movement ledger or from fund allocation totals, and FormatMoney and
 * Relative build the text labels.
 */
using System.Globalization;
using System.Text;
using Galnovex.Application.Abstractions;
using Galnovex.Application.ReadModels;
using Galnovex.Domain.Finance;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;

namespace Galnovex.Infrastructure.Persistence;

public sealed class SqliteMoneyVaultStore : IMoneyVaultStore
{
    /// <summary>
    /// Colombian Spanish culture used for every number in a label, so separators follow es-CO and
    /// not the culture of the machine running the app.
    /// </summary>
    private static readonly CultureInfo Es = CultureInfo.GetCultureInfo("es-CO");
    /// <summary>
    /// Currencies that FormatMoney prints with no decimal places; any other currency gets two.
    /// </summary>
    private static readonly HashSet<string> ZeroDecimal = new(StringComparer.OrdinalIgnoreCase) { "JPY", "CLP", "COP" };

    private readonly SqliteConnectionFactory _factory;
    private readonly ISnapshotAggregateStore _snapshots;
    private readonly ILogger<SqliteMoneyVaultStore> _logger;

    public SqliteMoneyVaultStore(
        SqliteConnectionFactory factory,
        ISnapshotAggregateStore snapshots,
        ILogger<SqliteMoneyVaultStore> logger)
    {
        _factory = factory;
        _snapshots = snapshots;
        _logger = logger;
    }

    /// <summary>
    /// Metrics and AllVaults always reflect every vault of the user; search, filter and sort only
    /// shape the Vaults list. Card, metric and audit queries all use the user id resolved from the
    /// read-only connection.
    /// </summary>
    public async Task<MoneyVaultsBoardReadModel> LoadAsync(
        long userId = 1,
        string search = "",
        string filter = "active",
        string sortBy = "priority",
        bool showAudit = false,
        CancellationToken cancellationToken = default)
    {
        try
        {
            // Schemas are ensured before the read-only connection is opened, because that
            // connection cannot create tables. The goal and fund helpers swallow and log their own
            // errors, but a failure here reaches the catch below.
            await SqliteFinancialModulesSchema.EnsureVaultReadSchemasAsync(_factory, cancellationToken)
                .ConfigureAwait(false);
            await EnsureVaultGoalSchemaIfNeededAsync(cancellationToken).ConfigureAwait(false);
            await EnsureVaultFundSchemaIfNeededAsync(cancellationToken).ConfigureAwait(false);

            await using var c = _factory.OpenReadOnly();
            var resolvedUserId = await SqliteCurrentUser.ResolveReadOnlyAsync(c, cancellationToken).ConfigureAwait(false);
            var all = await LoadVaultCardsAsync(c, resolvedUserId, cancellationToken).ConfigureAwait(false);
            // Metrics are computed from the unfiltered list, so totals and active/archived counts
            // do not change when the user searches or filters.
            var metrics = await BuildMetricsAsync(resolvedUserId, all, cancellationToken).ConfigureAwait(false);

            var needle = (search ?? "").Trim();
            IEnumerable<MoneyVaultCardReadModel> filtered = all;
            // Any value other than "archived" or "all", including "active" and unknown strings,
            // shows only non-archived vaults.
            filtered = filter switch
            {
                "archived" => filtered.Where(v => v.IsArchived),
                "all" => filtered,
                _ => filtered.Where(v => !v.IsArchived),
            };
            // A null or whitespace-only search becomes empty and skips matching; a vault with a
            // null description can still match on its name.
            if (needle.Length > 0)
            {
                filtered = filtered.Where(v =>
                    v.Name.Contains(needle, StringComparison.OrdinalIgnoreCase)
                    || (v.Description?.Contains(needle, StringComparison.OrdinalIgnoreCase) ?? false));
            }

            // Lower rank sorts first; a priority missing from this map ranks 2, the same as
            // medium.
            var priorityRank = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase)
            {
                ["high"] = 1, ["medium"] = 2, ["low"] = 3,
            };
            // "recent" orders by the id of the newest movement, so vaults with no movements rank
            // as 0 and go last. The default orders by priority rank and then SortOrder; for
            // example, a high vault with sort 5 still comes before a medium vault with sort 1.
            var vaults = sortBy switch
            {
                "balance" => filtered.OrderByDescending(v => v.ReservedBalance).ToList(),
                "name" => filtered.OrderBy(v => v.Name, StringComparer.OrdinalIgnoreCase).ToList(),
                "recent" => filtered.OrderByDescending(v => v.LastMovement?.Id ?? 0).ToList(),
                _ => filtered.OrderBy(v => priorityRank.GetValueOrDefault(v.Priority, 2)).ThenBy(v => v.SortOrder).ToList(),
            };

            // The audit runs one extra aggregate query per vault, so it is only built when asked
            // for.
            MoneyVaultAuditReadModel? audit = null;
            if (showAudit)
            {
                audit = await BuildAuditAsync(c, resolvedUserId, metrics, all, cancellationToken).ConfigureAwait(false);
            }

            return new MoneyVaultsBoardReadModel
            {
                DatabaseFound = true,
                Metrics = metrics,
                AllVaults = all,
                Vaults = vaults,
                Audit = audit,
                Search = needle,
                Filter = filter,
                SortBy = sortBy,
                ShowAudit = showAudit,
            };
        }
        catch (Exception ex)
        {
            // Every exception ends here, so callers never see a throw from LoadAsync, only
            // DatabaseFound = false with a message; the list and metric properties keep the
            // defaults of the read model.
            _logger.LogWarning(ex, "Money vaults board load failed");
            return new MoneyVaultsBoardReadModel
            {
                DatabaseFound = false,
                ErrorMessage = BuildUserErrorMessage(ex),
            };
        }
    }

    /// <summary>
    /// When the exception text mentions "readonly", returns Spanish guidance that includes the
    /// configured database path; for any other exception the raw message is shown to the user.
    /// </summary>
    private string BuildUserErrorMessage(Exception ex)
    {
        var msg = ex.Message;
        if (msg.Contains("readonly", StringComparison.OrdinalIgnoreCase))
        {
            return "La base de datos es de solo lectura y no se pueden guardar bóvedas. "
                 + $"Ruta: {_factory.DatabasePath}. Quita el atributo «Solo lectura» del archivo, "
                 + "mueve la DB a %APPDATA%\\Galnovex365-2.0, o define GALNOVEX365_SQLITE con una ruta donde tengas permisos de escritura.";
        }

        return msg;
    }

    /// <summary>
    /// Normalization depends on whether the user has non-archived capital funds, and Validate
    /// throws before any write connection opens. The name and cap checks run inside the
    /// transaction, so they read the same state the INSERT writes into. Returns the new row id.
    /// </summary>
    public async Task<long> CreateAsync(long userId, MoneyVaultWriteData data, CancellationToken cancellationToken = default)
    {
        // Opens its own short read-only connection, separate from the write connection below.
        var hasCapitalFunds = await HasCapitalFundsAsync(userId, cancellationToken).ConfigureAwait(false);
        data = MoneyVaultWriteRules.Normalize(data, hasCapitalFunds);
        Validate(data);
        await EnsureVaultGoalSchemaIfNeededAsync(cancellationToken).ConfigureAwait(false);
        await EnsureVaultFundSchemaIfNeededAsync(cancellationToken).ConfigureAwait(false);

        await using var c = _factory.OpenReadWrite();
        await using var tx = (SqliteTransaction)await c.BeginTransactionAsync(cancellationToken).ConfigureAwait(false);

        // A null ignoreId compares the name against every vault of the user.
        await EnsureUniqueNameAsync(c, userId, data.Name, null, cancellationToken).ConfigureAwait(false);
        await EnsureAutomaticCapAsync(c, userId, data, null, cancellationToken).ConfigureAwait(false);

        // Stored as a UTC text timestamp; created_at and updated_at both get this value on insert.
        var now = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
        await using var cmd = c.CreateCommand();
        cmd.Transaction = tx;
        cmd.CommandText = """
INSERT INTO money_vaults (
    user_id, name, description, icon, color, target_amount,
    automatic_percentage, status, priority, sort_order, currency,
    created_at, updated_at
) VALUES (
    $u, $n, $d, $i, $c, $t, $a, $s, $p, $o, $ccy, $now, $now
);
SELECT last_insert_rowid();
""";
        BindWrite(cmd, userId, data, now);
        // The INSERT returns no rows, so the scalar comes from the trailing SELECT and is the id
        // of the inserted row on this connection.
        var id = Convert.ToInt64(await cmd.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false));
        // A null allocation list leaves allocations alone; a non-null list is saved with the same
        // transaction, so it commits or rolls back together with the vault row.
        if (data.FundAllocations is not null)
        {
            await SqliteVaultFundProjection.SaveAllocationsForVaultAsync(
                    c, tx, userId, id, data.FundAllocations, cancellationToken)
                .ConfigureAwait(false);
        }

        // If anything above throws, the transaction is disposed without commit and SQLite rolls
        // back the insert and the allocations.
        await tx.CommitAsync(cancellationToken).ConfigureAwait(false);
        return id;
    }

    /// <summary>
    /// Same flow as CreateAsync plus an ownership check. Passing vaultId as ignoreId keeps the
    /// vault from clashing with its own name and keeps its old percentage out of the cap sum; for
    /// example, other active vaults at 60% and this one changed from 30% to 40% gives 100%, which
    /// passes.
    /// </summary>
    public async Task UpdateAsync(long userId, long vaultId, MoneyVaultWriteData data, CancellationToken cancellationToken = default)
    {
        var hasCapitalFunds = await HasCapitalFundsAsync(userId, cancellationToken).ConfigureAwait(false);
        data = MoneyVaultWriteRules.Normalize(data, hasCapitalFunds);
        Validate(data);
        await EnsureVaultGoalSchemaIfNeededAsync(cancellationToken).ConfigureAwait(false);
        await EnsureVaultFundSchemaIfNeededAsync(cancellationToken).ConfigureAwait(false);

        await using var c = _factory.OpenReadWrite();
        await using var tx = (SqliteTransaction)await c.BeginTransactionAsync(cancellationToken).ConfigureAwait(false);

        await EnsureOwnedAsync(c, userId, vaultId, cancellationToken).ConfigureAwait(false);
        await EnsureUniqueNameAsync(c, userId, data.Name, vaultId, cancellationToken).ConfigureAwait(false);
        await EnsureAutomaticCapAsync(c, userId, data, vaultId, cancellationToken).ConfigureAwait(false);

        var now = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
        await using var cmd = c.CreateCommand();
        cmd.Transaction = tx;
        cmd.CommandText = """
UPDATE money_vaults SET
    name = $n, description = $d, icon = $i, color = $c,
    target_amount = $t, automatic_percentage = $a,
    status = $s, priority = $p, sort_order = $o, currency = $ccy,
    updated_at = $now
WHERE id = $id AND user_id = $u;
""";
        BindWrite(cmd, userId, data, now);
        // Bound separately because BindWrite also serves the INSERT, which has no $id.
        cmd.Parameters.AddWithValue("$id", vaultId);
        // The affected-row count is not read; ownership was already confirmed inside the same
        // transaction.
        await cmd.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);

        if (data.FundAllocations is not null)
        {
            await SqliteVaultFundProjection.SaveAllocationsForVaultAsync(
                    c, tx, userId, vaultId, data.FundAllocations, cancellationToken)
                .ConfigureAwait(false);
        }

        await tx.CommitAsync(cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Flips status between archived and active; any stored status other than "archived" is treated
    /// as active and becomes archived. A missing row, or a row whose status is NULL (ExecuteScalar
    /// yields DBNull, which is not a string), throws "not found".
    /// </summary>
    public async Task ToggleArchiveAsync(long userId, long vaultId, CancellationToken cancellationToken = default)
    {
        await using var c = _factory.OpenReadWrite();
        await using var q = c.CreateCommand();
        q.CommandText = "SELECT status FROM money_vaults WHERE id = $id AND user_id = $u;";
        q.Parameters.AddWithValue("$id", vaultId);
        q.Parameters.AddWithValue("$u", userId);
        var cur = await q.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false) as string
                  ?? throw new InvalidOperationException("Bóveda no encontrada.");
        var next = string.Equals(cur, "archived", StringComparison.OrdinalIgnoreCase) ? "active" : "archived";
        // Only reactivation needs the cap check, because archiving can only lower the total of
        // active percentages.
        if (next == "active")
        {
            await using var p = c.CreateCommand();
            p.CommandText = "SELECT automatic_percentage FROM money_vaults WHERE id = $id AND user_id = $u;";
            p.Parameters.AddWithValue("$id", vaultId);
            p.Parameters.AddWithValue("$u", userId);
            var pctRaw = await p.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false);
            // Reactivating is judged as saving the vault as active: the same normalization and cap.
            var reactivated = MoneyVaultWriteRules.Normalize(new MoneyVaultWriteData
            {
                AutomaticPercentage = pctRaw is null or DBNull ? null : Convert.ToDecimal(pctRaw),
                FundAllocations = await SqliteVaultFundProjection.LoadWritesForVaultAsync(c, vaultId, cancellationToken)
                    .ConfigureAwait(false),
            }, await HasCapitalFundsAsync(userId, cancellationToken).ConfigureAwait(false));
            // Adds this vault's stored percentage to the sum over the other active vaults and
            // throws before the status changes if the total would pass 100%.
            await EnsureAutomaticCapAsync(c, userId, reactivated, vaultId, cancellationToken).ConfigureAwait(false);
        }

        await using var u = c.CreateCommand();
        u.CommandText = """
UPDATE money_vaults SET status = $s, updated_at = $now
WHERE id = $id AND user_id = $u;
""";
        u.Parameters.AddWithValue("$s", next);
        u.Parameters.AddWithValue("$now", DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss"));
        u.Parameters.AddWithValue("$id", vaultId);
        u.Parameters.AddWithValue("$u", userId);
        await u.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Removes dependents before the vault row: fund allocations first, then movements, then the
    /// vault itself. The ownership check comes first because the two dependent deletes filter by
    /// vault id only.
    /// </summary>
    public async Task DeleteAsync(long userId, long vaultId, CancellationToken cancellationToken = default)
    {
        await using var c = _factory.OpenReadWrite();
        await EnsureOwnedAsync(c, userId, vaultId, cancellationToken).ConfigureAwait(false);
        await SqliteVaultFundProjection.DeleteAllocationsForVaultAsync(c, vaultId, cancellationToken)
            .ConfigureAwait(false);

        await using var m = c.CreateCommand();
        m.CommandText = "DELETE FROM money_vault_movements WHERE money_vault_id = $id;";
        m.Parameters.AddWithValue("$id", vaultId);
        await m.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);

        await using var v = c.CreateCommand();
        v.CommandText = "DELETE FROM money_vaults WHERE id = $id AND user_id = $u;";
        v.Parameters.AddWithValue("$id", vaultId);
        v.Parameters.AddWithValue("$u", userId);
        await v.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Swaps sort_order with the neighbour at idx + direction in the user's current order, so -1
    /// moves a vault up one place and +1 moves it down one place. For example, with
    /// [(7,1),(9,2),(4,3)], moving 9 by -1 gives 9 the value 1 and 7 the value 2.
    /// </summary>
    public async Task MoveSortAsync(long userId, long vaultId, int direction, CancellationToken cancellationToken = default)
    {
        await using var c = _factory.OpenReadWrite();
        var ordered = new List<(long Id, int Sort)>();
        await using (var q = c.CreateCommand())
        {
            q.CommandText = """
SELECT id, COALESCE(sort_order, 0) FROM money_vaults
WHERE user_id = $u ORDER BY sort_order ASC, id ASC;
""";
            q.Parameters.AddWithValue("$u", userId);
            await using var r = await q.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);
            while (await r.ReadAsync(cancellationToken).ConfigureAwait(false))
            {
                ordered.Add((Convert.ToInt64(r.GetValue(0)), Convert.ToInt32(r.GetValue(1))));
            }
        }

        var idx = ordered.FindIndex(x => x.Id == vaultId);
        var swap = idx + direction;
        // An unknown id, an id of another user (not in the list) or a move past either end returns
        // without any change and without an error.
        if (idx < 0 || swap < 0 || swap >= ordered.Count)
        {
            return;
        }

        var a = ordered[idx];
        var b = ordered[swap];
        // Both updates run in one transaction, so the two sort values are never left half-swapped.
        await using var tx = (SqliteTransaction)await c.BeginTransactionAsync(cancellationToken).ConfigureAwait(false);
        await SetSortAsync(c, tx, a.Id, b.Sort, cancellationToken).ConfigureAwait(false);
        await SetSortAsync(c, tx, b.Id, a.Sort, cancellationToken).ConfigureAwait(false);
        await tx.CommitAsync(cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Checks ownership and then returns up to 50 movements, newest first.
    /// </summary>
    public async Task<IReadOnlyList<MoneyVaultMovementRow>> LoadHistoryAsync(
        long userId, long vaultId, CancellationToken cancellationToken = default)
    {
        await using var c = _factory.OpenReadOnly();
        await EnsureOwnedAsync(c, userId, vaultId, cancellationToken).ConfigureAwait(false);
        return await LoadMovementsAsync(c, vaultId, limit: 50, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Passes the user and currency straight to the fund projection; COP is used when no currency
    /// is given.
    /// </summary>
    public async Task<IReadOnlyList<VaultFundOptionRow>> LoadFundOptionsAsync(
        long userId, string currency = "COP", CancellationToken cancellationToken = default)
    {
        await using var c = _factory.OpenReadOnly();
        return await SqliteVaultFundProjection.LoadFundOptionsAsync(c, userId, currency, cancellationToken)
            .ConfigureAwait(false);
    }

    public async Task<IReadOnlyList<VaultFundAllocationWrite>> LoadFundAllocationsAsync(
        long userId, long vaultId, CancellationToken cancellationToken = default)
    {
        await using var c = _factory.OpenReadOnly();
        await EnsureOwnedAsync(c, userId, vaultId, cancellationToken).ConfigureAwait(false);
        return await SqliteVaultFundProjection.LoadWritesForVaultAsync(c, vaultId, cancellationToken)
            .ConfigureAwait(false);
    }

    /// <summary>
    /// Probes with a read-only connection so a read-write connection is only opened when the fund
    /// schema is missing. Any error is logged and swallowed, so writes and loads carry on without
    /// the migration.
    /// </summary>
    private async Task EnsureVaultFundSchemaIfNeededAsync(CancellationToken ct)
    {
        try
        {
            await using var probe = _factory.OpenReadOnly();
            if (await SqliteVaultFundProjection.HasSchemaAsync(probe, ct).ConfigureAwait(false))
            {
                return;
            }

            await using var rw = _factory.OpenReadWrite();
            await SqliteVaultFundProjection.EnsureSchemaAsync(rw, ct).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex,
                "Vault-fund schema migration skipped. DB={Path}", _factory.DatabasePath);
        }
    }

    /// <summary>
    /// Same probe-then-migrate pattern for the goal share schema. If it fails, LoadVaultCardsAsync
    /// detects the missing schema and returns cards with no goal links.
    /// </summary>
    private async Task EnsureVaultGoalSchemaIfNeededAsync(CancellationToken ct)
    {
        try
        {
            await using var probe = _factory.OpenReadOnly();
            if (await SqliteGoalVaultProjection.HasVaultShareSchemaAsync(probe, ct).ConfigureAwait(false))
            {
                return;
            }

            await using var rw = _factory.OpenReadWrite();
            await SqliteGoalVaultProjection.EnsureSchemaAsync(rw, ct).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(
                ex,
                "Vault-goal schema migration skipped. Bóvedas load without goal share projection. DB={Path}",
                _factory.DatabasePath);
        }
    }

    /// <summary>
    /// Reads every vault row of the user into memory first and then, for each vault, runs separate
    /// queries for fund allocations, recent movements and goal links. The card balance starts as
    /// the sum of all movement amounts (0 when there are none).
    /// </summary>
    private async Task<List<MoneyVaultCardReadModel>> LoadVaultCardsAsync(
        SqliteConnection c, long userId, CancellationToken ct)
    {
        var raw = new List<(long Id, string Name, string? Desc, string Icon, string Color, string Currency, string Status, string Priority, int Sort, decimal? Target, decimal? Pct, decimal Balance)>();

        await using var q = c.CreateCommand();
        q.CommandText = """
SELECT v.id, v.name, v.description, v.icon, v.color, v.currency,
       v.status, v.priority, COALESCE(v.sort_order, 0),
       v.target_amount, v.automatic_percentage,
       COALESCE((SELECT SUM(m.amount) FROM money_vault_movements m WHERE m.money_vault_id = v.id), 0)
FROM money_vaults v
WHERE v.user_id = $u
ORDER BY v.sort_order ASC, v.id ASC;
""";
        q.Parameters.AddWithValue("$u", userId);
        await using var r = await q.ExecuteReaderAsync(ct).ConfigureAwait(false);
        while (await r.ReadAsync(ct).ConfigureAwait(false))
        {
            // NULL columns fall back to defaults: icon "landmark", a fixed default color, currency
            // COP, status active, priority medium and balance 0.
            raw.Add((
                Convert.ToInt64(r.GetValue(0)),
                r.GetString(1),
                r.IsDBNull(2) ? null : r.GetString(2),
                r.IsDBNull(3) ? "landmark" : r.GetString(3) ?? "landmark",
                r.IsDBNull(4) ? "#6D5DF6" : r.GetString(4) ?? "#6D5DF6",
                r.IsDBNull(5) ? "COP" : r.GetString(5) ?? "COP",
                r.IsDBNull(6) ? "active" : r.GetString(6) ?? "active",
                r.IsDBNull(7) ? "medium" : r.GetString(7) ?? "medium",
                Convert.ToInt32(r.GetValue(8)),
                r.IsDBNull(9) ? null : Convert.ToDecimal(r.GetValue(9)),
                r.IsDBNull(10) ? null : Convert.ToDecimal(r.GetValue(10)),
                r.IsDBNull(11) ? 0m : Convert.ToDecimal(r.GetValue(11))));
        }

        // Checked once per load rather than once per vault.
        var hasGoalShareSchema = await SqliteGoalVaultProjection.HasVaultShareSchemaAsync(c, ct).ConfigureAwait(false);

        var list = new List<MoneyVaultCardReadModel>();
        foreach (var v in raw)
        {
            var fundRows = await SqliteVaultFundProjection.LoadAllocationRowsAsync(c, v.Id, v.Currency, ct)
                .ConfigureAwait(false);
            // When the vault has fund allocations, their rounded total is passed with the ledger
            // sum to ResolveVaultReserved, which chooses the balance shown on the card.
            var hasFundAllocations = fundRows.Count > 0;
            var fundSum = hasFundAllocations
                ? VaultFundShareRules.RoundTotal(fundRows.Select(f => f.ReservedAmount))
                : 0m;
            var balance = VaultReservedBalanceRules.ResolveVaultReserved(
                v.Balance,
                fundSum,
                hasFundAllocations);

            // Progress only exists for a positive target and is clamped to 0–100; for example, a
            // balance of 250,000 on a target of 1,000,000 gives 25, a balance of 1,200,000 gives
            // 100, and a negative balance gives 0.
            var pct = v.Target is > 0
                ? Math.Min(100, Math.Max(0, (double)(balance / v.Target.Value * 100m)))
                : 0d;

            // Five newest movements; the first one, if any, becomes LastMovement, which also
            // drives the "recent" sort.
            var recent = await LoadMovementsAsync(c, v.Id, 5, ct).ConfigureAwait(false);
            var goalLinks = hasGoalShareSchema
                ? await SqliteGoalVaultProjection.LoadGoalLinksAsync(c, v.Id, balance, v.Currency, ct)
                    .ConfigureAwait(false)
                : Array.Empty<VaultGoalLinkRow>();
            var goalsAssigned = goalLinks.Sum(g => g.ReservedAmount);
            // Floored at zero; for example, goals holding 700,000 of a 500,000 balance give 0, not
            // -200,000.
            var goalsUnassigned = Math.Max(0m, balance - goalsAssigned);

            list.Add(new MoneyVaultCardReadModel
            {
                Id = v.Id, Name = v.Name, Description = v.Desc, Icon = v.Icon, Color = v.Color, Currency = v.Currency,
                Status = v.Status,
                StatusLabel = string.Equals(v.Status, "archived", StringComparison.OrdinalIgnoreCase) ? "Archivada" : "Activa",
                Priority = v.Priority,
                PriorityLabel = v.Priority.ToLowerInvariant() switch { "high" => "Alta", "low" => "Baja", _ => "Media" },
                SortOrder = v.Sort,
                TargetAmount = v.Target,
                TargetLabel = v.Target.HasValue ? FormatMoney(v.Target.Value, v.Currency, compact: true) : null,
                AutomaticPercentage = v.Pct,
                AutomaticLabel = v.Pct.HasValue ? v.Pct.Value.ToString("0.##", Es) + "%" : "No configurada",
                ReservedBalance = balance,
                ReservedLabel = FormatMoney(balance, v.Currency),
                ProgressPct = pct,
                ProgressLabel = pct.ToString("0.#", Es) + "%",
                LastMovement = recent.FirstOrDefault(),
                RecentMovements = recent,
                LinkedGoals = goalLinks,
                GoalsAssignedTotal = goalsAssigned,
                GoalsAssignedLabel = FormatMoney(goalsAssigned, v.Currency),
                GoalsUnassignedTotal = goalsUnassigned,
                GoalsUnassignedLabel = FormatMoney(goalsUnassigned, v.Currency),
                LinkedFunds = fundRows,
                HasFundAllocations = hasFundAllocations,
            });
        }

        return list;
    }

    /// <summary>
    /// Movements are ordered by occurred_at, or by created_at when occurred_at is NULL, newest
    /// first, with id breaking ties. The join supplies the vault currency for the amount labels.
    /// </summary>
    private static async Task<List<MoneyVaultMovementRow>> LoadMovementsAsync(
        SqliteConnection c, long vaultId, int limit, CancellationToken ct)
    {
        var list = new List<MoneyVaultMovementRow>();
        await using var q = c.CreateCommand();
        q.CommandText = """
SELECT m.id, m.type, m.amount, m.description, m.occurred_at,
       COALESCE(v.currency, 'COP')
FROM money_vault_movements m
INNER JOIN money_vaults v ON v.id = m.money_vault_id
WHERE m.money_vault_id = $v
ORDER BY datetime(COALESCE(m.occurred_at, m.created_at)) DESC, m.id DESC
LIMIT $lim;
""";
        q.Parameters.AddWithValue("$v", vaultId);
        q.Parameters.AddWithValue("$lim", limit);
        await using var r = await q.ExecuteReaderAsync(ct).ConfigureAwait(false);
        while (await r.ReadAsync(ct).ConfigureAwait(false))
        {
            var amt = Convert.ToDecimal(r.GetValue(2));
            var cur = r.IsDBNull(5) ? "COP" : r.GetString(5) ?? "COP";
            var type = r.IsDBNull(1) ? "" : r.GetString(1) ?? "";
            var occurredRaw = r.IsDBNull(4) ? null : r.GetString(4);
            DateTime? occurredAt = null;
            // AssumeUniversal reads stored text without a zone as UTC, and the parsed value comes
            // back in local time. The date label therefore shows local time, and Relative converts
            // it back to UTC. Unparsable or NULL dates give "—" and "Sin movimientos".
            if (DateTime.TryParse(occurredRaw, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var oa))
            {
                occurredAt = oa;
            }

            list.Add(new MoneyVaultMovementRow
            {
                Id = Convert.ToInt64(r.GetValue(0)),
                Type = type,
                TypeLabel = TypeLabel(type),
                Amount = amt,
                AmountLabel = FormatMoney(Math.Abs(amt), cur, compact: true),
                IsPositive = amt >= 0,
                Description = r.IsDBNull(3) ? null : r.GetString(3),
                OccurredLabel = occurredAt?.ToString("dd/MM/yyyy HH:mm") ?? "—",
                RelativeLabel = Relative(occurredAt),
                Currency = cur,
            });
        }

        return list;
    }

    /// <summary>
    /// Prefers the assembled snapshot. Without one, the account balance is 0, the reserved amount
    /// comes from the ledger fallback, free becomes max(0, 0 - reserved) = 0, and the target is the
    /// sum of the targets of active vaults. Completion example: 300,000 reserved against a
    /// 1,200,000 target gives 25%. Every metric label is in COP, whatever the currencies of the
    /// vaults.
    /// </summary>
    private async Task<MoneyVaultMetricsReadModel> BuildMetricsAsync(
        long userId, IReadOnlyList<MoneyVaultCardReadModel> all, CancellationToken ct)
    {
        var snapAgg = await _snapshots.LoadAsync(userId, ct).ConfigureAwait(false);
        var assembled = snapAgg is null ? null : SnapshotAssembler.Assemble(snapAgg);
        var account = assembled?.GrossLiquidity ?? 0m;
        // The ledger fallback query only runs when there is no assembled snapshot.
        var reserved = assembled?.ReservedInVaults
            ?? await ComputeLedgerReservedFallbackAsync(userId, ct).ConfigureAwait(false);
        var free = assembled?.FreeMoney ?? Math.Max(0m, account - reserved);
        var target = assembled is not null && assembled.VaultTarget > 0
            ? assembled.VaultTarget
            : all.Where(v => !v.IsArchived).Sum(v => v.TargetAmount ?? 0m);
        var completion = assembled is not null ? (double)assembled.VaultCompletion : (
            target > 0 ? Math.Min(100, Math.Max(0, (double)(reserved / target * 100m))) : 0d);

        // Over-reserved is the part of the reserved amount beyond the account balance; for
        // example, an account of 1,000,000 with 1,300,000 reserved gives 300,000, and the reserved
        // share is capped at 100%.
        var overReserved = Math.Max(0m, reserved - account);
        var reservedPct = account > 0 ? Math.Min(100, (double)(reserved / account * 100m)) : 0d;
        var activeCount = all.Count(v => !v.IsArchived);
        var archivedCount = all.Count(v => v.IsArchived);

        return new MoneyVaultMetricsReadModel
        {
            AccountBalance = account,
            AccountBalanceLabel = FormatMoney(account, "COP", compact: true),
            Reserved = reserved,
            ReservedLabel = FormatMoney(reserved, "COP", compact: true),
            ReservedPctLabel = reservedPct.ToString("0.#", Es) + "%",
            Free = free,
            FreeLabel = FormatMoney(free, "COP", compact: true),
            Target = target,
            TargetLabel = FormatMoney(target, "COP", compact: true),
            CompletionLabel = completion.ToString("0.#", Es) + "%",
            ActiveCount = activeCount,
            ArchivedCount = archivedCount,
            OverReserved = overReserved,
            OverReservedLabel = FormatMoney(overReserved, "COP"),
            ReservedSharePct = reservedPct,
        };
    }

    /// <summary>
    /// Loads the snapshot again to get the liquidity identity, or computes one from the metrics
    /// with zero for the two other parts. For each vault it recomputes the balance from the ledger
    /// and compares it with the card balance; for example, 1,000,000 in and 250,000 out gives
    /// 750,000, and a stored 700,000 leaves a 50,000 difference that is flagged.
    /// </summary>
    private async Task<MoneyVaultAuditReadModel> BuildAuditAsync(
        SqliteConnection c,
        long userId,
        MoneyVaultMetricsReadModel metrics,
        IReadOnlyList<MoneyVaultCardReadModel> all,
        CancellationToken ct)
    {
        var snapAgg = await _snapshots.LoadAsync(userId, ct).ConfigureAwait(false);
        var assembled = snapAgg is null ? null : SnapshotAssembler.Assemble(snapAgg);
        var identity = assembled?.Identity
            ?? SnapshotIdentity.Compute(metrics.AccountBalance, 0m, metrics.Reserved, 0m);
        var freeSigned = identity.FreeCapitalSigned;
        var committed = identity.CommittedObligations;
        var partsSum = identity.PartsSum;
        var balanced = identity.Balanced;

        var rows = new List<MoneyVaultAuditRow>();
        foreach (var v in all)
        {
            decimal entries = 0m, exits = 0m;
            await using (var q = c.CreateCommand())
            {
                q.CommandText = """
SELECT
    COALESCE(SUM(CASE WHEN amount > 0 THEN amount ELSE 0 END), 0),
    COALESCE(SUM(CASE WHEN amount < 0 THEN ABS(amount) ELSE 0 END), 0)
FROM money_vault_movements WHERE money_vault_id = $id;
""";
                q.Parameters.AddWithValue("$id", v.Id);
                await using var r = await q.ExecuteReaderAsync(ct).ConfigureAwait(false);
                // The aggregate query always returns one row, and COALESCE turns a vault with no
                // movements into 0 entries and 0 exits.
                if (await r.ReadAsync(ct).ConfigureAwait(false))
                {
                    entries = Convert.ToDecimal(r.GetValue(0));
                    exits = Convert.ToDecimal(r.GetValue(1));
                }
            }

            var calc = entries - exits;
            var diff = calc - v.ReservedBalance;
            rows.Add(new MoneyVaultAuditRow
            {
                VaultId = v.Id,
                Name = v.Name,
                Status = v.StatusLabel,
                EntriesLabel = FormatMoney(entries, v.Currency),
                ExitsLabel = FormatMoney(exits, v.Currency),
                CalculatedLabel = FormatMoney(calc, v.Currency),
                StoredLabel = FormatMoney(v.ReservedBalance, v.Currency),
                DiffLabel = FormatMoney(diff, v.Currency),
                HasDiff = Math.Abs(diff) > 0.01m,
            });
        }

        // The summary adds the identity parts in COP and appends a check mark or a cross from the
        // identity's Balanced flag.
        return new MoneyVaultAuditReadModel
        {
            Formula = "Liquidez = Libre(signo) + Fondos + Comprometido + Reservado",
            IdentitySummary = $"Libre {FormatMoney(freeSigned, "COP")} + Fondos {FormatMoney(identity.AssignedCapital, "COP")} + Reservado {FormatMoney(metrics.Reserved, "COP")} + Comprometido {FormatMoney(committed, "COP")} = {FormatMoney(partsSum, "COP")} {(balanced ? "✔" : "✘")}",
            Balanced = balanced,
            Vaults = rows,
        };
    }

    /// <summary>
    /// Rules: the name must be non-blank and at most 120 characters, measured before trimming; the
    /// icon must be in the board's default set; the color must be 7 characters starting with '#';
    /// the percentage may be null, and otherwise must be between 0 and 100.
    /// </summary>
    private static void Validate(MoneyVaultWriteData data)
    {
        if (string.IsNullOrWhiteSpace(data.Name) || data.Name.Length > 120)
        {
            throw new InvalidOperationException("El nombre de la bóveda es obligatorio (máx. 120).");
        }

        if (!MoneyVaultsBoardReadModel.DefaultIcons.Contains(data.Icon))
        {
            throw new InvalidOperationException("Ícono no válido.");
        }

        if (data.Color is not { Length: 7 } || data.Color[0] != '#')
        {
            throw new InvalidOperationException("El color debe ser #RRGGBB.");
        }

        if (data.AutomaticPercentage is < 0 or > 100)
        {
            throw new InvalidOperationException("La asignación automática debe estar entre 0 y 100%.");
        }
    }

    /// <summary>
    /// A missing vault and a vault of another user both give the same "not found" error.
    /// </summary>
    private static async Task EnsureOwnedAsync(SqliteConnection c, long userId, long vaultId, CancellationToken ct)
    {
        await using var q = c.CreateCommand();
        q.CommandText = "SELECT 1 FROM money_vaults WHERE id = $id AND user_id = $u LIMIT 1;";
        q.Parameters.AddWithValue("$id", vaultId);
        q.Parameters.AddWithValue("$u", userId);
        if (await q.ExecuteScalarAsync(ct).ConfigureAwait(false) is null)
        {
            throw new InvalidOperationException("Bóveda no encontrada.");
        }
    }

    /// <summary>
    /// Compares the trimmed name case-insensitively through SQLite lower(), which by default only
    /// folds ASCII letters, so accented letters in different cases count as different names.
    /// </summary>
    private static async Task EnsureUniqueNameAsync(
        SqliteConnection c, long userId, string name, long? ignoreId, CancellationToken ct)
    {
        await using var q = c.CreateCommand();
        q.CommandText = ignoreId is null
            ? "SELECT 1 FROM money_vaults WHERE user_id = $u AND lower(name) = lower($n) LIMIT 1;"
            : "SELECT 1 FROM money_vaults WHERE user_id = $u AND lower(name) = lower($n) AND id != $id LIMIT 1;";
        q.Parameters.AddWithValue("$u", userId);
        q.Parameters.AddWithValue("$n", name.Trim());
        if (ignoreId is not null)
        {
            q.Parameters.AddWithValue("$id", ignoreId.Value);
        }

        if (await q.ExecuteScalarAsync(ct).ConfigureAwait(false) is not null)
        {
            throw new InvalidOperationException("Ya existe una bóveda con ese nombre.");
        }
    }

    /// <summary>
    /// Skipped for non-active vaults, for a null percentage and when fund allocations are in use.
    /// Otherwise the sum over the other active vaults plus the new percentage may exceed 100 by at
    /// most 0.0001; for example, 70 + 30.00005 passes and 70 + 30.01 throws.
    /// </summary>
    private static async Task EnsureAutomaticCapAsync(
        SqliteConnection c, long userId, MoneyVaultWriteData data, long? ignoreId, CancellationToken ct)
    {
        if (!string.Equals(data.Status, "active", StringComparison.OrdinalIgnoreCase)
            || data.AutomaticPercentage is null)
        {
            return;
        }

        if (MoneyVaultWriteRules.UsesFundAllocations(data.FundAllocations))
        {
            return;
        }

        await using var q = c.CreateCommand();
        q.CommandText = ignoreId is null
            ? """
SELECT COALESCE(SUM(automatic_percentage), 0) FROM money_vaults
WHERE user_id = $u AND status = 'active';
"""
            : """
SELECT COALESCE(SUM(automatic_percentage), 0) FROM money_vaults
WHERE user_id = $u AND status = 'active' AND id != $id;
""";
        q.Parameters.AddWithValue("$u", userId);
        if (ignoreId is not null)
        {
            q.Parameters.AddWithValue("$id", ignoreId.Value);
        }

        var sum = Convert.ToDecimal(await q.ExecuteScalarAsync(ct).ConfigureAwait(false) ?? 0m);
        if (sum + data.AutomaticPercentage.Value > 100m + 0.0001m)
        {
            throw new InvalidOperationException("Las asignaciones automáticas activas no pueden superar el 100%.");
        }
    }

    /// <summary>
    /// A fund counts when it is not soft-deleted and its status is anything but "archived"; a NULL
    /// status counts as active.
    /// </summary>
    private async Task<bool> HasCapitalFundsAsync(long userId, CancellationToken ct)
    {
        await using var c = _factory.OpenReadOnly();
        await using var cmd = c.CreateCommand();
        cmd.CommandText = """
SELECT 1 FROM capital_funds
WHERE user_id = $u
  AND deleted_at IS NULL
  AND lower(COALESCE(status, 'active')) != 'archived'
LIMIT 1;
""";
        cmd.Parameters.AddWithValue("$u", userId);
        var found = await cmd.ExecuteScalarAsync(ct).ConfigureAwait(false);
        return found is not null;
    }

    /// <summary>
    /// Used only when no snapshot exists, and opens its own read-only connection.
    /// </summary>
    private async Task<decimal> ComputeLedgerReservedFallbackAsync(long userId, CancellationToken ct)
    {
        await using var c = _factory.OpenReadOnly();
        return await SqliteVaultFundProjection.ComputeUserLedgerReservedInVaultsAsync(c, userId, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Binds the parameters shared by INSERT and UPDATE. The name and description are trimmed, the
    /// currency is trimmed and upper-cased, and null optional values are stored as SQL NULL.
    /// </summary>
    private static void BindWrite(SqliteCommand cmd, long userId, MoneyVaultWriteData data, string now)
    {
        cmd.Parameters.AddWithValue("$u", userId);
        cmd.Parameters.AddWithValue("$n", data.Name.Trim());
        cmd.Parameters.AddWithValue("$d", (object?)data.Description?.Trim() ?? DBNull.Value);
        cmd.Parameters.AddWithValue("$i", data.Icon);
        cmd.Parameters.AddWithValue("$c", data.Color);
        cmd.Parameters.AddWithValue("$t", (object?)data.TargetAmount ?? DBNull.Value);
        cmd.Parameters.AddWithValue("$a", (object?)data.AutomaticPercentage ?? DBNull.Value);
        cmd.Parameters.AddWithValue("$s", data.Status);
        cmd.Parameters.AddWithValue("$p", data.Priority);
        cmd.Parameters.AddWithValue("$o", data.SortOrder);
        cmd.Parameters.AddWithValue("$ccy", data.Currency.Trim().ToUpperInvariant());
        cmd.Parameters.AddWithValue("$now", now);
    }

    /// <summary>
    /// Updates by id alone; MoveSortAsync only passes ids taken from the user's own vault list.
    /// </summary>
    private static async Task SetSortAsync(
        SqliteConnection c, SqliteTransaction tx, long id, int sort, CancellationToken ct)
    {
        await using var u = c.CreateCommand();
        u.Transaction = tx;
        u.CommandText = """
UPDATE money_vaults SET sort_order = $o, updated_at = $now WHERE id = $id;
""";
        u.Parameters.AddWithValue("$o", sort);
        u.Parameters.AddWithValue("$now", DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss"));
        u.Parameters.AddWithValue("$id", id);
        await u.ExecuteNonQueryAsync(ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Unknown movement types show their raw stored value.
    /// </summary>
    private static string TypeLabel(string type) => type switch
    {
        "income_reservation" => "Reserva de ingreso",
        "manual_reservation" => "Reserva manual",
        "release" => "Liberación",
        "adjustment" => "Ajuste",
        _ => type,
    };

    /// <summary>
    /// Picks the largest unit that fits: 90 minutes gives "hace 1 h", 3 days gives "hace 3 d", and
    /// 30 days or more gives a plain date. A time in the future has a negative difference and reads
    /// "hace un momento".
    /// </summary>
    private static string Relative(DateTime? when)
    {
        if (when is null) return "Sin movimientos";
        var diff = DateTime.UtcNow - when.Value.ToUniversalTime();
        if (diff.TotalMinutes < 1) return "hace un momento";
        if (diff.TotalHours < 1) return $"hace {(int)diff.TotalMinutes} min";
        if (diff.TotalDays < 1) return $"hace {(int)diff.TotalHours} h";
        if (diff.TotalDays < 30) return $"hace {(int)diff.TotalDays} d";
        return when.Value.ToString("dd/MM/yyyy");
    }

    /// <summary>
    /// Currencies not in the symbol table, including COP, get "$". In compact mode, amounts of a
    /// million or more in absolute value are shown in millions, so 3,000,000 COP becomes "$3M COP".
    /// Otherwise the amount uses es-CO grouping with 0 or 2 decimals by currency, followed by the
    /// upper-cased code.
    /// </summary>
    private static string FormatMoney(decimal amount, string currency, bool compact = false)
    {
        currency = currency.Trim().ToUpperInvariant();
        var symbol = currency switch
        {
            "EUR" => "€",
            "GBP" => "£",
            "JPY" => "¥",
            "BRL" => "R$",
            "PEN" => "S/",
            _ => "$",
        };

        if (compact && Math.Abs(amount) >= 1_000_000m)
        {
            return symbol + (amount / 1_000_000m).ToString("0.#", Es) + "M " + currency;
        }

        var decimals = ZeroDecimal.Contains(currency) ? 0 : 2;
        return symbol + amount.ToString($"N{decimals}", Es) + " " + currency;
    }
}
