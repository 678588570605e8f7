/*
 * Records and edits payments received on a user's project in SQLite, and keeps a linked income row
 * and the project timeline in step with them. Registering a payment validates the input, checks
 * that the project belongs to the user, and can first insert a matching income whose id goes on
 * the payment row. It then writes a timeline event that points back to the payment, all inside one
 * transaction. Updating a payment rewrites its row and, when a linked income exists and the type
 * counts as paid, also rewrites that income, recomputes its utility and resynchronises financial
 * state. Private helpers normalise payment types, check project and income-source status, validate
 * and bind project fields, and create upsert indexes.
 */
using Galnovex.Application.Localization;
using UiStrings = Galnovex.Application.Localization.UiStrings;
using Galnovex.Application.Projects;
using Galnovex.Application.ReadModels;
using Galnovex.Domain;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;
using System.Data.Common;
namespace Galnovex.Infrastructure.Persistence;
using Galnovex.Domain.Finance;

public sealed partial class SqliteFinancialMutationStore : IFinancialMutationStore
{
    /// <summary>
    /// Icon keys compared without regard to case, so "Wallet" and "wallet" both match.
    /// </summary>
    private static readonly HashSet<string> AllowedFundIcons =
        new(StringComparer.OrdinalIgnoreCase)
        {
            "wallet", "landmark", "briefcase", "trending-up", "coins", "percent", "laptop",
            "building-2", "piggy-bank", "gem", "plane", "car", "home", "shield", "target", "chart-no-axes-column"
        };

    /// <summary>
    /// Asset category keys, also matched without regard to case.
    /// </summary>
    private static readonly HashSet<string> ValidAssetLegacyKeys =
        new(StringComparer.OrdinalIgnoreCase)
        {
            "business", "stocks", "bank", "cash", "real_estate", "vehicle", "crypto", "etf",
            "equipment", "other"
        };

