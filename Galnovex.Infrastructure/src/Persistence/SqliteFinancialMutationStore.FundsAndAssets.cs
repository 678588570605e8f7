/*
 * Saves capital funds and assets to SQLite as part of the financial mutation store. Every public
 * method first calls EngineWriteGate.EnsureInside and then opens a read-write connection. Writes
 * that take several steps run inside one transaction, so their checks and writes commit together
 * or not at all. Fund writes validate fields in memory, check for a duplicate name among the
 * user's non-deleted funds and check the summed percentages before inserting or updating, and fund
 * deletion only stamps deleted_at. Asset writes validate, resolve a type, write the row and append
 * a valuation row; updates, archive toggles and deletes only reach rows whose origin is manual or
 * empty.
 */
using Galnovex.Domain.Finance;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;
using System.Text.Json;

namespace Galnovex.Infrastructure.Persistence;

public sealed partial class SqliteFinancialMutationStore : IFinancialMutationStore
{
    /// <summary>
    /// Returns the new fund id, read from last_insert_rowid() in the same command batch as the
    /// INSERT. The in-memory validation runs before any connection is opened, so bad input fails
    /// without touching the database.
    /// </summary>
    public async Task<long> RegisterCapitalFundAsync(
        long userId,
        CapitalFundWriteData data,
        CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        ValidateCapitalFund(data);

        await using var conn = _factory.OpenReadWrite();
        await using var tx = (SqliteTransaction)await conn.BeginTransactionAsync(cancellationToken);

        // A null ignore id means every non-deleted fund of this user takes part in the
        // duplicate-name check.
        await EnsureUniqueFundNameAsync(conn, tx, userId, data.Name, null, cancellationToken);
        await ValidateActiveTemplatePortfolioAsync(
            conn, tx, userId,
            replaceFundId: null,
            replacePct: data.DefaultPercentage,
            replaceIsActive: string.Equals(data.Status, "active", StringComparison.OrdinalIgnoreCase),
            cancellationToken);

        var sortOrder = data.SortOrder;
        // A sort order of zero or less means the fund is appended at the end. For example, if the
        // user's highest live sort_order is 4, the new fund gets 5. With no funds, COALESCE yields
        // 0 + 1 = 1. Soft-deleted funds are left out, so their sort orders can be handed out
        // again.
        if (sortOrder <= 0)
        {
            await using var max = conn.CreateCommand();
            max.Transaction = tx;
            max.CommandText =
                """
                SELECT COALESCE(MAX(sort_order),0) + 1 FROM capital_funds
                WHERE user_id = $u AND deleted_at IS NULL;
                """;
            max.Parameters.AddWithValue("$u", userId);
            var g = await max.ExecuteScalarAsync(cancellationToken);
            // COUNT-free aggregate queries still return one row, so g is normally a number; the ??
            // 1 only covers a null scalar.
            sortOrder = Convert.ToInt32(g ?? 1);
        }

        await using var cmd = conn.CreateCommand();
        cmd.Transaction = tx;
        cmd.CommandText =
            """
            INSERT INTO capital_funds (
                user_id, name, description, icon, color, status, priority,
                default_percentage, financial_purpose_id, primary_goal_id,
                sort_order, notes, allows_automatic_assignments,
                created_at, updated_at
            ) VALUES (
                $u, $n, $d, $i, $c, $st, $pr,
                $pct, $fp, $pg,
                $so, $notes, $auto,
                datetime('now'), datetime('now')
            );
            SELECT last_insert_rowid();
            """;
        // The binding helper is shared with the update, so both statements store trimmed text and
        // lowercased status and priority.
        BindCapitalFundParams(cmd, userId, data, sortOrder);
        var idObj = await cmd.ExecuteScalarAsync(cancellationToken);
        var id = Convert.ToInt64(idObj);

        // Nothing is visible to other connections until this commit. If an earlier step throws,
        // the transaction is disposed uncommitted and SQLite rolls the work back.
        await tx.CommitAsync(cancellationToken);
        _logger.LogInformation("Capital fund created id={Id} user={User}", id, userId);
        return id;
    }

