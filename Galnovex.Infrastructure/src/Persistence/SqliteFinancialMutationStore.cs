/*
 * Writes incomes and the records derived from them to SQLite: the income row, a linked
 * capital_utilities record, per-vault reservation movements, and a follow-up financial state sync.
 * Each public method calls EngineWriteGate.EnsureInside first and then opens its own read-write
 * connection from the factory. All of them except RemoveIncomeUtilityAsync do their work inside
 * one transaction. The private core methods take that open connection and transaction, so
 * register, update and delete can chain them and commit once; if a step throws, the uncommitted
 * transaction is disposed and its writes are rolled back. Register and update write the income
 * row, then the utility, then the reservations, then the state sync, and commit last; register
 * skips the reservations when none are given.
 */
using System.Data.Common;
using Galnovex.Application.Abstractions;
using Galnovex.Domain.Finance;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;

namespace Galnovex.Infrastructure.Persistence;

public sealed partial class SqliteFinancialMutationStore : IFinancialMutationStore
{
    /// <summary>
    /// Source of read-write SQLite connections. Each public method opens its own connection through
    /// OpenReadWrite and disposes it when the call ends.
    /// </summary>
    private readonly SqliteConnectionFactory _factory;
    private readonly IAppDataPaths _paths;
    private readonly ILogger<SqliteFinancialMutationStore> _logger;

    public SqliteFinancialMutationStore(SqliteConnectionFactory factory, IAppDataPaths paths, ILogger<SqliteFinancialMutationStore> logger)
    {
        _factory = factory;
        _paths = paths;
        _logger = logger;
    }

    /// <summary>
    /// Checks the amount and the source before opening a connection, so an amount of zero or less,
    /// or a source id of 0 or less, throws without touching the database. Returns the new incomes
    /// row id, which the utility, reservation and sync steps all key on.
    /// </summary>
    public async Task<long> RegisterIncomeAsync(long userId, IncomeWriteData data, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        if (data.Amount <= 0)
            throw new InvalidOperationException("El monto del ingreso debe ser mayor que cero.");
        if (data.IncomeSourceId <= 0)
            throw new InvalidOperationException("Selecciona una fuente de ingreso.");

        await using var c = _factory.OpenReadWrite();
        await using var tx = c.BeginTransaction();
        // The source check runs inside the transaction before the insert. It gets null as the
        // current source because no row exists yet.
        await EnsureIncomeSourceOpenForNewRecordAsync(c, tx, data.IncomeSourceId, null, cancellationToken)
            .ConfigureAwait(false);
        // created_at and updated_at use UTC with seconds, while received_at keeps only the date
        // part of the caller's value.
        var now = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
        var receivedAt = data.ReceivedAt.ToString("yyyy-MM-dd");
        await using var cmd = c.CreateCommand();
        cmd.Transaction = tx;
        // The trailing SELECT in the batch returns the rowid that the INSERT just created on this
        // connection, so ExecuteScalarAsync yields the new income id.
        cmd.CommandText = @"INSERT INTO incomes (
    user_id, income_source_id, amount, description, received_at,
    is_recurring, currency, payment_method_id, financial_origin_id,
    created_at, updated_at
) VALUES (
    $uid, $src, $amt, $desc, $recv,
    $rec, $ccy, $pm, $fo,
    $now, $now
);
SELECT last_insert_rowid();";
        cmd.Parameters.AddWithValue("$uid", userId);
        cmd.Parameters.AddWithValue("$src", data.IncomeSourceId);
        cmd.Parameters.AddWithValue("$amt", data.Amount);
        cmd.Parameters.AddWithValue("$desc", data.Description ?? "");
        cmd.Parameters.AddWithValue("$recv", receivedAt);
        // A null IsRecurring counts as recurring: null and true store 1, and only false stores 0.
        cmd.Parameters.AddWithValue("$rec", data.IsRecurring != false ? 1 : 0);
        // A null, empty or whitespace currency falls back to COP. Any other value is stored as
        // given, without trimming or case change.
        cmd.Parameters.AddWithValue("$ccy", string.IsNullOrWhiteSpace(data.Currency) ? "COP" : data.Currency);
        // Zero is treated like null here, so an unset id of 0 stores SQL NULL instead of a
        // reference to row 0.
        cmd.Parameters.AddWithValue("$pm", data.PaymentMethodId is null or 0 ? DBNull.Value : data.PaymentMethodId.Value);
        cmd.Parameters.AddWithValue("$fo", data.FinancialOriginId is null or 0 ? DBNull.Value : data.FinancialOriginId.Value);
        cmd.Parameters.AddWithValue("$now", now);