    /// <summary>
    /// Inserts up to three rows in a fixed order (income, payment, timeline event), so each later
    /// row can store the id of the one before it, and returns the new payment id.
    /// </summary>
    public async Task<long> RegisterProjectPaymentAsync(
        long userId,
        ProjectPaymentWriteData data,
        CancellationToken cancellationToken = default)
    {
        // The gate check runs before any validation or connection work.
        Galnovex.Domain.Finance.EngineWriteGate.EnsureInside();

        // Both checks run before a connection is opened, so bad input costs no database round
        // trip.
        if (data.ProjectId <= 0) throw new InvalidOperationException("Proyecto inválido.");
        if (data.Amount <= 0) throw new InvalidOperationException("El monto del pago debe ser mayor que cero.");

        // The type is normalised first because both the default concept label and the income-sync
        // decision depend on the normalised value.
        var type = NormalizeProjectPaymentType(data.Type);
        var concept = string.IsNullOrWhiteSpace(data.Concept)
            ? ProjectPaymentTypeLabel(type)
            : data.Concept.Trim();
        // A blank currency starts as "COP" but is replaced below by the project's own currency
        // once the project row is read.
        var currency = string.IsNullOrWhiteSpace(data.Currency) ? "COP" : data.Currency.Trim();
        // created_at and updated_at get UTC time to the second, while paid_at keeps only the date
        // part of PaidAt.
        var now = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
        var paidAt = data.PaidAt.ToString("yyyy-MM-dd");

        // If anything throws before CommitAsync, the transaction is never committed, and disposing
        // it rolls back the income, payment and event inserts together.
        await using var c = _factory.OpenReadWrite();
        await using var tx = (SqliteTransaction)await c.BeginTransactionAsync(cancellationToken);

        string projectName;
        await using (var q = c.CreateCommand())
        {
            q.Transaction = tx;
            // The user_id filter means another user's project reads as "not found" rather than
            // accepting the payment.
            q.CommandText = "SELECT COALESCE(name,''), COALESCE(currency,'COP') FROM projects WHERE id = $id AND user_id = $u;";
            q.Parameters.AddWithValue("$id", data.ProjectId);
            q.Parameters.AddWithValue("$u", userId);

            await using var r = await q.ExecuteReaderAsync(cancellationToken);
            if (!await r.ReadAsync(cancellationToken))
            {
                throw new InvalidOperationException("Proyecto no encontrado.");
            }

            projectName = r.GetString(0);
            // The project currency is used only when the caller gave none. An explicit currency is
            // kept even if it differs from the project's.
            if (string.IsNullOrWhiteSpace(data.Currency))
            {
                currency = r.IsDBNull(1) ? "COP" : r.GetString(1);
            }
        }

        long? incomeId = null;

        // An income is created only when the caller asks for it and the type is advance, partial
        // or final. Retention and discount payments never produce an income.
        var syncIncome = data.SyncIncome
                         && ProjectPaymentAffectsPaid(type)
                         && data.Amount > 0;

        if (syncIncome)
        {
            // Resolves the income source tied to this project by its name, inside the same
            // transaction so a rollback also undoes any source it creates.
            var sourceId = await EnsureProjectIncomeSourceAsync(c, tx, userId, projectName, cancellationToken)
                .ConfigureAwait(false);

            await using var iq = c.CreateCommand();
            iq.Transaction = tx;
            // Running last_insert_rowid() in the same command returns the id of the income just
            // inserted on this connection.
            iq.CommandText = @"INSERT INTO incomes (
    user_id, income_source_id, amount, description, received_at,
    is_recurring, currency, payment_method_id, financial_origin_id,
    source, created_at, updated_at
) VALUES (
    $uid, $src, $amt, $desc, $recv,
    0, $ccy, $pm, $fo,
    $source, $now, $now
);
SELECT last_insert_rowid();";

            iq.Parameters.AddWithValue("$uid", userId);
            iq.Parameters.AddWithValue("$src", sourceId);
            iq.Parameters.AddWithValue("$amt", data.Amount);
            iq.Parameters.AddWithValue("$desc", concept);
            iq.Parameters.AddWithValue("$recv", paidAt);
            iq.Parameters.AddWithValue("$ccy", currency);
            // A payment method or financial origin of 0 is stored as NULL, the same as a missing
            // one.
            iq.Parameters.AddWithValue("$pm", data.PaymentMethodId is null or 0 ? DBNull.Value : data.PaymentMethodId);
            iq.Parameters.AddWithValue("$fo", data.FinancialOriginId is null or 0 ? DBNull.Value : data.FinancialOriginId);
            iq.Parameters.AddWithValue("$source", "Proyecto: " + projectName);
            iq.Parameters.AddWithValue("$now", now);

            var o = await iq.ExecuteScalarAsync(cancellationToken);
            // The income id is kept so the payment row can reference it and the log line can
            // report it.
            incomeId = Convert.ToInt64(o);

            // Computes the income's utility while still inside the transaction, so it commits or
            // rolls back together with the income.
            await RegisterIncomeUtilityCoreAsync(c, tx, incomeId.Value, cancellationToken)
                .ConfigureAwait(false);
        }

        long paymentId;
        await using (var pq = c.CreateCommand())
        {
            pq.Transaction = tx;
            // sync_income records whether an income was actually created, not just whether the
            // caller asked for one.
            pq.CommandText = @"INSERT INTO project_payments (
    project_id, income_id, type, concept, amount, currency, paid_at,
    payment_method, reference, notes, sync_income, created_at, updated_at
) VALUES (
    $pid, $iid, $type, $concept, $amt, $ccy, $paid,
    $method, $ref, $notes, $sync, $now, $now
);
SELECT last_insert_rowid();";

            pq.Parameters.AddWithValue("$pid", data.ProjectId);
            // income_id is NULL when no income was synced, for example for a "discount" payment.
            pq.Parameters.AddWithValue("$iid", incomeId is null ? DBNull.Value : incomeId.Value);
            pq.Parameters.AddWithValue("$type", type);
            pq.Parameters.AddWithValue("$concept", concept);
            pq.Parameters.AddWithValue("$amt", data.Amount);
            pq.Parameters.AddWithValue("$ccy", currency);
            pq.Parameters.AddWithValue("$paid", paidAt);
            pq.Parameters.AddWithValue("$method", string.IsNullOrWhiteSpace(data.PaymentMethod) ? DBNull.Value : data.PaymentMethod.Trim());
            pq.Parameters.AddWithValue("$ref", string.IsNullOrWhiteSpace(data.Reference) ? DBNull.Value : data.Reference.Trim());
            pq.Parameters.AddWithValue("$notes", string.IsNullOrWhiteSpace(data.Notes) ? DBNull.Value : data.Notes.Trim());
            pq.Parameters.AddWithValue("$sync", syncIncome ? 1 : 0);
            pq.Parameters.AddWithValue("$now", now);

