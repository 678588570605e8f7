/*
 * Stores expenses and debts in SQLite and reads how much of a capital utility is still
 * undistributed. Every write method first calls EngineWriteGate.EnsureInside, validates its input,
 * fills defaults (status "paid", nature "one_time", currency "COP") and writes the row on its own
 * read-write connection. When an expense is paid after the write, the financial state is
 * resynchronised through SyncFinancialStateCoreAsync inside a transaction on that same connection.
 * Project expense totals move by a signed delta: up when a paid expense is registered, down when a
 * paid one is deleted. Expense writes ensure the funding schema first, and debt writes ensure the
 * debt schema first.
 */
using Galnovex.Domain.Finance;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;

namespace Galnovex.Infrastructure.Persistence;

public sealed partial class SqliteFinancialMutationStore : IFinancialMutationStore
{
    // ══════════════════════════════════════════════════════════════════════
    // UTILIDADES — LECTURA
    // ══════════════════════════════════════════════════════════════════════

    public async Task<decimal> GetUtilityRawPendingAsync(
        long userId, long utilityId, CancellationToken cancellationToken = default)
    {
        // Opens a read-only connection, because this method only reads one capital_utilities row.
        await using var c = _factory.OpenReadOnly();
        await using var q = c.CreateCommand();
        q.CommandText = """
SELECT user_id,
       COALESCE(net_utility, 0),
       COALESCE(distributed_amount, 0)
FROM capital_utilities WHERE id = $id;
""";
        q.Parameters.AddWithValue("$id", utilityId);
        await using var r = await q.ExecuteReaderAsync(cancellationToken);
        // A missing row throws instead of returning zero, so callers cannot mistake an unknown id
        // for an empty balance.
        if (!await r.ReadAsync(cancellationToken))
            throw new InvalidOperationException($"Utilidad {utilityId} no encontrada.");
        // The row must belong to the caller. A utility owned by another user throws rather than
        // leaking its figures.
        if (Convert.ToInt64(r.GetValue(0)) != userId)
            throw new InvalidOperationException("La utilidad no pertenece al usuario.");
        // The COALESCE in the query turns NULL net or distributed values into 0, so both
        // conversions always get a number.
        var net = Convert.ToDecimal(r.GetValue(1));
        var dist = Convert.ToDecimal(r.GetValue(2));
        // Pending is net minus distributed, floored at zero before SnapshotIdentity.Round2.
        // Example: net 1000 and distributed 1200.50 gives -200.50, which is floored to 0. Net 1000
        // and distributed 400 gives 600.
        return SnapshotIdentity.Round2(Math.Max(0m, net - dist));
    }

    // ══════════════════════════════════════════════════════════════════════
    // GASTOS — ESCRITURA
    // ══════════════════════════════════════════════════════════════════════

