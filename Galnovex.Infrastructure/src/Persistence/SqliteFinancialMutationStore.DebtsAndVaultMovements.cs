/*
 * Writes debt edits, debt payments, expense payment marks and money-vault reserve movements to
 * SQLite. Each public method first calls EngineWriteGate.EnsureInside, then opens a read-write
 * connection from _factory and runs parameterized SQL. A debt payment reads the debt and its
 * linked fund, lets DebtPaymentApplicator compute the new figures, and may link the payment to a
 * capital-fund ledger. It then updates the debt and inserts a capital_movements row, all in one
 * transaction. Marking an expense paid is followed by a financial-state sync in its own
 * transaction, and the two vault-alignment methods share AlignVaultReservesCoreAsync with
 * different descriptions.
 */
using Galnovex.Domain.Finance;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;

namespace Galnovex.Infrastructure.Persistence;

/// <summary>
/// Finance-state mutations. Every call enters <see cref="EngineWriteGate"/> first.
/// </summary>
public sealed partial class SqliteFinancialMutationStore : IFinancialMutationStore
{
    /// <summary>
    /// Overwrites every editable column of one debt by id. Validation runs before any connection is
    /// opened, so a blank creditor or a negative amount fails without touching the database.
    /// </summary>
    public async Task UpdateDebtAsync(
        long debtId,
        DebtWriteData data,
        CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        if (string.IsNullOrWhiteSpace(data.Creditor))
        {
            throw new InvalidOperationException("El acreedor es obligatorio.");
        }

        // Zero is accepted; only a strictly negative principal or remaining balance is rejected.
        if (data.Principal < 0m || data.RemainingBalance < 0m)
        {
            throw new InvalidOperationException("Los montos de la deuda no pueden ser negativos.");
        }

        // UTC time as "yyyy-MM-dd HH:mm:ss" text, bound as $now and written to updated_at.
        var now = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
        // The installment is computed once, before binding, so an explicit value wins over the
        // value derived from the installment count.
        var installment = ResolveInstallment(data);

        await using var c = _factory.OpenReadWrite();
        await SqliteDebtFunding.EnsureSchemaAsync(c, cancellationToken).ConfigureAwait(false);
        await using var cmd = c.CreateCommand();
        cmd.CommandText = """
            UPDATE debts SET
                creditor = $cred,
                principal = $prin,
                remaining_balance = $rem,
                paid_amount = $paid,
                installment = $inst,
                total_installments = $tinst,
                interest_rate = $rate,
                currency = $ccy,
                status = $st,
                priority = $prio,
                notes = $notes,
                start_date = $start,
                next_installment_date = $next,
                due_date = $due,
                capital_fund_id = $fund,
                updated_at = $now
            WHERE id = $id;
            """;
        cmd.Parameters.AddWithValue("$id", debtId);
        // userId is passed as 0 and includeUser is false because this UPDATE has no $u
        // placeholder; $id was bound just above.
        BindDebtParams(cmd, 0, data, installment, now, includeUser: false);

        var updated = await cmd.ExecuteNonQueryAsync(cancellationToken);
        // Zero affected rows means no debt has this id, and that is reported as an error rather
        // than ignored.
        if (updated == 0)
        {
            throw new InvalidOperationException($"Deuda {debtId} no encontrada.");
        }

        _logger.LogInformation(
            "Updated debt {DebtId} creditor={Creditor}",
            debtId, data.Creditor);
    }