            var pScalar = await pq.ExecuteScalarAsync(cancellationToken);
            paymentId = Convert.ToInt64(pScalar);
        }

        // The event is marked completed and is not a milestone. Its occurred_at is the payment
        // date, not the time it was recorded.
        await using (var evq = c.CreateCommand())
        {
            evq.Transaction = tx;
            evq.CommandText = @"INSERT INTO project_timeline_events (
    project_id, user_id, type, title, description, occurred_at,
    is_milestone, is_completed, sort_order, meta, created_at, updated_at
) VALUES (
    $pid, $uid, 'payment', 'Pago recibido', $desc, $when,
    0, 1, 0, $meta, $now, $now
);";

            evq.Parameters.AddWithValue("$pid", data.ProjectId);
            evq.Parameters.AddWithValue("$uid", userId);
            evq.Parameters.AddWithValue("$desc", $"Se registró un pago por {data.Amount} {currency}");
            evq.Parameters.AddWithValue("$when", paidAt);
            // meta holds a small JSON object with the new id, e.g. payment 42 gives
            // {"payment_id":42}.
            evq.Parameters.AddWithValue("$meta", $"{{\"payment_id\":{paymentId}}}");
            evq.Parameters.AddWithValue("$now", now);

            await evq.ExecuteNonQueryAsync(cancellationToken);
        }

        // Logging happens only after commit, so a logged payment is one that was actually stored.
        await tx.CommitAsync(cancellationToken);

        _logger.LogInformation(
            "Registered project payment {PaymentId} project={ProjectId} income={IncomeId} amount={Amount}",
            paymentId,
            data.ProjectId,
            incomeId,
            data.Amount);

        return paymentId;
    }

    /// <summary>
    /// Rewrites an existing payment and, when it has a linked income and the new type counts as
    /// paid, that income too.
    /// </summary>
    public async Task UpdateProjectPaymentAsync(
        long paymentId,
        ProjectPaymentWriteData data,
        CancellationToken cancellationToken = default)
    {
        Galnovex.Domain.Finance.EngineWriteGate.EnsureInside();

        if (paymentId <= 0) throw new InvalidOperationException("Pago inválido.");
        if (data.Amount <= 0) throw new InvalidOperationException("El monto del pago debe ser mayor que cero.");

        var type = NormalizeProjectPaymentType(data.Type);
        var concept = string.IsNullOrWhiteSpace(data.Concept)
            ? ProjectPaymentTypeLabel(type)
            : data.Concept.Trim();
        var currency = string.IsNullOrWhiteSpace(data.Currency) ? "COP" : data.Currency.Trim();
        var now = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
        var paidAt = data.PaidAt.ToString("yyyy-MM-dd");

        await using var c = _factory.OpenReadWrite();
        await using var tx = (SqliteTransaction)await c.BeginTransactionAsync(cancellationToken);

        long projectId;
        long? incomeId;
        long userId;
        await using (var q = c.CreateCommand())
        {
            q.Transaction = tx;
            // The owning user comes from the joined project, and it is later passed to the
            // financial-state sync.
            q.CommandText = @"SELECT pp.project_id, pp.income_id, p.user_id, COALESCE(p.currency,'COP')
FROM project_payments pp
INNER JOIN projects p ON p.id = pp.project_id
WHERE pp.id = $id;";
            q.Parameters.AddWithValue("$id", paymentId);

            await using var r = await q.ExecuteReaderAsync(cancellationToken);
            if (!await r.ReadAsync(cancellationToken))
                throw new InvalidOperationException("Pago del proyecto no encontrado.");

            // Columns are read through Convert.ToInt64, so any integer storage type is accepted.
            projectId = Convert.ToInt64(r.GetValue(0));
            incomeId = r.IsDBNull(1) ? (long?)null : Convert.ToInt64(r.GetValue(1));
            userId = Convert.ToInt64(r.GetValue(2));
            if (string.IsNullOrWhiteSpace(data.Currency))
            {
                currency = r.IsDBNull(3) ? "COP" : r.GetString(3);
            }
        }

        // A ProjectId of 0 or less skips the ownership check. A positive one must match the
        // payment's stored project.
        if (data.ProjectId > 0 && data.ProjectId != projectId)
            throw new InvalidOperationException("El pago no pertenece a este proyecto.");

        await using (var uq = c.CreateCommand())
        {
            uq.Transaction = tx;
            // project_id, income_id and sync_income are left unchanged, so an update never links
            // or unlinks an income.
            uq.CommandText = @"UPDATE project_payments SET
    type = $type,
    concept = $concept,
    amount = $amt,
    currency = $ccy,
    paid_at = $paid,
    payment_method = $method,
    reference = $ref,
    notes = $notes,
    updated_at = $now
WHERE id = $id;";

            uq.Parameters.AddWithValue("$id", paymentId);
            uq.Parameters.AddWithValue("$type", type);
            uq.Parameters.AddWithValue("$concept", concept);
            uq.Parameters.AddWithValue("$amt", data.Amount);
            uq.Parameters.AddWithValue("$ccy", currency);
            uq.Parameters.AddWithValue("$paid", paidAt);
            uq.Parameters.AddWithValue("$method",
                string.IsNullOrWhiteSpace(data.PaymentMethod) ? DBNull.Value : data.PaymentMethod.Trim());
            uq.Parameters.AddWithValue("$ref",
                string.IsNullOrWhiteSpace(data.Reference) ? DBNull.Value : data.Reference.Trim());
            uq.Parameters.AddWithValue("$notes",
                string.IsNullOrWhiteSpace(data.Notes) ? DBNull.Value : data.Notes.Trim());
            uq.Parameters.AddWithValue("$now", now);

            await uq.ExecuteNonQueryAsync(cancellationToken);
        }

        // A null incomeId compares as false here. When the type changes to retention or discount,
        // the linked income keeps its previous values.
        if (incomeId > 0 && ProjectPaymentAffectsPaid(type))
        {
            await using (var iq = c.CreateCommand())
            {
                iq.Transaction = tx;
                iq.CommandText = @"UPDATE incomes SET
    amount = $amt,
    description = $desc,
    received_at = $recv,
    currency = $ccy,
    updated_at = $now
WHERE id = $id;";

                iq.Parameters.AddWithValue("$id", incomeId.Value);
                iq.Parameters.AddWithValue("$amt", data.Amount);
                iq.Parameters.AddWithValue("$desc", concept);
                iq.Parameters.AddWithValue("$recv", paidAt);
                iq.Parameters.AddWithValue("$ccy", currency);
                iq.Parameters.AddWithValue("$now", now);

                await iq.ExecuteNonQueryAsync(cancellationToken);
            }

            // Utility is recomputed after the income amount changes, then the user's financial
            // state is resynced, all before the single commit.
            await RegisterIncomeUtilityCoreAsync(c, tx, incomeId.Value, cancellationToken)
                .ConfigureAwait(false);

            await SyncFinancialStateCoreAsync(
                    c,
                    tx,
                    userId,
                    $"Sincronización tras actualizar pago de proyecto #{paymentId}",
                    cancellationToken)
                .ConfigureAwait(false);
        }

        await tx.CommitAsync(cancellationToken);

        _logger.LogInformation(
            "Updated project payment {PaymentId} project={ProjectId} income={IncomeId} amount={Amount}",
            paymentId,
            projectId,
            incomeId,
            data.Amount);
    }

    /// <summary>
    /// Adds delta to a project's expenses and then recomputes utility from the stored quote. The
    /// two statements must run in this order so utility sees the new expense total.
    /// </summary>
    private static async Task ApplyProjectExpenseDeltaAsync(
        SqliteConnection c,
        long projectId,
        decimal delta,
        CancellationToken ct)
    {
        await using var cmd = c.CreateCommand();
        // Expenses never drop below zero. For example, expenses 100 with delta -150 gives MAX(0,
        // -50) = 0.
        cmd.CommandText = @"UPDATE projects SET
    expenses_amount = MAX(0, COALESCE(expenses_amount,0) + $d),
    updated_at = datetime('now')
WHERE id = $id;";
        cmd.Parameters.AddWithValue("$d", delta);
        cmd.Parameters.AddWithValue("$id", projectId);
        await cmd.ExecuteNonQueryAsync(ct);

        await using var u = c.CreateCommand();
        // With quote 500 and expenses now 0, utility becomes 500 - 0 = 500. A NULL quote counts as
        // 0.
        u.CommandText = @"UPDATE projects SET
    utility_amount = COALESCE(quote_amount,0) - COALESCE(expenses_amount,0),
    updated_at = datetime('now')
WHERE id = $id;";
        u.Parameters.AddWithValue("$id", projectId);
        await u.ExecuteNonQueryAsync(ct);
    }

    private static string NormalizeProjectPaymentType(string type)
    {
        var t = (type ?? "partial").Trim().ToLowerInvariant();
        // The input is trimmed and lower-cased, so " FINAL " becomes "final". Null or any unknown
        // value such as "refund" becomes "partial".
        return t is "advance" or "partial" or "final" or "retention" or "discount" ? t : "partial";
    }

    /// <summary>
    /// Only these three types count toward the amount paid. Retention and discount do not.
    /// </summary>
    private static bool ProjectPaymentAffectsPaid(string type) =>
        type is "advance" or "partial" or "final";

    /// <summary>
    /// Gives the default Spanish concept used when the caller leaves the concept blank. Any type
    /// not listed, including "partial", falls to "Pago parcial".
    /// </summary>
    private static string ProjectPaymentTypeLabel(string type) =>
        type switch
        {
            "advance" => "Anticipo",
            "final" => "Pago final",
            "retention" => "Retención",
            "discount" => "Descuento",
            _ => "Pago parcial"
        };

    /// <summary>
    /// A null or non-positive project id means no project is attached, so there is nothing to
    /// check.
    /// </summary>
    private static async Task EnsureProjectOpenForNewRecordAsync(
        SqliteConnection c,
        SqliteTransaction? tx,
        long? projectId,
        CancellationToken ct)
    {
        if (projectId is null or <= 0)
        {
            return;
        }

        await using var cmd = c.CreateCommand();
        if (tx is not null)
        {
            cmd.Transaction = tx;
        }

        // A NULL status is treated as "in_progress", so only a missing row yields NULL and the
        // "not found" error.
        cmd.CommandText = "SELECT lower(COALESCE(status,'in_progress')) FROM projects WHERE id = $id LIMIT 1;";
        cmd.Parameters.AddWithValue("$id", projectId.Value);
        var raw = await cmd.ExecuteScalarAsync(ct);
        if (raw is null || raw is DBNull)
        {
            throw new InvalidOperationException("Proyecto no encontrado.");
        }

        // Whether a status allows new records is decided by ProjectOperationalStatus, so the list
        // of closed statuses lives there.
        if (!ProjectOperationalStatus.AllowsNewFinancialAssociation(raw.ToString()))
        {
            throw new InvalidOperationException(
                "Este proyecto está finalizado o cancelado y no puede asociarse a nuevos registros.");
        }
    }

    /// <summary>
    /// Rejects an income source tied to a closed project, unless it is the source the record
    /// already uses.
    /// </summary>
    private static async Task EnsureIncomeSourceOpenForNewRecordAsync(
        SqliteConnection c,
        SqliteTransaction? tx,
        long sourceId,
        long? allowExistingSourceId,
        CancellationToken ct)
    {
        // Keeping the same source as before is always allowed, so existing records stay editable
        // after their project closes.
        if (allowExistingSourceId.HasValue && allowExistingSourceId.Value > 0 && allowExistingSourceId.Value == sourceId)
        {
            return;
        }

        await using var cmd = c.CreateCommand();
        if (tx is not null)
        {
            cmd.Transaction = tx;
        }

        // Matches the source to a project by name: "Proyecto: " plus the project name, cut to 120
        // characters and compared without regard to case. A source that matches no project yields
        // NULL and passes.
        cmd.CommandText = @"SELECT lower(COALESCE(p.status, 'in_progress'))
FROM income_sources s
INNER JOIN projects p
  ON p.user_id = s.user_id
 AND lower(s.name) = lower(
        CASE
            WHEN length('Proyecto: ' || p.name) > 120
            THEN substr('Proyecto: ' || p.name, 1, 120)
            ELSE 'Proyecto: ' || p.name
        END)
WHERE s.id = $src
LIMIT 1;";
        cmd.Parameters.AddWithValue("$src", sourceId);
        var raw = await cmd.ExecuteScalarAsync(ct);
        // Only a source that matches a project whose status forbids new records throws.
        if (raw is not null && raw is not DBNull && !ProjectOperationalStatus.AllowsNewFinancialAssociation(raw.ToString()))
        {
            throw new InvalidOperationException(
                "Esta fuente pertenece a un proyecto finalizado o cancelado y no puede usarse en nuevos registros.");
        }
    }

    private static void ValidateProject(ProjectWriteData data)
    {
        // The name is measured after trimming, so up to 160 characters of content are allowed
        // regardless of surrounding spaces.
        if (string.IsNullOrWhiteSpace(data.Name) || data.Name.Trim().Length > 160)
            throw new InvalidOperationException(UiStrings.CommonUiStrings.ProjectNameRequired);
        if (data.QuoteAmount < 0)
            throw new InvalidOperationException("El valor de la cotización no puede ser negativo.");
        if (data.ProgressPercent is < 0 or > 100)
            throw new InvalidOperationException("El avance debe estar entre 0 y 100.");
        // The order check runs only when both dates are present. An equal start and end passes.
        if (data.StartDate is { } s && data.EndDate is { } e && e < s)
            throw new InvalidOperationException("La fecha de fin no puede ser anterior a la fecha de inicio.");
    }

    /// <summary>
    /// Binds the shared project parameters. Blank optional text becomes NULL, and status and
    /// priority fall back to "in_progress" and "medium".
    /// </summary>
    private static void BindProjectParams(SqliteCommand cmd, ProjectWriteData data, decimal quote)
    {
        cmd.Parameters.AddWithValue("$name", data.Name.Trim());
        cmd.Parameters.AddWithValue("$client", string.IsNullOrWhiteSpace(data.Client) ? DBNull.Value : data.Client.Trim());
        cmd.Parameters.AddWithValue("$resp", string.IsNullOrWhiteSpace(data.Responsible) ? DBNull.Value : data.Responsible.Trim());
        cmd.Parameters.AddWithValue("$quote", quote);
        // Currency is trimmed and upper-cased here, so " cop" is stored as "COP".
        cmd.Parameters.AddWithValue("$cur", string.IsNullOrWhiteSpace(data.Currency) ? "COP" : data.Currency.Trim().ToUpperInvariant());
        cmd.Parameters.AddWithValue("$start", data.StartDate is null ? DBNull.Value : data.StartDate.Value.ToString("yyyy-MM-dd"));
        cmd.Parameters.AddWithValue("$end", data.EndDate is null ? DBNull.Value : data.EndDate.Value.ToString("yyyy-MM-dd"));
        cmd.Parameters.AddWithValue("$st", string.IsNullOrWhiteSpace(data.Status) ? "in_progress" : data.Status.Trim());
        cmd.Parameters.AddWithValue("$pr", string.IsNullOrWhiteSpace(data.Priority) ? "medium" : data.Priority.Trim());
        // Progress is clamped to 0 to 100 even when validation was not run first.
        cmd.Parameters.AddWithValue("$prog", Math.Clamp(data.ProgressPercent, 0, 100));
        cmd.Parameters.AddWithValue("$notes", string.IsNullOrWhiteSpace(data.Notes) ? DBNull.Value : data.Notes.Trim());
    }

    /// <summary>
    /// Creates the unique indexes that upsert statements on habit logs and journal entries depend
    /// on. IF NOT EXISTS makes repeated calls harmless.
    /// </summary>
    private static async Task EnsureUpsertUniqueIndexesAsync(SqliteConnection c, CancellationToken ct)
    {
        await using var cmd = c.CreateCommand();
        cmd.CommandText = @"CREATE UNIQUE INDEX IF NOT EXISTS habit_logs_habit_id_logged_date_unique
    ON habit_logs(habit_id, logged_date);
CREATE UNIQUE INDEX IF NOT EXISTS journal_entries_user_id_entry_date_unique
    ON journal_entries(user_id, entry_date);";
        try
        {
            await cmd.ExecuteNonQueryAsync(ct).ConfigureAwait(false);
        }
        catch (SqliteException)
        {
            // Existing duplicate rows would prevent creation.
        }
    }
}