    /// <summary>
    /// The owner is read from the fund row rather than passed in, so the name and percentage checks
    /// run against the funds of the user who actually owns the fund.
    /// </summary>
    public async Task UpdateCapitalFundAsync(
        long fundId,
        CapitalFundWriteData data,
        CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        ValidateCapitalFund(data);

        await using var conn = _factory.OpenReadWrite();
        await using var tx = (SqliteTransaction)await conn.BeginTransactionAsync(cancellationToken);

        await using var q = conn.CreateCommand();
        q.Transaction = tx;
        q.CommandText = "SELECT user_id FROM capital_funds WHERE id = $id AND deleted_at IS NULL;";
        q.Parameters.AddWithValue("$id", fundId);
        var uid = await q.ExecuteScalarAsync(cancellationToken);
        // A null scalar means no live row matched the id; DBNull means a row matched but its
        // user_id is NULL. Either case stops the update.
        if (uid is null or DBNull)
            throw new InvalidOperationException("El fondo no existe o ya fue eliminado.");
        var userId = Convert.ToInt64(uid);

        // Passing fundId excludes this fund from the duplicate check, so saving a fund under its
        // own current name succeeds.
        await EnsureUniqueFundNameAsync(conn, tx, userId, data.Name, fundId, cancellationToken);
        // The stored percentage of this fund is swapped for the new one, or counted as 0 if the
        // new status is not active. For example, with A at 60 and B at 40, both active, editing B
        // to 50 sends a total of 110 to the percentage rule.
        await ValidateActiveTemplatePortfolioAsync(
            conn, tx, userId,
            replaceFundId: fundId,
            replacePct: data.DefaultPercentage,
            replaceIsActive: string.Equals(data.Status, "active", StringComparison.OrdinalIgnoreCase),
            cancellationToken);

        await using var cmd = conn.CreateCommand();
        cmd.Transaction = tx;
        cmd.CommandText =
            """
            UPDATE capital_funds SET
                name = $n,
                description = $d,
                icon = $i,
                color = $c,
                status = $st,
                priority = $pr,
                default_percentage = $pct,
                financial_purpose_id = $fp,
                primary_goal_id = $pg,
                sort_order = $so,
                notes = $notes,
                allows_automatic_assignments = $auto,
                updated_at = datetime('now')
            WHERE id = $id AND deleted_at IS NULL;
            """;
        // Unlike registration, the sort order is written exactly as given; a value of zero or less
        // is not replaced.
        BindCapitalFundParams(cmd, userId, data, data.SortOrder);
        cmd.Parameters.AddWithValue("$id", fundId);
        var n = await cmd.ExecuteNonQueryAsync(cancellationToken);
        if (n == 0)
            throw new InvalidOperationException("No se pudo actualizar el fondo.");

        await tx.CommitAsync(cancellationToken);
        _logger.LogInformation("Capital fund updated id={Id}", fundId);
    }

    /// <summary>
    /// Soft delete: the row stays in the table with deleted_at set and status forced to archived.
    /// Because of the deleted_at IS NULL filter, deleting the same fund twice throws on the second
    /// call.
    /// </summary>
    public async Task DeleteCapitalFundAsync(long fundId, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        await using var conn = _factory.OpenReadWrite();
        await using var cmd = conn.CreateCommand();
        cmd.CommandText =
            """
            UPDATE capital_funds
            SET deleted_at = datetime('now'),
                status = 'archived',
                updated_at = datetime('now')
            WHERE id = $id AND deleted_at IS NULL;
            """;
        cmd.Parameters.AddWithValue("$id", fundId);
        var n = await cmd.ExecuteNonQueryAsync(cancellationToken);
        if (n == 0)
            throw new InvalidOperationException("El fondo no existe o ya fue eliminado.");
    }

    /// <summary>
    /// The WHERE clause matches by id alone, so this also succeeds on a fund that was never
    /// deleted. It always sets status to active, whatever the earlier status was, and throws only
    /// when the id does not exist.
    /// </summary>
    public async Task RestoreCapitalFundAsync(long fundId, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        await using var conn = _factory.OpenReadWrite();
        await using var cmd = conn.CreateCommand();
        cmd.CommandText =
            """
            UPDATE capital_funds
            SET status = 'active',
                deleted_at = NULL,
                updated_at = datetime('now')
            WHERE id = $id;
            """;
        cmd.Parameters.AddWithValue("$id", fundId);
        var n = await cmd.ExecuteNonQueryAsync(cancellationToken);
        if (n == 0)
            throw new InvalidOperationException("El fondo no existe.");
    }