    /// <summary>
    /// Applies one payment to a debt owned by userId and returns the resulting debt state and the
    /// id of the new capital movement. The read, the optional fund ledger link, the debt update and
    /// the movement insert share one transaction, committed only at the end. An exception before
    /// the commit leaves the transaction uncommitted when it is disposed.
    /// </summary>
    public async Task<DebtPaymentResult> RegisterDebtPaymentAsync(
        long userId,
        long debtId,
        DebtPaymentWriteData data,
        CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        await using var c = _factory.OpenReadWrite();
        await SqliteDebtFunding.EnsureSchemaAsync(c, cancellationToken).ConfigureAwait(false);
        await using var tx = (SqliteTransaction)await c.BeginTransactionAsync(cancellationToken);

        // Load the debt, its owner and its linked capital fund.
        long? capitalFundId = null;
        string? capitalFundName = null;
        DebtPaymentState state;
        await using (var q = c.CreateCommand())
        {
            q.Transaction = tx;
            // COALESCE turns null amounts into 0, a null status into 'active' and a null currency
            // into 'COP'. The LEFT JOIN keeps debts with no fund; for those, f.name comes back
            // null.
            q.CommandText = """
                SELECT d.user_id, d.creditor,
                       COALESCE(d.principal, 0), COALESCE(d.remaining_balance, 0), COALESCE(d.paid_amount, 0),
                       COALESCE(d.installment, 0), d.total_installments,
                       d.next_installment_date, d.start_date,
                       COALESCE(d.status, 'active'), COALESCE(d.currency, 'COP'),
                       d.capital_fund_id, f.name
                FROM debts d
                LEFT JOIN capital_funds f ON f.id = d.capital_fund_id
                WHERE d.id = $id;
                """;
            q.Parameters.AddWithValue("$id", debtId);
            await using var r = await q.ExecuteReaderAsync(cancellationToken);
            if (!await r.ReadAsync(cancellationToken))
            {
                throw new InvalidOperationException($"Deuda {debtId} no encontrada.");
            }

            // Owner is read now but compared only after the state is built; a mismatch still
            // throws before anything is written.
            var ownerId = Convert.ToInt64(r.GetValue(0));
            if (!r.IsDBNull(11))
            {
                var fundIdInt = Convert.ToInt64(r.GetValue(11));
                // A fund id of zero or less is treated the same as no fund, so capitalFundId stays
                // null.
                if (fundIdInt > 0)
                {
                    capitalFundId = fundIdInt;
                    capitalFundName = r.IsDBNull(12) ? null : r.GetValue(12)?.ToString();
                }
            }

            state = new DebtPaymentState(
                Principal: Convert.ToDecimal(r.GetValue(2)),
                RemainingBalance: Convert.ToDecimal(r.GetValue(3)),
                PaidAmount: Convert.ToDecimal(r.GetValue(4)),
                Installment: Convert.ToDecimal(r.GetValue(5)),
                TotalInstallments: r.IsDBNull(6) ? null : Convert.ToInt32(r.GetValue(6)),
                NextInstallmentDate: ParseDateOnly(r.IsDBNull(7) ? null : r.GetValue(7)?.ToString()),
                StartDate: ParseDateOnly(r.IsDBNull(8) ? null : r.GetValue(8)?.ToString()),
                Status: r.GetValue(9)?.ToString() ?? "active",
                Currency: r.GetValue(10)?.ToString() ?? "COP",
                Creditor: r.GetValue(1)?.ToString() ?? "");
            if (ownerId != userId)
            {
                throw new InvalidOperationException("La deuda no pertenece al usuario.");
            }
        }

        // The applicator works only on the loaded state and the request data. Its result supplies
        // every figure written below: amount applied, remaining before and after, paid total,
        // status, next date and installment numbers.
        var applied = DebtPaymentApplicator.Apply(state, data);
        var now = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
        // The payment keeps only its calendar day and gets a fixed noon time, so a PaidAt of any
        // day is stored as that day followed by " 12:00:00" in occurred_at.
        var paidAt = data.PaidAt.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture) + " 12:00:00";

        // Snake_case names come from the anonymous type's property names. With no linked fund, the
        // fund id and name serialize as JSON null.
        var metadata = System.Text.Json.JsonSerializer.Serialize(new
        {
            installment_numbers = applied.InstallmentNumbers,
            is_partial = applied.IsPartial,
            progress_after = applied.ProgressPercent,
            installments_paid_after = applied.InstallmentsPaidAfter,
            debt_capital_fund_id = capitalFundId,
            debt_capital_fund_name = capitalFundName,
        });

        SqliteDebtPaymentFunding.FundLedgerLink? fundLedger = null;
        // A ledger link is attempted only for a positive fund id. Otherwise fundLedger stays null
        // and the three ledger foreign keys are written as NULL.
        if (capitalFundId is > 0)
        {
            fundLedger = await SqliteDebtPaymentFunding.TryCreateLedgerLinkAsync(
                c,
                tx,
                userId,
                capitalFundId.Value,
                applied.AmountApplied,
                state.Creditor,
                data.Notes,
                paidAt,
                cancellationToken).ConfigureAwait(false);
        }