    public async Task<long> RegisterExpenseAsync(
        long userId, ExpenseWriteData data, CancellationToken cancellationToken = default)
    {
        // The gate check runs before any validation or database work, so a call from outside the
        // gate leaves no trace.
        EngineWriteGate.EnsureInside();
        SqliteExpenseFunding.Validate(data);
        // This runs after SqliteExpenseFunding.Validate. A zero or negative amount is rejected
        // even when the funding data passes.
        if (data.Amount <= 0m)
            throw new InvalidOperationException("El monto del gasto debe ser mayor que cero.");

        // A blank status means "paid". Status is trimmed and lowercased so the later `== "paid"`
        // checks match input such as " Paid ".
        var status = string.IsNullOrWhiteSpace(data.PaymentStatus)
            ? "paid" : data.PaymentStatus.Trim().ToLowerInvariant();
        // Nature is trimmed but keeps its case, so only the exact text "recurring" sets
        // is_recurring without the IsRecurring flag.
        var nature = string.IsNullOrWhiteSpace(data.Nature)
            ? "one_time" : data.Nature.Trim();
        // A blank category falls back to the nature, so category is never empty in the row.
        var category = !string.IsNullOrWhiteSpace(data.Category)
            ? data.Category.Trim() : nature;
        // The created and updated timestamps are UTC text to the second. The spent date keeps only
        // the day.
        var now = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
        var spent = data.SpentAt.ToString("yyyy-MM-dd");
        // paid_at is filled only for paid expenses. A pending expense gets NULL here.
        string? paidAt = status == "paid" ? now : null;

        await using var c = _factory.OpenReadWrite();
        // The funding schema is ensured on this connection before any expense statement runs on
        // it.
        await SqliteExpenseFunding.EnsureSchemaAsync(c, cancellationToken).ConfigureAwait(false);

        // The target project is checked before the INSERT. If the check throws, no row is written.
        await EnsureProjectOpenForNewRecordAsync(c, null, data.ProjectId, cancellationToken).ConfigureAwait(false);
        await using var cmd = c.CreateCommand();
        // The INSERT and last_insert_rowid() run as one command on the same connection, so the
        // scalar returned is the id of the new row.
        cmd.CommandText = """
INSERT INTO expenses (
    user_id, category, amount, description, spent_at, is_recurring,
    nature, payment_status, commits_liquidity, paid_at, currency,
    frequency, recurrence_starts_at, recurrence_ends_at, recurrence_status,
    category_group, subcategory, project_id, payment_method_id,
    financial_origin_id, capital_fund_id, money_vault_id, goal_id,
    priority, notes, attachment_path,
    created_at, updated_at
) VALUES (
    $u, $cat, $amt, $desc, $spent, $isrec,
    $nat, $ps, $cl, $paid, $ccy,
    $freq, $rstart, $rend, $rstatus,
    $catgroup, $subcat, $proj, $pm,
    $fo, $fund, $vault, $goal,
    $prio, $notes, $att,
    $now, $now
);
SELECT last_insert_rowid();
""";
        cmd.Parameters.AddWithValue("$u", userId);
        cmd.Parameters.AddWithValue("$cat", category);
        cmd.Parameters.AddWithValue("$amt", data.Amount);
        cmd.Parameters.AddWithValue("$desc", data.Description ?? "");
        cmd.Parameters.AddWithValue("$spent", spent);
        // The row is marked recurring when either the flag is set or the nature is "recurring".
        cmd.Parameters.AddWithValue("$isrec", data.IsRecurring || nature == "recurring" ? 1 : 0);
        cmd.Parameters.AddWithValue("$nat", nature);
        cmd.Parameters.AddWithValue("$ps", status);
        // A null CommitsLiquidity counts as true. Only an explicit false stores 0.
        cmd.Parameters.AddWithValue("$cl", data.CommitsLiquidity != false ? 1 : 0);
        cmd.Parameters.AddWithValue("$paid", (object?)paidAt ?? DBNull.Value);
        // The currency defaults to "COP" when blank. A non-blank value is stored untrimmed.
        cmd.Parameters.AddWithValue("$ccy", string.IsNullOrWhiteSpace(data.Currency) ? "COP" : data.Currency);
        cmd.Parameters.AddWithValue("$freq", (object?)data.Frequency ?? DBNull.Value);
        cmd.Parameters.AddWithValue("$rstart", (object?)data.RecurrenceStartsAt?.ToString("yyyy-MM-dd") ?? DBNull.Value);
        cmd.Parameters.AddWithValue("$rend", (object?)data.RecurrenceEndsAt?.ToString("yyyy-MM-dd") ?? DBNull.Value);
        cmd.Parameters.AddWithValue("$rstatus", (object?)data.RecurrenceStatus ?? DBNull.Value);
        cmd.Parameters.AddWithValue("$catgroup", (object?)data.CategoryGroup ?? DBNull.Value);
        cmd.Parameters.AddWithValue("$subcat", (object?)data.Subcategory ?? DBNull.Value);
        cmd.Parameters.AddWithValue("$proj", (object?)data.ProjectId ?? DBNull.Value);
        cmd.Parameters.AddWithValue("$pm", (object?)data.PaymentMethodId ?? DBNull.Value);
        // Ids of zero or below are stored as NULL, so a 0 or negative id never links the expense
        // to an origin, fund, vault or goal.
        cmd.Parameters.AddWithValue("$fo", data.FinancialOriginId is > 0 ? data.FinancialOriginId : DBNull.Value);
        cmd.Parameters.AddWithValue("$fund", data.CapitalFundId is > 0 ? data.CapitalFundId : DBNull.Value);
        cmd.Parameters.AddWithValue("$vault", data.MoneyVaultId is > 0 ? data.MoneyVaultId : DBNull.Value);
        cmd.Parameters.AddWithValue("$goal", data.GoalId is > 0 ? data.GoalId : DBNull.Value);
        cmd.Parameters.AddWithValue("$prio", (object?)data.Priority ?? DBNull.Value);
        cmd.Parameters.AddWithValue("$notes", (object?)data.Notes ?? DBNull.Value);
        cmd.Parameters.AddWithValue("$att", (object?)data.AttachmentPath ?? DBNull.Value);
        cmd.Parameters.AddWithValue("$now", now);
        // The scalar is the row id from the trailing SELECT, converted to long.
        var id = Convert.ToInt64(await cmd.ExecuteScalarAsync(cancellationToken));
        _logger.LogInformation("Registered expense {ExpenseId} status={Status} amount={Amount}",
            id, status, data.Amount);
        // Only a paid expense with a positive project id raises that project's expense total.
        // Pending expenses do not count toward it.
        if (data.ProjectId is > 0 && status == "paid")
            await ApplyProjectExpenseDeltaAsync(c, data.ProjectId!.Value, data.Amount, cancellationToken)
                .ConfigureAwait(false);

        if (status == "paid")
        {
            // The expense row is already written at this point. This transaction covers only the
            // vault withdrawal and the resync, and both must succeed before CommitAsync.
            var tx = (SqliteTransaction)await c.BeginTransactionAsync(cancellationToken);
            try
            {
                // A vault is charged only when a positive vault id is given. The new expense id is
                // passed in with the amount and spent date.
                if (data.MoneyVaultId is > 0)
                    await SqliteExpenseFunding.ApplyVaultWithdrawalAsync(
                        c, tx, userId, id, data.MoneyVaultId.Value,
                        data.Amount, data.SpentAt, cancellationToken).ConfigureAwait(false);
                // The resync runs after the withdrawal in the same transaction, so the state it
                // computes already includes that withdrawal.
                await SyncFinancialStateCoreAsync(
                    c, tx, userId,
                    $"Sincronización tras registrar gasto #{id}",
                    cancellationToken);
                // If anything above throws, CommitAsync is skipped and the finally block disposes
                // the uncommitted transaction.
                await tx.CommitAsync(cancellationToken);
            }
            finally { await tx.DisposeAsync(); }
        }
        return id;
    }