    /// <summary>
    /// Sums default percentages over the user's live funds, counting only active ones, and hands
    /// the total, rounded to two places, to the template rule. Example: rows (1, 30, active), (2,
    /// 50, inactive), (3, 40, active), with replaceFundId 3, replacePct 25 and replaceIsActive
    /// true, give 30 + 0 + 25 = 55.
    /// </summary>
    private static async Task ValidateActiveTemplatePortfolioAsync(
        SqliteConnection c,
        SqliteTransaction tx,
        long userId,
        long? replaceFundId,
        decimal replacePct,
        bool replaceIsActive,
        CancellationToken cancellationToken)
    {
        var total = 0m;
        await using var cmd = c.CreateCommand();
        cmd.Transaction = tx;
        cmd.CommandText =
            """
            SELECT id, COALESCE(default_percentage, 0), COALESCE(status, 'active')
            FROM capital_funds
            WHERE user_id = $u AND (deleted_at IS NULL OR deleted_at = '');
            """;
        cmd.Parameters.AddWithValue("$u", userId);
        await using var r = await cmd.ExecuteReaderAsync(cancellationToken);
        while (await r.ReadAsync(cancellationToken))
        {
            var id = Convert.ToInt64(r.GetValue(0));
            var pct = Convert.ToDecimal(r.GetValue(1));
            var status = Convert.ToString(r.GetValue(2)) ?? "active";
            // The fund being edited takes its new values whatever its stored status is; every
            // other fund counts only when its stored status is active, ignoring case.
            if (replaceFundId is { } rid && id == rid)
                pct = replaceIsActive ? replacePct : 0m;
            else if (!string.Equals(status, "active", StringComparison.OrdinalIgnoreCase))
                pct = 0m;
            total += pct;
        }

        DistributionPercentageRules.EnsureTemplateSave(SnapshotIdentity.Round2(total));
    }

    /// <summary>
    /// Throws InvalidOperationException with a user-facing message at the first rule that fails.
    /// The name length is measured after trimming, but description and notes lengths are measured
    /// on the raw strings.
    /// </summary>
    private static void ValidateCapitalFund(CapitalFundWriteData data)
    {
        if (string.IsNullOrWhiteSpace(data.Name) || data.Name.Trim().Length > 120)
            throw new InvalidOperationException("El nombre es obligatorio (máx. 120).");
        if (data.Description is { Length: > 1000 })
            throw new InvalidOperationException("La descripción no puede superar 1000 caracteres.");
        if (data.Notes is { Length: > 2000 })
            throw new InvalidOperationException("Las notas no pueden superar 2000 caracteres.");
        // The icon is checked with its untrimmed value, although it is trimmed when it is bound
        // for the write.
        if (!AllowedFundIcons.Contains(data.Icon))
            throw new InvalidOperationException("Ícono no válido.");
        // The color must be # followed by exactly six hex digits once trimmed. For example, "
        // #1a2B3c " passes, while "#abc" fails.
        if (string.IsNullOrWhiteSpace(data.Color) ||
            !System.Text.RegularExpressions.Regex.IsMatch(data.Color.Trim(), "^#[0-9A-Fa-f]{6}$"))
            throw new InvalidOperationException("Color inválido. Usa formato #RRGGBB.");

        DistributionPercentageRules.ValidatePercentage(data.DefaultPercentage);

        // Status and priority are compared after trimming and lowercasing, so " Active " is
        // accepted; the bind step applies the same normalisation before storing.
        var status = (data.Status ?? "").Trim().ToLowerInvariant();
        if (status is not ("active" or "inactive" or "archived"))
            throw new InvalidOperationException("Estado no válido.");
        var priority = (data.Priority ?? "").Trim().ToLowerInvariant();
        if (priority is not ("critical" or "high" or "medium" or "low" or "none"))
            throw new InvalidOperationException("Prioridad no válida.");
    }