        var incomeId = Convert.ToInt64(await cmd.ExecuteScalarAsync(cancellationToken));
        // The utility step reads back the row just inserted, so it must run after the INSERT and
        // inside the same transaction.
        await RegisterIncomeUtilityCoreAsync(c, tx, incomeId, cancellationToken);
        // Reservations are written only when at least one percentage is given. A null or empty map
        // leaves a new income with no reservation movements.
        if (data.VaultPercentages is { Count: > 0 })
            await SyncVaultReservationsCoreAsync(c, tx, userId, incomeId, data.Amount, data.VaultPercentages, cancellationToken);

        // The state sync runs after every derived row exists and before the commit, so its changes
        // share the same rollback.
        await SyncFinancialStateCoreAsync(c, tx, userId, $"Sincronización tras registrar ingreso #{incomeId}", cancellationToken);
        await tx.CommitAsync(cancellationToken);
        _logger.LogInformation("Registered income {IncomeId} for user {UserId} amount={Amount}", incomeId, userId, data.Amount);
        return incomeId;
    }

    /// <summary>
    /// Rewrites every editable column of an existing income and rebuilds its derived rows. The
    /// amount and source rules are the same as for registration.
    /// </summary>
    public async Task UpdateIncomeAsync(long incomeId, IncomeWriteData data, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        if (data.Amount <= 0)
            throw new InvalidOperationException("El monto del ingreso debe ser mayor que cero.");
        if (data.IncomeSourceId <= 0)
            throw new InvalidOperationException("Selecciona una fuente de ingreso.");

        await using var c = _factory.OpenReadWrite();
        await using var tx = (SqliteTransaction)await c.BeginTransactionAsync(cancellationToken);
        long userId;
        long currentSourceId = 0;
        await using (var q = c.CreateCommand())
        {
            q.Transaction = tx;
            // Reads the owner and the current source inside the transaction, so an unknown id
            // throws before any write. A NULL source reads as 0.
            q.CommandText = "SELECT user_id, COALESCE(income_source_id,0) FROM incomes WHERE id = $id;";
            q.Parameters.AddWithValue("$id", incomeId);
            await using var reader = await q.ExecuteReaderAsync(cancellationToken);
            if (!await reader.ReadAsync(cancellationToken))
                throw new InvalidOperationException($"Ingreso {incomeId} no encontrado.");
            userId = Convert.ToInt64(reader.GetValue(0));
            currentSourceId = Convert.ToInt64(reader.GetValue(1));
        }

        // Passes both the requested source id and the current one to the check. Passing the
        // current one is the only difference from the registration call.
        await EnsureIncomeSourceOpenForNewRecordAsync(c, tx, data.IncomeSourceId, currentSourceId, cancellationToken)
            .ConfigureAwait(false);

        var now = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
        var receivedAt = data.ReceivedAt.ToString("yyyy-MM-dd");
        await using (var q = c.CreateCommand())
        {
            q.Transaction = tx;
            // The WHERE clause targets a row whose existence was already confirmed earlier in this
            // transaction.
            q.CommandText = @"UPDATE incomes SET
    income_source_id = $src,
    amount = $amt,
    description = $desc,
    received_at = $recv,
    is_recurring = $rec,
    currency = $ccy,
    payment_method_id = $pm,
    financial_origin_id = $fo,
    updated_at = $now
WHERE id = $id;";
            q.Parameters.AddWithValue("$id", incomeId);
            q.Parameters.AddWithValue("$src", data.IncomeSourceId);
            q.Parameters.AddWithValue("$amt", data.Amount);
            q.Parameters.AddWithValue("$desc", data.Description ?? "");
            q.Parameters.AddWithValue("$recv", receivedAt);
            q.Parameters.AddWithValue("$rec", data.IsRecurring != false ? 1 : 0);
            q.Parameters.AddWithValue("$ccy", string.IsNullOrWhiteSpace(data.Currency) ? "COP" : data.Currency);
            q.Parameters.AddWithValue("$pm", data.PaymentMethodId is null or 0 ? DBNull.Value : data.PaymentMethodId.Value);
            q.Parameters.AddWithValue("$fo", data.FinancialOriginId is null or 0 ? DBNull.Value : data.FinancialOriginId.Value);
            q.Parameters.AddWithValue("$now", now);
            await q.ExecuteNonQueryAsync(cancellationToken);
        }

        // Re-running the utility step updates the latest existing utility to the new amount and
        // keeps what was already distributed.
        await RegisterIncomeUtilityCoreAsync(c, tx, incomeId, cancellationToken);
        // Unlike registration, reservations always resync here. A null map becomes an empty one,
        // which deletes the income's earlier reservation movements and inserts none.
        await SyncVaultReservationsCoreAsync(c, tx, userId, incomeId, data.Amount, data.VaultPercentages ?? new Dictionary<long, decimal>(), cancellationToken);
        await SyncFinancialStateCoreAsync(c, tx, userId, $"Sincronización tras actualizar ingreso #{incomeId}", cancellationToken);
        await tx.CommitAsync(cancellationToken);
        _logger.LogInformation("Updated income {IncomeId} amount={Amount}", incomeId, data.Amount);
    }

    /// <summary>
    /// Removes an income along with its capital assignments and every vault movement linked to it,
    /// then resyncs the financial state, all in one transaction.
    /// </summary>
    public async Task DeleteIncomeAsync(long incomeId, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        await using var c = _factory.OpenReadWrite();
        await using var tx = (SqliteTransaction)await c.BeginTransactionAsync(cancellationToken);
        long userId;
        await using (var q = c.CreateCommand())
        {
            q.Transaction = tx;
            // The owner is read first because the reversal and the sync both need it, and a
            // missing row throws before anything is deleted.
            q.CommandText = "SELECT user_id FROM incomes WHERE id = $id;";
            q.Parameters.AddWithValue("$id", incomeId);
            var uidObj = await q.ExecuteScalarAsync(cancellationToken);
            if (uidObj is null or DBNull)
                throw new InvalidOperationException($"Ingreso {incomeId} no encontrado.");
            userId = Convert.ToInt64(uidObj);
        }

        // Assignment reversal runs while the income row still exists, before its movements and the
        // row itself are removed.
        await ReverseIncomeCapitalAssignmentsCoreAsync(c, tx, userId, incomeId, cancellationToken);

        await using (var q = c.CreateCommand())
        {
            q.Transaction = tx;
            // Removes every movement linked to this income, not only those of type
            // income_reservation.
            q.CommandText = "DELETE FROM money_vault_movements WHERE income_id = $id;";
            q.Parameters.AddWithValue("$id", incomeId);
            await q.ExecuteNonQueryAsync(cancellationToken);
        }

        await using (var q = c.CreateCommand())
        {
            q.Transaction = tx;
            q.CommandText = "DELETE FROM incomes WHERE id = $id;";
            q.Parameters.AddWithValue("$id", incomeId);
            await q.ExecuteNonQueryAsync(cancellationToken);
        }

        await SyncFinancialStateCoreAsync(c, tx, userId, $"Sincronización tras eliminar ingreso #{incomeId}", cancellationToken);
        await tx.CommitAsync(cancellationToken);
        _logger.LogInformation("Deleted income {IncomeId}", incomeId);
    }

    /// <summary>
    /// Rebuilds one income's utility in its own transaction. It does not run the financial state
    /// sync.
    /// </summary>
    public async Task RegisterIncomeUtilityAsync(long incomeId, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        await using var c = _factory.OpenReadWrite();
        await using var tx = c.BeginTransaction();
        await RegisterIncomeUtilityCoreAsync(c, tx, incomeId, cancellationToken);
        await tx.CommitAsync(cancellationToken);
    }

    public async Task RemoveIncomeUtilityAsync(long incomeId, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        await using var c = _factory.OpenReadWrite();
        await using var cmd = c.CreateCommand();
        // Removes only utilities with 0.009 or less distributed, so a utility that has already had
        // money distributed stays in place.
        cmd.CommandText = """
            DELETE FROM capital_utilities
            WHERE sourceable_type LIKE '%Income'
              AND sourceable_id = $id
              AND COALESCE(distributed_amount,0) <= 0.009;
            """;
        cmd.Parameters.AddWithValue("$id", incomeId);
        await cmd.ExecuteNonQueryAsync(cancellationToken);
    }

    /// <summary>
    /// Rebuilds reservations from the stored income amount, not from a value passed in by the
    /// caller, so they match what is persisted. An empty map clears them, and no state sync runs
    /// afterward.
    /// </summary>
    public async Task SyncIncomeVaultReservationsAsync(
        long incomeId,
        IReadOnlyDictionary<long, decimal> percentages,
        CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        await using var c = _factory.OpenReadWrite();
        await using var tx = c.BeginTransaction();
        decimal amount;
        long userId;
        await using (var q = c.CreateCommand())
        {
            q.Transaction = tx;
            q.CommandText = "SELECT user_id, amount FROM incomes WHERE id = $id;";
            q.Parameters.AddWithValue("$id", incomeId);
            await using var r = await q.ExecuteReaderAsync(cancellationToken);
            if (!await r.ReadAsync(cancellationToken))
                throw new InvalidOperationException($"Income {incomeId} not found.");
            userId = Convert.ToInt64(r.GetValue(0));
            amount = Convert.ToDecimal(r.GetValue(1));
        }

        await SyncVaultReservationsCoreAsync(c, tx, userId, incomeId, amount, percentages, cancellationToken);
        await tx.CommitAsync(cancellationToken);
    }

    /// <summary>
    /// Keeps a capital_utilities row in step with an income. It drops undistributed rows when the
    /// amount is not positive, updates the newest matching row if one exists, and otherwise inserts
    /// a fresh pending row. It reads the income itself, so callers pass only the id.
    /// </summary>
    private static async Task RegisterIncomeUtilityCoreAsync(SqliteConnection c, SqliteTransaction tx, long incomeId, CancellationToken ct)
    {
        long userId; decimal amount; string description = ""; string? receivedAt; string currency = "COP"; string sourceName = "Sin fuente";
        await using (var q = c.CreateCommand())
        {
            q.Transaction = tx;
            // The LEFT JOIN keeps incomes whose source row is missing; their label falls back to
            // 'Sin fuente'.
            q.CommandText = """
                SELECT i.user_id, i.amount, COALESCE(i.description,''), i.received_at, COALESCE(i.currency,'COP'),
                       COALESCE(s.name, 'Sin fuente')
                FROM incomes i
                LEFT JOIN income_sources s ON s.id = i.income_source_id
                WHERE i.id = $id;
                """;
            q.Parameters.AddWithValue("$id", incomeId);
            await using var r = await q.ExecuteReaderAsync(ct);
            if (!await r.ReadAsync(ct))
                throw new InvalidOperationException($"Income {incomeId} not found for utility.");
            userId = Convert.ToInt64(r.GetValue(0));
            amount = Convert.ToDecimal(r.GetValue(1));
            description = r.GetValue(2)?.ToString() ?? "";
            receivedAt = r.GetValue(3)?.ToString();
            currency = r.GetValue(4)?.ToString() ?? "COP";
            sourceName = r.GetValue(5)?.ToString() ?? "Sin fuente";
        }

        // A stored amount of zero or less leaves nothing to distribute. Utilities with 0.009 or
        // less distributed are deleted and nothing is written back.
        if (amount <= 0)
        {
            await using var dq = c.CreateCommand();
            dq.Transaction = tx;
            dq.CommandText = """
                DELETE FROM capital_utilities
                WHERE sourceable_type LIKE '%Income' AND sourceable_id = $id
                  AND COALESCE(distributed_amount,0) <= 0.009;
                """;
            dq.Parameters.AddWithValue("$id", incomeId);
            await dq.ExecuteNonQueryAsync(ct);
            return;
        }

        // For example, source 'Nómina' with description 'Marzo' gives 'Nómina · Marzo', and a
        // blank description gives just 'Nómina'.
        var origin = string.IsNullOrWhiteSpace(description) ? sourceName : $"{sourceName} · {description}";
        var now = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
        // When the income has no received date, occurred_at falls back to the current UTC
        // timestamp.
        var occurred = string.IsNullOrWhiteSpace(receivedAt) ? now : receivedAt;

        long? existingId = null;
        decimal existingDistributed = 0;
        await using (var existing = c.CreateCommand())
        {
            existing.Transaction = tx;
            // When several rows match the same user and income, only the newest one (highest id)
            // is reused.
            existing.CommandText = """
                SELECT id, COALESCE(distributed_amount, 0)
                FROM capital_utilities
                WHERE user_id = $uid
                  AND sourceable_type LIKE '%Income%'
                  AND sourceable_id = $sid
                ORDER BY id DESC
                LIMIT 1;
                """;
            existing.Parameters.AddWithValue("$uid", userId);
            existing.Parameters.AddWithValue("$sid", incomeId);
            await using var reader = await existing.ExecuteReaderAsync(ct);
            if (await reader.ReadAsync(ct))
            {
                existingId = Convert.ToInt64(reader.GetValue(0));
                existingDistributed = Convert.ToDecimal(reader.GetValue(1));
            }
        }

        if (existingId is { } utilityId)
        {
            await using var ledger = c.CreateCommand();
            ledger.Transaction = tx;
            // Sums total_utility over every distribution recorded against this utility; with no
            // distributions the sum is 0.
            ledger.CommandText = """
                SELECT COALESCE(SUM(total_utility), 0) FROM capital_distributions
                WHERE capital_utility_id = $id;
                """;
            ledger.Parameters.AddWithValue("$id", utilityId);
            var ledgerScalar = await ledger.ExecuteScalarAsync(ct);
            var ledgerAssigned = Convert.ToDecimal(ledgerScalar ?? 0m);

            // Distributed takes the larger of the stored figure and the ledger sum, and pending
            // never drops below zero. For example, amount 500 with stored 120 and ledger 150 gives
            // distributed 150 and pending 350. Cutting the amount to 100 then gives pending 0,
            // with distributed still 150.
            var distributed = SnapshotIdentity.Round2(Math.Max(existingDistributed, ledgerAssigned));
            var pending = SnapshotIdentity.Round2(Math.Max(0m, amount - distributed));
            // The status is worked out from the settled pending and distributed values together
            // with the amount.
            var status = ResolveUtilityStatus(pending, distributed, amount);

            await using var q = c.CreateCommand();
            q.Transaction = tx;
            // Gross and net are both set to the income amount; costs_amount is left as it is on
            // update.
            q.CommandText = """
                UPDATE capital_utilities SET
                    origin_label = $origin,
                    gross_amount = $amt,
                    net_utility = $amt,
                    distributed_amount = $d,
                    pending_amount = $p,
                    status = $s,
                    notes = $notes,
                    occurred_at = $occurred,
                    currency = $ccy,
                    updated_at = $now
                WHERE id = $id;
                """;
            q.Parameters.AddWithValue("$origin", origin);
            q.Parameters.AddWithValue("$amt", amount);
            q.Parameters.AddWithValue("$d", distributed);
            q.Parameters.AddWithValue("$p", pending);
            q.Parameters.AddWithValue("$s", status);
            q.Parameters.AddWithValue("$notes", description);
            q.Parameters.AddWithValue("$occurred", occurred);
            q.Parameters.AddWithValue("$ccy", currency);
            q.Parameters.AddWithValue("$now", now);
            q.Parameters.AddWithValue("$id", utilityId);
            await q.ExecuteNonQueryAsync(ct);
            return;
        }

        // Clears leftover undistributed rows for this income before inserting the new one.
        await using (var drop = c.CreateCommand())
        {
            drop.Transaction = tx;
            drop.CommandText = """
                DELETE FROM capital_utilities
                WHERE sourceable_type LIKE '%Income' AND sourceable_id = $id
                  AND COALESCE(distributed_amount,0) <= 0.009;
                """;
            drop.Parameters.AddWithValue("$id", incomeId);
            await drop.ExecuteNonQueryAsync(ct);
        }

        await using var insert = c.CreateCommand();
        insert.Transaction = tx;
        // A new utility starts fully pending: zero costs and zero distributed, net and pending
        // both equal to the amount, and source kind 'other'.
        insert.CommandText = """
            INSERT INTO capital_utilities (
                user_id, source_kind, sourceable_type, sourceable_id, origin_label,
                gross_amount, costs_amount, net_utility, distributed_amount, pending_amount,
                status, notes, occurred_at, currency, created_at, updated_at
            ) VALUES (
                $uid, 'other', 'App\\Models\\Income', $sid, $origin,
                $amt, 0, $amt, 0, $amt,
                'pending', $notes, $occurred, $ccy, $now, $now
            );
            """;
        insert.Parameters.AddWithValue("$uid", userId);
        insert.Parameters.AddWithValue("$sid", incomeId);
        insert.Parameters.AddWithValue("$origin", origin);
        insert.Parameters.AddWithValue("$amt", amount);
        insert.Parameters.AddWithValue("$notes", description);
        insert.Parameters.AddWithValue("$occurred", occurred);
        insert.Parameters.AddWithValue("$ccy", currency);
        insert.Parameters.AddWithValue("$now", now);
        await insert.ExecuteNonQueryAsync(ct);
    }

    /// <summary>
    /// Replaces an income's reservation movements with one per qualifying vault percentage, then
    /// realigns the user's vault reserves. Because it deletes before inserting, repeated calls with
    /// the same map leave the same rows.
    /// </summary>
    private static async Task SyncVaultReservationsCoreAsync(
        SqliteConnection c,
        SqliteTransaction tx,
        long userId,
        long incomeId,
        decimal incomeAmount,
        IReadOnlyDictionary<long, decimal> percentages,
        CancellationToken ct)
    {
        // Removes only movements of type income_reservation; other movement types for this income
        // stay.
        await using (var del = c.CreateCommand())
        {
            del.Transaction = tx;
            del.CommandText = """
                DELETE FROM money_vault_movements
                WHERE income_id = $id
                  AND type = 'income_reservation';
                """;
            del.Parameters.AddWithValue("$id", incomeId);
            await del.ExecuteNonQueryAsync(ct);
        }

        string currency = "COP";
        await using (var qc = c.CreateCommand())
        {
            qc.Transaction = tx;
            // Takes the currency from the stored income, trimmed and upper-cased. A null, non-text
            // or blank value keeps COP.
            qc.CommandText = "SELECT currency FROM incomes WHERE id = $id LIMIT 1;";
            qc.Parameters.AddWithValue("$id", incomeId);
            if (await qc.ExecuteScalarAsync(ct) is string cur && !string.IsNullOrWhiteSpace(cur))
                currency = cur.Trim().ToUpperInvariant();
        }

        var now = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
        foreach (var (vaultId, pct) in percentages)
        {
            // Percentages of 0.009 or less and vault ids of 0 or less are skipped without error.
            if (pct <= 0.009m || vaultId <= 0)
                continue;

            await using (var own = c.CreateCommand())
            {
                own.Transaction = tx;
                // A vault qualifies only if it belongs to the income's user and its status is
                // 'active' or NULL. Any other entry is skipped without error.
                own.CommandText = """
                    SELECT 1 FROM money_vaults
                    WHERE id = $vid AND user_id = $uid
                      AND (status IS NULL OR status = 'active')
                    LIMIT 1;
                    """;
                own.Parameters.AddWithValue("$vid", vaultId);
                own.Parameters.AddWithValue("$uid", userId);
                if (await own.ExecuteScalarAsync(ct) is null)
                    continue;
            }

            // The amount is the percentage of the income, rounded to 2 places by Math.Round's
            // default round-half-to-even rule. For example, 1,250,000 at 12.5 gives 156,250.00,
            // while 1.00 at 0.5 gives 0.005, which rounds to 0.00 and is skipped on the next line.
            var amt = Math.Round(incomeAmount * pct / 100m, 2);
            if (amt <= 0) continue;

            await using var q = c.CreateCommand();
            q.Transaction = tx;
            q.CommandText = """
                INSERT INTO money_vault_movements (
                    money_vault_id, income_id, type, amount, description,
                    occurred_at, currency, created_at, updated_at
                ) VALUES (
                    $vid, $iid, 'income_reservation', $amt, $desc,
                    $now, $ccy, $now, $now
                );
                """;
            q.Parameters.AddWithValue("$vid", vaultId);
            q.Parameters.AddWithValue("$iid", incomeId);
            q.Parameters.AddWithValue("$amt", amt);
            // The 0.## format drops trailing zeros, so 10 shows as 10% and 12.5 as 12.5%.
            q.Parameters.AddWithValue("$desc", $"Reserva automática {pct:0.##}%");
            q.Parameters.AddWithValue("$ccy", currency);
            q.Parameters.AddWithValue("$now", now);
            await q.ExecuteNonQueryAsync(ct);
        }

        // Reserve alignment runs once, after every movement for this income is in place.
        await AlignVaultReservesCoreAsync(c, tx, userId, $"Ajuste post-reserva de ingreso #{incomeId}", ct);
    }
}