    public async Task UpdateExpenseAsync(
        long expenseId, ExpenseWriteData data, CancellationToken cancellationToken = default)
    {
        // Uses the same gate, validation and positive-amount rule as RegisterExpenseAsync, so an
        // update cannot store what a register would refuse.
        EngineWriteGate.EnsureInside();
        SqliteExpenseFunding.Validate(data);
        if (data.Amount <= 0m)
            throw new InvalidOperationException("El monto del gasto debe ser mayor que cero.");

        // The status and nature defaults match registration, so a blank status on update also
        // makes the expense paid.
        var status = string.IsNullOrWhiteSpace(data.PaymentStatus)
            ? "paid" : data.PaymentStatus.Trim().ToLowerInvariant();
        var nature = string.IsNullOrWhiteSpace(data.Nature)
            ? "one_time" : data.Nature.Trim();
        var now = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");

        await using var c = _factory.OpenReadWrite();
        await SqliteExpenseFunding.EnsureSchemaAsync(c, cancellationToken).ConfigureAwait(false);

        // The owner is read before the UPDATE because the resync needs the user id, which the
        // caller does not supply.
        long userId;
        // Recurso completo (campos + estado de pago) en un UPDATE único
        await using (var q = c.CreateCommand())
        {
            // A missing expense throws here, before any column is changed.
            q.CommandText = "SELECT user_id FROM expenses WHERE id = $id;";
            q.Parameters.AddWithValue("$id", expenseId);
            var all = await q.ExecuteScalarAsync(cancellationToken);
            if (all is null or DBNull)
                throw new InvalidOperationException($"Gasto {expenseId} no encontrado.");
            userId = Convert.ToInt64(all);
        }
        await using var cmd = c.CreateCommand();
        // paid_at keeps its first value. COALESCE fills it only when it is empty, and a non-paid
        // status leaves it unchanged. Example: paid on day 1, set to pending, then paid again on
        // day 5 still keeps day 1.
        cmd.CommandText = """
UPDATE expenses SET
    amount = $amt,
    description = $desc,
    spent_at = $spent,
    nature = $nat,
    category = $cat,
    category_group = $catgroup,
    subcategory = $subcat,
    payment_status = $ps,
    commits_liquidity = $cl,
    currency = $ccy,
    project_id = $proj,
    financial_origin_id = $fo,
    capital_fund_id = $fund,
    money_vault_id = $vault,
    goal_id = $goal,
    payment_method_id = $pm,
    priority = $prio,
    notes = $notes,
    attachment_path = $att,
    is_recurring = $isrec,
    frequency = $freq,
    recurrence_starts_at = $rstart,
    recurrence_ends_at = $rend,
    recurrence_status = $rstatus,
    paid_at = CASE WHEN $ps = 'paid' THEN COALESCE(paid_at, $now) ELSE paid_at END,
    updated_at = $now
WHERE id = $id;
""";
        cmd.Parameters.AddWithValue("$id", expenseId);
        cmd.Parameters.AddWithValue("$amt", data.Amount);
        cmd.Parameters.AddWithValue("$desc", data.Description ?? "");
        cmd.Parameters.AddWithValue("$spent", data.SpentAt.ToString("yyyy-MM-dd"));
        cmd.Parameters.AddWithValue("$nat", nature);
        // Unlike registration, update trims optional text fields and stores blank ones as NULL.
        // The category falls back to the nature.
        cmd.Parameters.AddWithValue("$cat", string.IsNullOrWhiteSpace(data.Category) ? nature : data.Category.Trim());
        cmd.Parameters.AddWithValue("$catgroup", string.IsNullOrWhiteSpace(data.CategoryGroup) ? DBNull.Value : data.CategoryGroup.Trim());
        cmd.Parameters.AddWithValue("$subcat", string.IsNullOrWhiteSpace(data.Subcategory) ? DBNull.Value : data.Subcategory.Trim());
        cmd.Parameters.AddWithValue("$ps", status);
        cmd.Parameters.AddWithValue("$cl", data.CommitsLiquidity != false ? 1 : 0);
        cmd.Parameters.AddWithValue("$ccy", string.IsNullOrWhiteSpace(data.Currency) ? "COP" : data.Currency);
        // For update, only null or exactly 0 becomes NULL. Any other id, including a negative one,
        // is written as given.
        cmd.Parameters.AddWithValue("$proj", data.ProjectId is null or 0 ? DBNull.Value : data.ProjectId);
        cmd.Parameters.AddWithValue("$fo", data.FinancialOriginId is null or 0 ? DBNull.Value : data.FinancialOriginId);
        cmd.Parameters.AddWithValue("$fund", data.CapitalFundId is null or 0 ? DBNull.Value : data.CapitalFundId);
        cmd.Parameters.AddWithValue("$vault", data.MoneyVaultId is null or 0 ? DBNull.Value : data.MoneyVaultId);
        cmd.Parameters.AddWithValue("$goal", data.GoalId is null or 0 ? DBNull.Value : data.GoalId);
        cmd.Parameters.AddWithValue("$pm", data.PaymentMethodId is null or 0 ? DBNull.Value : data.PaymentMethodId);
        cmd.Parameters.AddWithValue("$prio", string.IsNullOrWhiteSpace(data.Priority) ? DBNull.Value : data.Priority.Trim());
        cmd.Parameters.AddWithValue("$notes", string.IsNullOrWhiteSpace(data.Notes) ? DBNull.Value : data.Notes.Trim());
        cmd.Parameters.AddWithValue("$att", string.IsNullOrWhiteSpace(data.AttachmentPath) ? DBNull.Value : data.AttachmentPath.Trim());
        // The recurring rule is the same as in registration: the flag or the nature "recurring".
        cmd.Parameters.AddWithValue("$isrec", data.IsRecurring || nature == "recurring" ? 1 : 0);
        cmd.Parameters.AddWithValue("$freq", string.IsNullOrWhiteSpace(data.Frequency) ? DBNull.Value : data.Frequency.Trim());
        cmd.Parameters.AddWithValue("$rstart", data.RecurrenceStartsAt is { } debStart ? debStart.ToString("yyyy-MM-dd") : DBNull.Value);
        cmd.Parameters.AddWithValue("$rend", data.RecurrenceEndsAt is { } debEnd ? debEnd.ToString("yyyy-MM-dd") : DBNull.Value);
        cmd.Parameters.AddWithValue("$rstatus", string.IsNullOrWhiteSpace(data.RecurrenceStatus) ? DBNull.Value : data.RecurrenceStatus.Trim());
        cmd.Parameters.AddWithValue("$now", now);
        // Zero affected rows means the expense disappeared after the owner lookup, and this is
        // reported as not found.
        if (await cmd.ExecuteNonQueryAsync(cancellationToken) == 0)
            throw new InvalidOperationException($"Gasto {expenseId} no encontrado.");
        // Un gasto guardado pagado es fuente de capital → el mismo
        // sync que crear/eliminar.
        if (status == "paid")
        {
            // The resync runs only when the saved status is paid, in a transaction committed after
            // SyncFinancialStateCoreAsync returns.
            var tx = (SqliteTransaction)await c.BeginTransactionAsync(cancellationToken);
            try
            {
                await SyncFinancialStateCoreAsync(
                    c, tx, userId,
                    $"Sincronización tras actualizar gasto #{expenseId}",
                    cancellationToken);
                await tx.CommitAsync(cancellationToken);
            }
            finally { await tx.DisposeAsync(); }
        }
    }