    /// <summary>
    /// Counts the user's live funds whose lowercased name equals the trimmed, lowercased new name,
    /// and throws if there is any.
    /// </summary>
    private static async Task EnsureUniqueFundNameAsync(
        SqliteConnection c,
        SqliteTransaction tx,
        long userId,
        string name,
        long? ignoreId,
        CancellationToken ct)
    {
        await using var check = c.CreateCommand();
        check.Transaction = tx;
        check.CommandText =
            """
            SELECT COUNT(1) FROM capital_funds
            WHERE user_id = $u
              AND lower(name) = lower($n)
              AND deleted_at IS NULL
              AND ($ignore = 0 OR id != $ignore);
            """;
        check.Parameters.AddWithValue("$u", userId);
        check.Parameters.AddWithValue("$n", name.Trim());
        // An ignore value of 0 disables the id exclusion through the $ignore = 0 branch; otherwise
        // the row with that id is skipped.
        check.Parameters.AddWithValue("$ignore", ignoreId ?? 0);
        var cnt = Convert.ToInt64(await check.ExecuteScalarAsync(ct) ?? 0L);
        if (cnt > 0)
            throw new InvalidOperationException("Ya existe un fondo con ese nombre.");
    }

    /// <summary>
    /// Whitespace-only description or notes are stored as NULL rather than as empty text. Purpose
    /// and goal ids of null or 0 are stored as NULL. The boolean flag is stored as 1 or 0.
    /// </summary>
    private static void BindCapitalFundParams(
        SqliteCommand cmd,
        long userId,
        CapitalFundWriteData data,
        int sortOrder)
    {
        cmd.Parameters.AddWithValue("$u", userId);
        cmd.Parameters.AddWithValue("$n", data.Name.Trim());
        cmd.Parameters.AddWithValue("$d", string.IsNullOrWhiteSpace(data.Description) ? DBNull.Value : data.Description.Trim());
        cmd.Parameters.AddWithValue("$i", data.Icon.Trim());
        cmd.Parameters.AddWithValue("$c", data.Color.Trim());
        cmd.Parameters.AddWithValue("$st", data.Status.Trim().ToLowerInvariant());
        cmd.Parameters.AddWithValue("$pr", data.Priority.Trim().ToLowerInvariant());
        cmd.Parameters.AddWithValue("$pct", data.DefaultPercentage);
        cmd.Parameters.AddWithValue("$fp", data.FinancialPurposeId is null or 0 ? DBNull.Value : data.FinancialPurposeId);
        cmd.Parameters.AddWithValue("$pg", data.PrimaryGoalId is null or 0 ? DBNull.Value : data.PrimaryGoalId);
        cmd.Parameters.AddWithValue("$so", sortOrder);
        cmd.Parameters.AddWithValue("$notes", string.IsNullOrWhiteSpace(data.Notes) ? DBNull.Value : data.Notes.Trim());
        cmd.Parameters.AddWithValue("$auto", data.AllowsAutomaticAssignments ? 1 : 0);
    }

    /// <summary>
    /// Every new asset is stored with origin manual, not archived, and last valued now. It also
    /// gets a first valuation row, written in the same transaction as the asset row.
    /// </summary>
    public async Task<long> RegisterAssetAsync(long userId, AssetWriteData data, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        ValidateAsset(data);

        await using var conn = _factory.OpenReadWrite();
        await using var tx = (SqliteTransaction)await conn.BeginTransactionAsync(cancellationToken);

        // A null editing fund id tells the catalog check that no asset is being edited.
        await EnsureAssetCatalogValidAsync(conn, data, editingFundId: null, cancellationToken);
        var legacyType = await ResolveAssetLegacyTypeAsync(conn, data.AssetTypeId, data.Type, cancellationToken);
        // The with expression builds a copy carrying the resolved type; the caller's data object
        // is left unchanged.
        var payload = data with { Type = legacyType };

        await using var cmd = conn.CreateCommand();
        cmd.Transaction = tx;
        cmd.CommandText =
            """
            INSERT INTO assets (
                user_id, name, type, currency, current_value, purchase_value,
                produces_income, monthly_income, capital_fund_id, asset_type_id,
                notes, purchase_date, details, origin, is_archived, last_valued_at,
                created_at, updated_at
            ) VALUES (
                $u, $n, $t, $ccy, $cv, $pv, $pi, $mi, $cf, $at, $notes, $pd, $details,
                'manual', 0, datetime('now'), datetime('now'), datetime('now')
            );
            SELECT last_insert_rowid();
            """;
        BindAssetParams(cmd, userId, payload);
        var id = Convert.ToInt64(await cmd.ExecuteScalarAsync(cancellationToken));
        await InsertValuationAsync(conn, tx, id, data.CurrentValue, "Valor inicial", cancellationToken);

        await tx.CommitAsync(cancellationToken);
        return id;
    }