        // Only the columns a payment changes are rewritten; principal, installment and the other
        // debt fields are left as stored.
        await using (var q = c.CreateCommand())
        {
            q.Transaction = tx;
            q.CommandText = """
                UPDATE debts SET
                    remaining_balance = $rem,
                    paid_amount = $paid,
                    status = $st,
                    next_installment_date = $next,
                    updated_at = $now
                WHERE id = $id;
                """;
            q.Parameters.AddWithValue("$rem", applied.RemainingAfter);
            q.Parameters.AddWithValue("$paid", applied.PaidAfter);
            q.Parameters.AddWithValue("$st", applied.StatusAfter);
            // A null next installment date clears the column rather than keeping the old date.
            q.Parameters.AddWithValue(
                "$next",
                applied.NextInstallmentDateAfter is null
                    ? DBNull.Value
                    : applied.NextInstallmentDateAfter.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture));
            q.Parameters.AddWithValue("$now", now);
            q.Parameters.AddWithValue("$id", debtId);
            await q.ExecuteNonQueryAsync(cancellationToken);
        }

        await using (var q = c.CreateCommand())
        {
            q.Transaction = tx;
            // The insert and last_insert_rowid() run in one command, so ExecuteScalarAsync returns
            // the id of the row just inserted.
            q.CommandText = """
                INSERT INTO capital_movements (
                    user_id, capital_distribution_id, capital_distribution_item_id, capital_utility_id,
                    movement_type, amount, target_type, target_id,
                    balance_before, balance_after, description, metadata,
                    occurred_at, created_at, updated_at
                ) VALUES (
                    $u, $dist, $item, $util,
                    $type, $amt, $tt, $tid,
                    $bb, $ba, $desc, $meta,
                    $occ, $now, $now
                );
                SELECT last_insert_rowid();
                """;
            q.Parameters.AddWithValue("$u", userId);
            // Each ledger id is bound only when a link exists and that id is set; otherwise NULL.
            q.Parameters.AddWithValue("$dist", fundLedger?.DistributionId is { } dId ? dId : DBNull.Value);
            q.Parameters.AddWithValue("$item", fundLedger?.ItemId is { } iId ? iId : DBNull.Value);
            q.Parameters.AddWithValue("$util", fundLedger?.UtilityId is { } uId ? uId : DBNull.Value);
            q.Parameters.AddWithValue("$type", "debt_payment");
            q.Parameters.AddWithValue("$amt", applied.AmountApplied);
            // A fixed target type string paired with the debt id as target_id identifies the debt
            // this movement belongs to.
            q.Parameters.AddWithValue("$tt", "App\\Models\\Debt");
            q.Parameters.AddWithValue("$tid", debtId);
            // balance_before and balance_after record the debt's remaining balance around this
            // payment, not a fund balance.
            q.Parameters.AddWithValue("$bb", applied.RemainingBefore);
            q.Parameters.AddWithValue("$ba", applied.RemainingAfter);
            q.Parameters.AddWithValue("$desc", applied.Description);
            q.Parameters.AddWithValue("$meta", metadata);
            q.Parameters.AddWithValue("$occ", paidAt);
            q.Parameters.AddWithValue("$now", now);

            var scalar = await q.ExecuteScalarAsync(cancellationToken);
            var movementId = Convert.ToInt64(scalar);
            // The commit follows the movement-id read; logging and the result are produced only
            // after the commit succeeds.
            await tx.CommitAsync(cancellationToken);

            _logger.LogInformation(
                "Debt payment {MovementId} debt={DebtId} amount={Amount} remaining={Remaining} progress={Progress}",
                movementId, debtId, applied.AmountApplied, applied.RemainingAfter, applied.ProgressPercent);

            return new DebtPaymentResult(
                MovementId: movementId,
                DebtId: debtId,
                AmountApplied: applied.AmountApplied,
                RemainingBalance: applied.RemainingAfter,
                PaidAmount: applied.PaidAfter,
                ProgressPercent: applied.ProgressPercent,
                InstallmentsPaid: applied.InstallmentsPaidAfter,
                InstallmentsTotal: applied.InstallmentsTotal,
                InstallmentsLeft: applied.InstallmentsLeft,
                Status: applied.StatusAfter,
                NextInstallmentDate: applied.NextInstallmentDateAfter,
                IsPartial: applied.IsPartial,
                InstallmentNumbers: applied.InstallmentNumbers);
        }
    }

    /// <summary>
    /// Turns stored date text into a DateOnly. Trimmed text of at least ten characters is parsed
    /// from its first ten first, so "yyyy-MM-dd HH:mm:ss" yields just the date. Failing that, the
    /// whole raw string is tried. Blank or unparseable text gives null.
    /// </summary>
    private static DateOnly? ParseDateOnly(string? raw)
    {
        if (string.IsNullOrWhiteSpace(raw))
        {
            return null;
        }

        var span = raw.AsSpan().Trim();
        if (span.Length >= 10 && DateOnly.TryParse(span[..10], System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var date))
        {
            return date;
        }

        return DateOnly.TryParse(raw, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out date)
            ? date
            : null;
    }

    /// <summary>
    /// Picks the installment amount. A positive explicit Installment is used as is; otherwise the
    /// remaining balance is split evenly over TotalInstallments, or 0 when neither is usable.
    /// </summary>
    private static decimal ResolveInstallment(DebtWriteData data)
    {
        if (data.Installment > 0m)
        {
            return data.Installment;
        }

        if (data.TotalInstallments is > 0)
        {
            // Example: Installment 0, RemainingBalance 1000 and TotalInstallments 12 give 1000 /
            // 12 = 83.333…, rounded to 83.33. The pattern above guarantees a divisor greater than
            // zero.
            return Math.Round(data.RemainingBalance / data.TotalInstallments.Value, 2);
        }

        return 0m;
    }

    /// <summary>
    /// Binds the shared debt columns with normalization. The creditor is trimmed. Currency defaults
    /// to "COP", status to "active" and priority to "medium"; status and priority are lowercased.
    /// Blank notes, absent dates and a fund id of zero or less become NULL. The caller must have
    /// validated Creditor, since it is trimmed without a null check.
    /// </summary>
    private static void BindDebtParams(SqliteCommand cmd, long userId, DebtWriteData data, decimal installment, string now, bool includeUser = true)
    {
        if (includeUser)
        {
            cmd.Parameters.AddWithValue("$u", userId);
        }

        cmd.Parameters.AddWithValue("$cred", data.Creditor.Trim());
        cmd.Parameters.AddWithValue("$prin", data.Principal);
        cmd.Parameters.AddWithValue("$rem", data.RemainingBalance);
        cmd.Parameters.AddWithValue("$paid", data.PaidAmount);
        cmd.Parameters.AddWithValue("$inst", installment);
        cmd.Parameters.AddWithValue("$tinst", (object?)data.TotalInstallments ?? DBNull.Value);
        cmd.Parameters.AddWithValue("$rate", data.InterestRate);
        cmd.Parameters.AddWithValue("$ccy", string.IsNullOrWhiteSpace(data.Currency) ? "COP" : data.Currency.Trim());
        cmd.Parameters.AddWithValue("$st", string.IsNullOrWhiteSpace(data.Status) ? "active" : data.Status.Trim().ToLowerInvariant());
        cmd.Parameters.AddWithValue("$prio", string.IsNullOrWhiteSpace(data.Priority) ? "medium" : data.Priority.Trim().ToLowerInvariant());
        cmd.Parameters.AddWithValue("$notes", string.IsNullOrWhiteSpace(data.Notes) ? DBNull.Value : data.Notes.Trim());
        // Dates are stored as "yyyy-MM-dd" text, the same form ParseDateOnly reads back.
        cmd.Parameters.AddWithValue("$start", (object?)data.StartDate?.ToString("yyyy-MM-dd") ?? DBNull.Value);
        cmd.Parameters.AddWithValue("$next", (object?)data.NextInstallmentDate?.ToString("yyyy-MM-dd") ?? DBNull.Value);
        cmd.Parameters.AddWithValue("$due", (object?)data.DueDate?.ToString("yyyy-MM-dd") ?? DBNull.Value);
        cmd.Parameters.AddWithValue("$fund", data.CapitalFundId is > 0 ? data.CapitalFundId : DBNull.Value);
        cmd.Parameters.AddWithValue("$now", now);
    }

    /// <summary>
    /// Sets an expense to paid and then resynchronizes the owner's financial state. With no paidAt
    /// the current UTC time is used. paid_at receives the full timestamp and spent_at the day of
    /// that same instant.
    /// </summary>
    public async Task MarkExpensePaidAsync(
        long expenseId,
        DateTimeOffset? paidAt,
        CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        var when = paidAt ?? DateTimeOffset.UtcNow;
        var paidStamp = when.UtcDateTime.ToString("yyyy-MM-dd HH:mm:ss");
        var spent = when.UtcDateTime.ToString("yyyy-MM-dd");
        var now = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");

        await using var c = _factory.OpenReadWrite();

        long userId;
        await using (var q = c.CreateCommand())
        {
            q.CommandText = "SELECT user_id, payment_status FROM expenses WHERE id = $id;";
            q.Parameters.AddWithValue("$id", expenseId);
            await using var r = await q.ExecuteReaderAsync(cancellationToken);
            if (!await r.ReadAsync(cancellationToken))
            {
                throw new InvalidOperationException($"Gasto {expenseId} no encontrado.");
            }

            userId = Convert.ToInt64(r.GetValue(0));
            var current = Convert.ToString(r.GetValue(1));
            // Expenses already paid, templates and cancelled ones (either spelling) return early.
            // Nothing is updated, synced or logged, so repeating the call is harmless.
            if (current is "paid" or "template" or "cancelled" or "canceled")
            {
                return;
            }
        }

        // This update runs on the connection without a transaction; the sync below runs afterwards
        // in its own transaction.
        await using (var q = c.CreateCommand())
        {
            q.CommandText = """
                UPDATE expenses SET
                    payment_status = 'paid',
                    paid_at = $paid,
                    spent_at = $spent,
                    updated_at = $now
                WHERE id = $id;
                """;
            q.Parameters.AddWithValue("$id", expenseId);
            q.Parameters.AddWithValue("$paid", paidStamp);
            q.Parameters.AddWithValue("$spent", spent);
            q.Parameters.AddWithValue("$now", now);
            await q.ExecuteNonQueryAsync(cancellationToken);
        }

        await using var tx = (SqliteTransaction)await c.BeginTransactionAsync(cancellationToken);
        // userId comes from the expense row, so the owner's state is synced. The description names
        // the expense id.
        await SyncFinancialStateCoreAsync(
            c,
            tx,
            userId,
            $"Sincronización tras pago de gasto #{expenseId}",
            cancellationToken);
        await tx.CommitAsync(cancellationToken);

        _logger.LogInformation(
            "Marked expense {ExpenseId} paid at {PaidAt}",
            expenseId, paidStamp);
    }

    /// <summary>
    /// Adds a reservation to a vault or releases part of one, stored as a signed row in
    /// money_vault_movements. A vault's reserved amount is the sum of its rows. A release is
    /// clamped to what the vault holds. A reservation must fit within the owner's free money, or it
    /// throws.
    /// </summary>
    public async Task RecordVaultMovementAsync(
        long vaultId,
        VaultMovementKind kind,
        decimal amount,
        string? description,
        CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        if (amount <= 0m)
        {
            throw new InvalidOperationException("El monto del movimiento de bóveda debe ser mayor que cero.");
        }

        var isRelease = kind == VaultMovementKind.Release;
        var type = isRelease ? "release" : "manual_reservation";
        // Reservations are stored positive and releases negative, which keeps the SUM used below
        // equal to the amount currently reserved.
        var signed = isRelease ? -Math.Abs(amount) : Math.Abs(amount);
        var now = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
        var label = string.IsNullOrWhiteSpace(description)
            ? isRelease ? "Liberación manual" : "Reserva manual"
            : description;

        await using var c = _factory.OpenReadWrite();

        string currency;
        decimal reserved;
        {
            await using var q = c.CreateCommand();
            // Total reserved before applying the requested amount.
            q.CommandText = """
                SELECT v.currency,
                       COALESCE((SELECT SUM(m.amount) FROM money_vault_movements m WHERE m.money_vault_id = v.id), 0)
                FROM money_vaults v WHERE v.id = $id;
                """;
            q.Parameters.AddWithValue("$id", vaultId);
            await using var r = await q.ExecuteReaderAsync(cancellationToken);
            if (!await r.ReadAsync(cancellationToken))
            {
                throw new InvalidOperationException($"Bóveda {vaultId} no encontrada.");
            }

            // A NULL vault currency falls back to "COP", and that currency is copied onto the new
            // movement row.
            currency = r.IsDBNull(0) ? "COP" : r.GetString(0) ?? "COP";
            reserved = Convert.ToDecimal(r.GetValue(1));
        }

        if (isRelease)
        {
            // A release can never drive the vault below zero. Example: reserved 50 and a request
            // of 80 give allowed 50, stored as -50. With reserved 0 or negative, allowed is 0 and
            // the call throws.
            var allowed = Math.Min(Math.Abs(amount), Math.Max(0m, reserved));
            if (allowed <= 0.001m)
            {
                throw new InvalidOperationException("No hay saldo reservado suficiente para liberar.");
            }

            signed = -allowed;
        }
        else
        {
            // Fetch userId for the liquidity-headroom check.
            long userId;
            {
                await using var qu = c.CreateCommand();
                qu.CommandText = "SELECT user_id FROM money_vaults WHERE id = $id;";
                qu.Parameters.AddWithValue("$id", vaultId);
                var uv = await qu.ExecuteScalarAsync(cancellationToken);
                // The vault was found above, so this lookup returns the vault's owner.
                userId = Convert.ToInt64(uv);
            }

            var incomeSum = await ScalarDecAsync(
                c,
                null,
                "SELECT COALESCE(SUM(amount), 0) FROM incomes WHERE user_id = $u;",
                userId,
                cancellationToken);
            var paidExp = await ScalarDecAsync(
                c,
                null,
                """
                SELECT COALESCE(SUM(amount), 0) FROM expenses
                WHERE user_id = $u AND payment_status = 'paid';
                """,
                userId,
                cancellationToken);
            var reservedSum = await ScalarDecAsync(
                c,
                null,
                """
                SELECT COALESCE(SUM(m.amount), 0)
                FROM money_vault_movements m
                INNER JOIN money_vaults v ON v.id = m.money_vault_id
                WHERE v.user_id = $u;
                """,
                userId,
                cancellationToken);
            // Free money is all incomes minus paid expenses minus the reservations across every
            // vault of the user, floored at 0 and rounded by SnapshotIdentity.Round2. Example:
            // 1000 − 600 − 300 = 100. A request of 100.0005 passes the 0.001 tolerance; 100.01
            // fails.
            var grossAvailable = Math.Max(0m, incomeSum - paidExp - reservedSum);
            var gross = SnapshotIdentity.Round2(grossAvailable);
            if (amount - gross > 0.001m)
            {
                throw new InvalidOperationException(
                    $"No hay dinero libre suficiente para reservar. Libre: {gross:0.##}.");
            }
        }

        // income_id is always NULL for these manual rows, and occurred_at uses the same now stamp
        // as created_at and updated_at.
        await using (var cmd = c.CreateCommand())
        {
            cmd.CommandText = """
                INSERT INTO money_vault_movements (
                    money_vault_id, income_id, type, amount, description,
                    occurred_at, currency, created_at, updated_at
                ) VALUES ($v, NULL, $t, $a, $d, $now, $ccy, $now, $now);
                """;
            cmd.Parameters.AddWithValue("$v", vaultId);
            cmd.Parameters.AddWithValue("$t", type);
            cmd.Parameters.AddWithValue("$a", signed);
            cmd.Parameters.AddWithValue("$d", label);
            cmd.Parameters.AddWithValue("$ccy", currency);
            cmd.Parameters.AddWithValue("$now", now);
            await cmd.ExecuteNonQueryAsync(cancellationToken);
        }
    }

    /// <summary>
    /// Runs the shared reserve-alignment routine for one user inside a single transaction, tagged
    /// with the automatic-release description. The transaction is committed only if the routine
    /// returns normally.
    /// </summary>
    public async Task AlignVaultReservesAsync(
        long userId,
        CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        await using var c = _factory.OpenReadWrite();
        await using var tx = (SqliteTransaction)await c.BeginTransactionAsync(cancellationToken);
        await AlignVaultReservesCoreAsync(
            c,
            tx,
            userId,
            "Liberación automática: reservas superaban la liquidez",
            cancellationToken);
        await tx.CommitAsync(cancellationToken);
    }

    /// <summary>
    /// Same routine and transaction pattern as AlignVaultReservesAsync. Only the description passed
    /// to AlignVaultReservesCoreAsync differs, marking this as a rebuild.
    /// </summary>
    public async Task RebuildVaultReservesAsync(
        long userId,
        CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        await using var c = _factory.OpenReadWrite();
        await using var tx = (SqliteTransaction)await c.BeginTransactionAsync(cancellationToken);
        await AlignVaultReservesCoreAsync(
            c,
            tx,
            userId,
            "Reconstrucción: alinear reservas con liquidez",
            cancellationToken);
        await tx.CommitAsync(cancellationToken);
    }
}