    public async Task DeleteExpenseAsync(long expenseId, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        await using var c = _factory.OpenReadWrite();
        // The read, the unlinking of child rows, the delete and the resync share one transaction.
        // A throw before CommitAsync leaves the expense in place.
        var tx = (SqliteTransaction)await c.BeginTransactionAsync(cancellationToken);
        try
        {
            long userId;
            string paymentStatus;
            long? projectId;
            decimal amount;
            await using (var q = c.CreateCommand())
            {
                q.Transaction = tx;
                // Status, project and amount are read before the delete because the reversal and
                // the resync need them after the row is gone.
                q.CommandText = "SELECT user_id, payment_status, project_id, COALESCE(amount, 0) FROM expenses WHERE id = $id;";
                q.Parameters.AddWithValue("$id", expenseId);
                await using var r = await q.ExecuteReaderAsync(cancellationToken);
                if (!await r.ReadAsync(cancellationToken))
                    throw new InvalidOperationException($"Gasto {expenseId} no encontrado.");
                userId = Convert.ToInt64(r.GetValue(0));
                paymentStatus = Convert.ToString(r.GetValue(1)) ?? "";
                // A NULL project_id stays null, so the project reversal below is skipped for
                // unlinked expenses.
                projectId = r.IsDBNull(2) ? null : Convert.ToInt64(r.GetValue(2));
                amount = Convert.ToDecimal(r.GetValue(3));
            }
            await using (var q = c.CreateCommand())
            {
                q.Transaction = tx;
                // Child rows that point to this expense through parent_id are detached first, so
                // they remain as standalone expenses and do not reference a deleted id.
                q.CommandText = "UPDATE expenses SET parent_id = NULL WHERE parent_id = $id;";
                q.Parameters.AddWithValue("$id", expenseId);
                await q.ExecuteNonQueryAsync(cancellationToken);
            }
            await using (var q = c.CreateCommand())
            {
                q.Transaction = tx;
                q.CommandText = "DELETE FROM expenses WHERE id = $id;";
                q.Parameters.AddWithValue("$id", expenseId);
                // Zero deleted rows throws inside the try block, and the transaction is disposed
                // without committing.
                if (await q.ExecuteNonQueryAsync(cancellationToken) == 0)
                    throw new InvalidOperationException($"Gasto {expenseId} no encontrado.");
            }
            // Stored status is compared ignoring case, since older rows may not be lowercased the
            // way new writes are. Only a paid expense had fed the financial state and its project's
            // expense total, so only its removal takes it off that total and triggers a resync.
            if (string.Equals(paymentStatus, "paid", StringComparison.OrdinalIgnoreCase))
            {
                // The project total goes down by the stored amount. Example: a paid 150 expense on
                // project 7 applies -150 to project 7.
                if (projectId is > 0)
                    await ApplyProjectExpenseDeltaAsync(c, projectId.Value, -amount, cancellationToken)
                        .ConfigureAwait(false);
                // The resync runs inside the delete transaction, so the recomputed state no longer
                // includes the removed expense.
                await SyncFinancialStateCoreAsync(
                    c, tx, userId,
                    $"Sincronización tras eliminar gasto #{expenseId}",
                    cancellationToken);
            }
            // The log entry is written only after a successful commit.
            await tx.CommitAsync(cancellationToken);
            _logger.LogInformation("Deleted expense {ExpenseId}", expenseId);
        }
        finally { await tx.DisposeAsync(); }
    }