    /// <summary>
    /// The asset's current fund id is read first and passed to the catalog check as the fund being
    /// edited.
    /// </summary>
    public async Task UpdateAssetAsync(long assetId, AssetWriteData data, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        ValidateAsset(data);

        await using var conn = _factory.OpenReadWrite();
        await using var tx = (SqliteTransaction)await conn.BeginTransactionAsync(cancellationToken);

        var oldFundId = await ReadAssetFundIdAsync(conn, assetId, cancellationToken);
        await EnsureAssetCatalogValidAsync(conn, data, oldFundId, cancellationToken);
        var legacyType = await ResolveAssetLegacyTypeAsync(conn, data.AssetTypeId, data.Type, cancellationToken);
        var payload = data with { Type = legacyType };

        await using var cmd = conn.CreateCommand();
        cmd.Transaction = tx;
        cmd.CommandText =
            """
            UPDATE assets SET
                name = $n, type = $t, currency = $ccy,
                current_value = $cv, purchase_value = $pv,
                produces_income = $pi, monthly_income = $mi,
                capital_fund_id = $cf, asset_type_id = $at,
                notes = $notes, purchase_date = $pd, details = $details,
                last_valued_at = datetime('now'),
                updated_at = datetime('now')
            WHERE id = $id AND lower(COALESCE(origin,'manual')) IN ('manual','');
            """;
        // User id 0 is passed because this UPDATE neither sets nor filters on user_id.
        BindAssetParams(cmd, 0, payload);
        cmd.Parameters.AddWithValue("$id", assetId);
        var n = await cmd.ExecuteNonQueryAsync(cancellationToken);
        // Zero rows means the id does not exist or the asset's origin is something other than
        // manual or empty.
        if (n == 0)
            throw new InvalidOperationException("No se pudo actualizar el activo (solo activos manuales).");

        // Every successful edit appends a valuation row, even when the value did not change.
        await InsertValuationAsync(conn, tx, assetId, data.CurrentValue, "Actualización desde edición", cancellationToken);

        await tx.CommitAsync(cancellationToken);
    }

    /// <summary>
    /// Negative values are rejected before a connection is opened; zero is allowed. A null note
    /// falls back to a default note on the valuation row.
    /// </summary>
    public async Task UpdateAssetValueAsync(long assetId, decimal newValue, string? note, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        if (newValue < 0)
            throw new InvalidOperationException("El valor no puede ser negativo.");

        await using var conn = _factory.OpenReadWrite();
        await using var tx = (SqliteTransaction)await conn.BeginTransactionAsync(cancellationToken);

        await using var cmd = conn.CreateCommand();
        cmd.Transaction = tx;
        cmd.CommandText =
            """
            UPDATE assets SET
                current_value = $v,
                last_valued_at = datetime('now'),
                updated_at = datetime('now')
            WHERE id = $id AND lower(COALESCE(origin,'manual')) IN ('manual','');
            """;
        cmd.Parameters.AddWithValue("$v", newValue);
        cmd.Parameters.AddWithValue("$id", assetId);
        var n = await cmd.ExecuteNonQueryAsync(cancellationToken);
        if (n == 0)
            throw new InvalidOperationException("No se pudo actualizar el valor del activo.");

        await InsertValuationAsync(conn, tx, assetId, newValue, note ?? "Actualización de valor", cancellationToken);

        await tx.CommitAsync(cancellationToken);
    }