    // ══════════════════════════════════════════════════════════════════════
    // DEUDAS — ESCRITURA
    // ══════════════════════════════════════════════════════════════════════

    public async Task<long> RegisterDebtAsync(
        long userId, DebtWriteData data, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        // A blank creditor is rejected before any connection is opened.
        if (string.IsNullOrWhiteSpace(data.Creditor))
            throw new InvalidOperationException("El acreedor es obligatorio.");
        // Negative principal or balance is rejected. Zero is allowed for both.
        if (data.Principal < 0m || data.RemainingBalance < 0m)
            throw new InvalidOperationException("Los montos de la deuda no pueden ser negativos.");

        var now = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
        // The installment comes from ResolveInstallment and is passed to the binder with the other
        // values.
        var installment = ResolveInstallment(data);

        await using var c = _factory.OpenReadWrite();
        // The debt schema is ensured on this connection before the INSERT runs.
        await SqliteDebtFunding.EnsureSchemaAsync(c, cancellationToken).ConfigureAwait(false);

        await using var cmd = c.CreateCommand();
        cmd.CommandText = """
INSERT INTO debts (
    user_id, creditor, principal, remaining_balance, paid_amount,
    installment, total_installments, interest_rate, currency,
    status, priority, notes,
    start_date, next_installment_date, due_date, capital_fund_id,
    created_at, updated_at
) VALUES (
    $u, $cred, $prin, $rem, $paid,
    $inst, $tinst, $rate, $ccy,
    $st, $prio, $notes,
    $start, $next, $due, $fund,
    $now, $now
);
SELECT last_insert_rowid();
""";
        // BindDebtParams fills every parameter named in the INSERT, including the shared $now
        // timestamp for both created_at and updated_at.
        BindDebtParams(cmd, userId, data, installment, now, true);
        // As with expenses, the trailing SELECT returns the new debt's row id.
        var id = Convert.ToInt64(await cmd.ExecuteScalarAsync(cancellationToken));
        _logger.LogInformation("Registered debt {DebtId} creditor={Creditor} principal={Principal}",
            id, data.Creditor, data.Principal);
        return id;
    }
}