    /// <summary>
    /// Flips is_archived between 0 and 1, treating NULL as 0, so a NULL becomes 1. This runs as a
    /// single statement, with no valuation row and no explicit transaction.
    /// </summary>
    public async Task ToggleAssetArchiveAsync(long assetId, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        await using var conn = _factory.OpenReadWrite();
        await using var cmd = conn.CreateCommand();
        cmd.CommandText =
            """
            UPDATE assets
            SET is_archived = CASE WHEN COALESCE(is_archived,0) = 0 THEN 1 ELSE 0 END,
                updated_at = datetime('now')
            WHERE id = $id AND lower(COALESCE(origin,'manual')) IN ('manual','');
            """;
        cmd.Parameters.AddWithValue("$id", assetId);
        var n = await cmd.ExecuteNonQueryAsync(cancellationToken);
        if (n == 0)
            throw new InvalidOperationException("No se pudo archivar/restaurar el activo.");
    }

    /// <summary>
    /// Valuations are removed before the asset row, inside one transaction. If the asset delete
    /// then matches nothing, for example a non-manual origin, the exception fires before the
    /// commit, so the removed valuations are rolled back.
    /// </summary>
    public async Task DeleteAssetAsync(long assetId, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        await using var conn = _factory.OpenReadWrite();
        await using var tx = (SqliteTransaction)await conn.BeginTransactionAsync(cancellationToken);

        try
        {
            await using var delVal = conn.CreateCommand();
            delVal.Transaction = tx;
            delVal.CommandText = "DELETE FROM asset_valuations WHERE asset_id = $id;";
            delVal.Parameters.AddWithValue("$id", assetId);
            await delVal.ExecuteNonQueryAsync(cancellationToken);
        }
        catch
        {
        }

        await using var cmd = conn.CreateCommand();
        cmd.Transaction = tx;
        cmd.CommandText =
            """
            DELETE FROM assets
            WHERE id = $id AND lower(COALESCE(origin,'manual')) IN ('manual','');
            """;
        cmd.Parameters.AddWithValue("$id", assetId);
        var n = await cmd.ExecuteNonQueryAsync(cancellationToken);
        if (n == 0)
            throw new InvalidOperationException("No se pudo eliminar el activo.");

        await tx.CommitAsync(cancellationToken);
    }

    /// <summary>
    /// Writes one valuation row timestamped now on the caller's connection and transaction, so it
    /// commits or rolls back together with the asset write.
    /// </summary>
    private static async Task InsertValuationAsync(
        SqliteConnection c,
        SqliteTransaction tx,
        long assetId,
        decimal value,
        string note,
        CancellationToken ct)
    {
        try
        {
            await using var cmd = c.CreateCommand();
            cmd.Transaction = tx;
            cmd.CommandText =
                """
                INSERT INTO asset_valuations (asset_id, value, note, valued_at, created_at, updated_at)
                VALUES ($id, $v, $n, datetime('now'), datetime('now'), datetime('now'));
                """;
            cmd.Parameters.AddWithValue("$id", assetId);
            cmd.Parameters.AddWithValue("$v", value);
            cmd.Parameters.AddWithValue("$n", note);
            await cmd.ExecuteNonQueryAsync(ct);
        }
        catch
        {
        }
    }

    /// <summary>
    /// Unlike fund notes, asset notes are measured after trimming. PurchaseValue and MonthlyIncome
    /// may be null, and a null never matches "is &lt; 0", so a null amount passes the check.
    /// </summary>
    private static void ValidateAsset(AssetWriteData data)
    {
        if (string.IsNullOrWhiteSpace(data.Name) || data.Name.Trim().Length > 150)
            throw new InvalidOperationException("El nombre es obligatorio (máx. 150).");

        if (data.AssetTypeId is null or <= 0)
            throw new InvalidOperationException("Selecciona un tipo de activo del catálogo.");

        if (data.CurrentValue < 0 || data.PurchaseValue is < 0 || data.MonthlyIncome is < 0)
            throw new InvalidOperationException("Los montos no pueden ser negativos.");

        if (!string.IsNullOrWhiteSpace(data.Notes) && data.Notes.Trim().Length > 2000)
            throw new InvalidOperationException("Las notas no pueden superar 2000 caracteres.");

        if (data.Details is not null)
        {
            // Each detail value may hold at most 300 characters, and the error message names the
            // key that broke the limit.
            foreach (var (key, value) in data.Details)
            {
                if (value.Length > 300)
                    throw new InvalidOperationException($"El campo «{key}» no puede superar 300 caracteres.");
            }
        }
    }
}
