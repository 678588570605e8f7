/*
 * Persists four per-user setup catalogs in SQLite: financial origins, payment methods, suppliers
 * and financial purposes. Each public method opens its own read-write connection from the factory,
 * runs parameterized statements filtered or stamped with the caller's user id, and disposes
 * everything before returning. Private helpers trim and validate names, optional text, statuses
 * and colors before anything is bound. Payment-method inserts first compute a per-user unique slug
 * and a next sort order on the same connection, and the rename methods read the current row and
 * pass its other fields back through the full update.
 */
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Galnovex.Application.Abstractions;
using Galnovex.Application.Localization.UiStrings;
using Microsoft.Data.Sqlite;

namespace Galnovex.Infrastructure.Persistence;

/// <summary>Orígenes, métodos de pago, proveedores y destinos.</summary>
public sealed class SqliteSetupCatalogStore : ISetupCatalogStore
{
    /// <summary>
    /// Only the factory is kept between calls, so no connection or transaction outlives a single
    /// method and instances hold no per-user state.
    /// </summary>
    private readonly SqliteConnectionFactory _factory;

    public SqliteSetupCatalogStore(SqliteConnectionFactory factory) => _factory = factory;

    /// <summary>
    /// Adds an origin row and returns its new id. Timestamps come from SQLite's datetime('now'),
    /// which is UTC, while the payment method, supplier and purpose methods write local wall-clock
    /// strings built in C#.
    /// </summary>
    public async Task<long> CreateFinancialOriginAsync(
        long userId,
        string name,
        string type = "other",
        string currency = "COP",
        string? notes = null,
        CancellationToken cancellationToken = default)
    {
        name = RequireName(name);
        await using SqliteConnection c = _factory.OpenReadWrite();
        await using SqliteCommand cmd = c.CreateCommand();
        // The INSERT and the trailing SELECT run as one batch on this connection; only the SELECT
        // yields a row, so ExecuteScalar returns the rowid just created.
        cmd.CommandText = """
            INSERT INTO financial_origins (user_id, name, type, currency, notes, created_at, updated_at)
            VALUES ($u, $n, $t, $c, $notes, datetime('now'), datetime('now'));
            SELECT last_insert_rowid();
            """;
        cmd.Parameters.AddWithValue("$u", userId);
        cmd.Parameters.AddWithValue("$n", name);
        // A blank or null type falls back to "other"; any other text is stored trimmed, with no
        // check against a fixed list.
        cmd.Parameters.AddWithValue("$t", string.IsNullOrWhiteSpace(type) ? "other" : type.Trim());
        // Null becomes "COP" and " usd " becomes "USD"; an empty or whitespace-only string is not
        // null, so it passes the coalesce and is stored as an empty currency code.
        cmd.Parameters.AddWithValue("$c", (currency ?? "COP").Trim().ToUpperInvariant());
        // Unlike supplier fields, notes are not trimmed or length-checked here; only null turns
        // into SQL NULL.
        cmd.Parameters.AddWithValue("$notes", (object?)notes ?? DBNull.Value);
        object? scalar = await cmd.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false);
        return Convert.ToInt64(scalar);
    }

    /// <summary>
    /// Validates first (name up to 120, description up to 500), so bad input throws before a
    /// connection is opened; then the slug and sort order are computed on that same connection
    /// before the INSERT.
    /// </summary>
    public async Task<long> CreatePaymentMethodAsync(
        long userId,
        string name,
        string type = "other",
        string icon = "credit-card",
        string color = "#6366F1",
        string? description = null,
        string status = "active",
        CancellationToken cancellationToken = default)
    {
        name = RequireName(name, 120);
        description = NormalizeOptionalText(description, 500);
        string nextStatus = NormalizePaymentMethodStatus(status);
        await using SqliteConnection c = _factory.OpenReadWrite();
        // Passing null as ignoreId makes every existing method of this user count as a clash; for
        // example "Tarjeta Crédito" becomes "tarjeta-credito", or "tarjeta-credito-2" if that slug
        // is taken.
        string slug = await UniqueSlugAsync(c, userId, name, null, cancellationToken).ConfigureAwait(false);
        // The new method goes after the user's highest sort_order; a user's first method gets 1.
        int order = await NextSortOrderAsync(c, userId, "payment_methods", cancellationToken).ConfigureAwait(false);
        string now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        await using SqliteCommand cmd = c.CreateCommand();
        // New methods always start with is_default 0, and created_at and updated_at share the one
        // timestamp string.
        cmd.CommandText = """
            INSERT INTO payment_methods
                (user_id, slug, name, description, type, icon, color, status, is_default, sort_order, created_at, updated_at)
            VALUES
                ($u, $slug, $n, $d, $t, $i, $c, $s, 0, $ord, $now, $now);
            SELECT last_insert_rowid();
            """;
        cmd.Parameters.AddWithValue("$u", userId);
        cmd.Parameters.AddWithValue("$slug", slug);
        cmd.Parameters.AddWithValue("$n", name);
        cmd.Parameters.AddWithValue("$d", (object?)description ?? DBNull.Value);
        cmd.Parameters.AddWithValue("$t", string.IsNullOrWhiteSpace(type) ? "other" : type.Trim());
        cmd.Parameters.AddWithValue("$i", string.IsNullOrWhiteSpace(icon) ? "credit-card" : icon.Trim());
        // Any color that is not "#" followed by six hex digits is replaced by the fallback rather
        // than rejected.
        cmd.Parameters.AddWithValue("$c", NormalizeColor(color));
        cmd.Parameters.AddWithValue("$s", nextStatus);
        cmd.Parameters.AddWithValue("$ord", order);
        cmd.Parameters.AddWithValue("$now", now);
        object? scalar = await cmd.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false);
        return Convert.ToInt64(scalar);
    }

    /// <summary>
    /// Adds a supplier and returns its id. Phone, email and notes are trimmed and blank values
    /// become NULL, with no length limit; the name limit is the default 160.
    /// </summary>
    public async Task<long> CreateSupplierAsync(
        long userId,
        string name,
        string type = "company",
        string status = "active",
        string? phone = null,
        string? email = null,
        string? notes = null,
        CancellationToken cancellationToken = default)
    {
        name = RequireName(name);
        phone = NormalizeOptionalText(phone);
        email = NormalizeOptionalText(email);
        notes = NormalizeOptionalText(notes);
        string now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        await using SqliteConnection c = _factory.OpenReadWrite();
        await using SqliteCommand cmd = c.CreateCommand();
        cmd.CommandText = """
            INSERT INTO suppliers (user_id, name, type, phone, email, notes, status, created_at, updated_at)
            VALUES ($u, $n, $t, $p, $e, $notes, $s, $now, $now);
            SELECT last_insert_rowid();
            """;
        cmd.Parameters.AddWithValue("$u", userId);
        cmd.Parameters.AddWithValue("$n", name);
        // The match is exact and case-sensitive, so "Person" or null is stored as "company".
        cmd.Parameters.AddWithValue("$t", type is "person" or "company" ? type : "company");
        cmd.Parameters.AddWithValue("$p", (object?)phone ?? DBNull.Value);
        cmd.Parameters.AddWithValue("$e", (object?)email ?? DBNull.Value);
        cmd.Parameters.AddWithValue("$notes", (object?)notes ?? DBNull.Value);
        // Only the exact string "inactive" survives; every other value, including null or
        // "Inactive", becomes "active".
        cmd.Parameters.AddWithValue("$s", status == "inactive" ? "inactive" : "active");
        cmd.Parameters.AddWithValue("$now", now);
        object? scalar = await cmd.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false);
        return Convert.ToInt64(scalar);
    }

    /// <summary>
    /// Adds a purpose at the end of the user's sort order and returns its id. The description is
    /// trimmed but has no length limit, and only the exact lowercase "archived" keeps that status.
    /// </summary>
    public async Task<long> CreateFinancialPurposeAsync(
        long userId,
        string name,
        string icon = "target",
        string color = "#0EA5E9",
        string status = "active",
        string? description = null,
        CancellationToken cancellationToken = default)
    {
        name = RequireName(name, 120);
        description = NormalizeOptionalText(description);
        string now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        await using SqliteConnection c = _factory.OpenReadWrite();
        // NextSortOrderAsync filters only by user, so soft-deleted purposes still count toward the
        // maximum and their positions are not reused.
        int order = await NextSortOrderAsync(c, userId, "financial_purposes", cancellationToken).ConfigureAwait(false);
        await using SqliteCommand cmd = c.CreateCommand();
        cmd.CommandText = """
            INSERT INTO financial_purposes
                (user_id, name, description, icon, color, status, sort_order, created_at, updated_at)
            VALUES
                ($u, $n, $d, $i, $c, $s, $ord, $now, $now);
            SELECT last_insert_rowid();
            """;
        cmd.Parameters.AddWithValue("$u", userId);
        cmd.Parameters.AddWithValue("$n", name);
        cmd.Parameters.AddWithValue("$d", (object?)description ?? DBNull.Value);
        cmd.Parameters.AddWithValue("$i", string.IsNullOrWhiteSpace(icon) ? "target" : icon.Trim());
        // The color fallback is the payment-method default "#6366F1", not this method's "#0EA5E9"
        // default, so a malformed purpose color is stored as "#6366F1".
        cmd.Parameters.AddWithValue("$c", NormalizeColor(color));
        cmd.Parameters.AddWithValue("$s", status == "archived" ? "archived" : "active");
        cmd.Parameters.AddWithValue("$ord", order);
        cmd.Parameters.AddWithValue("$now", now);
        object? scalar = await cmd.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false);
        return Convert.ToInt64(scalar);
    }

    /// <summary>
    /// Applies the same normalization as creation to one of the caller's origins. When the id does
    /// not exist or belongs to another user, no row matches and the call returns without error.
    /// </summary>
    public async Task UpdateFinancialOriginAsync(
        long userId,
        long id,
        string name,
        string type = "other",
        string currency = "COP",
        string? notes = null,
        CancellationToken cancellationToken = default)
    {
        name = RequireName(name);
        await using SqliteConnection c = _factory.OpenReadWrite();
        await using SqliteCommand cmd = c.CreateCommand();
        cmd.CommandText = """
            UPDATE financial_origins
            SET name = $n, type = $t, currency = $c, notes = $notes, updated_at = datetime('now')
            WHERE id = $id AND user_id = $u;
            """;
        cmd.Parameters.AddWithValue("$n", name);
        cmd.Parameters.AddWithValue("$t", string.IsNullOrWhiteSpace(type) ? "other" : type.Trim());
        cmd.Parameters.AddWithValue("$c", (currency ?? "COP").Trim().ToUpperInvariant());
        cmd.Parameters.AddWithValue("$notes", (object?)notes ?? DBNull.Value);
        cmd.Parameters.AddWithValue("$id", id);
        cmd.Parameters.AddWithValue("$u", userId);
        await cmd.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Archiving only stamps archived_at and keeps the row; GetFinancialOriginAsync reports it
    /// through its archived flag. Archiving again overwrites the earlier timestamp.
    /// </summary>
    public async Task ArchiveFinancialOriginAsync(long userId, long id, CancellationToken cancellationToken = default)
    {
        await using SqliteConnection c = _factory.OpenReadWrite();
        await using SqliteCommand cmd = c.CreateCommand();
        cmd.CommandText = """
            UPDATE financial_origins SET archived_at = datetime('now'), updated_at = datetime('now')
            WHERE id = $id AND user_id = $u;
            """;
        cmd.Parameters.AddWithValue("$id", id);
        cmd.Parameters.AddWithValue("$u", userId);
        await cmd.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Clearing archived_at reverses ArchiveFinancialOriginAsync; an origin that was never archived
    /// only gets a new updated_at.
    /// </summary>
    public async Task RestoreFinancialOriginAsync(long userId, long id, CancellationToken cancellationToken = default)
    {
        await using SqliteConnection c = _factory.OpenReadWrite();
        await using SqliteCommand cmd = c.CreateCommand();
        cmd.CommandText = """
            UPDATE financial_origins SET archived_at = NULL, updated_at = datetime('now')
            WHERE id = $id AND user_id = $u;
            """;
        cmd.Parameters.AddWithValue("$id", id);
        cmd.Parameters.AddWithValue("$u", userId);
        await cmd.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Hard-deletes an origin after first clearing the link from this user's incomes, so those
    /// incomes remain with a NULL origin instead of pointing at a missing row.
    /// </summary>
    public async Task DeleteFinancialOriginAsync(long userId, long id, CancellationToken cancellationToken = default)
    {
        await using SqliteConnection c = _factory.OpenReadWrite();

        // The unlink must run before the DELETE so no income is left referring to the removed id.
        await using (SqliteCommand unlink = c.CreateCommand())
        {
            unlink.CommandText = "UPDATE incomes SET financial_origin_id = NULL WHERE financial_origin_id = $id AND user_id = $u;";
            unlink.Parameters.AddWithValue("$id", id);
            unlink.Parameters.AddWithValue("$u", userId);
            await unlink.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
        }

        await using SqliteCommand cmd = c.CreateCommand();
        cmd.CommandText = "DELETE FROM financial_origins WHERE id = $id AND user_id = $u;";
        cmd.Parameters.AddWithValue("$id", id);
        cmd.Parameters.AddWithValue("$u", userId);
        await cmd.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Returns null when no row matches both the id and the user, so another user's id looks the
    /// same as a missing one.
    /// </summary>
    public async Task<SetupOriginRecord?> GetFinancialOriginAsync(long userId, long id, CancellationToken cancellationToken = default)
    {
        await using SqliteConnection c = _factory.OpenReadWrite();
        await using SqliteCommand cmd = c.CreateCommand();
        cmd.CommandText = """
            SELECT id, name, type, currency, notes, archived_at
            FROM financial_origins
            WHERE id = $id AND user_id = $u;
            """;
        cmd.Parameters.AddWithValue("$id", id);
        cmd.Parameters.AddWithValue("$u", userId);
        await using SqliteDataReader r = await cmd.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);
        if (!await r.ReadAsync(cancellationToken).ConfigureAwait(false))
        {
            return null;
        }

        // NULL columns map to the same defaults the create method uses, and the final flag is true
        // exactly when archived_at holds a value.
        return new SetupOriginRecord(
            Convert.ToInt64(r.GetValue(0)),
            r.IsDBNull(1) ? "" : r.GetString(1),
            r.IsDBNull(2) ? "other" : r.GetString(2),
            r.IsDBNull(3) ? "COP" : r.GetString(3),
            r.IsDBNull(4) ? null : r.GetValue(4)?.ToString(),
            !r.IsDBNull(5));
    }

    /// <summary>
    /// Rewrites every editable field of one payment method. The slug is recomputed from the new
    /// name on each call, so a rename also changes the slug.
    /// </summary>
    public async Task UpdatePaymentMethodAsync(
        long userId,
        long id,
        string name,
        string type = "other",
        string icon = "credit-card",
        string color = "#6366F1",
        string? description = null,
        string status = "active",
        CancellationToken cancellationToken = default)
    {
        name = RequireName(name, 120);
        description = NormalizeOptionalText(description, 500);
        string nextStatus = NormalizePaymentMethodStatus(status);
        await using SqliteConnection c = _factory.OpenReadWrite();
        // Passing the method's own id excludes it from the clash check; saving method 5 with an
        // unchanged name finds no other row with that slug and keeps it.
        string slug = await UniqueSlugAsync(c, userId, name, id, cancellationToken).ConfigureAwait(false);
        string now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        await using SqliteCommand cmd = c.CreateCommand();
        // When the new status is "archived", is_default is forced to 0 in the same statement, so
        // an archived method never stays the default; otherwise is_default is left as it was.
        cmd.CommandText = """
            UPDATE payment_methods
            SET name = $n, slug = $slug, description = $d, type = $t, icon = $i, color = $c,
                status = $s,
                is_default = CASE WHEN $s = 'archived' THEN 0 ELSE is_default END,
                updated_at = $now
            WHERE id = $id AND user_id = $u;
            """;
        cmd.Parameters.AddWithValue("$n", name);
        cmd.Parameters.AddWithValue("$slug", slug);
        cmd.Parameters.AddWithValue("$d", (object?)description ?? DBNull.Value);
        cmd.Parameters.AddWithValue("$t", string.IsNullOrWhiteSpace(type) ? "other" : type.Trim());
        cmd.Parameters.AddWithValue("$i", string.IsNullOrWhiteSpace(icon) ? "credit-card" : icon.Trim());
        cmd.Parameters.AddWithValue("$c", NormalizeColor(color));
        cmd.Parameters.AddWithValue("$s", nextStatus);
        cmd.Parameters.AddWithValue("$now", now);
        cmd.Parameters.AddWithValue("$id", id);
        cmd.Parameters.AddWithValue("$u", userId);
        await cmd.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Changes only the name by reading the current row and resending its type, icon, color,
    /// description and status through UpdatePaymentMethodAsync. A missing or foreign id makes it a
    /// silent no-op.
    /// </summary>
    public async Task UpdatePaymentMethodNameAsync(long userId, long id, string name, CancellationToken cancellationToken = default)
    {
        SetupPaymentMethodRecord? current = await GetPaymentMethodAsync(userId, id, cancellationToken).ConfigureAwait(false);
        if (current is null)
        {
            return;
        }

        // The resent values pass through the full update's normalization again, and the slug
        // follows the new name.
        await UpdatePaymentMethodAsync(
            userId,
            id,
            name,
            current.Type,
            current.Icon,
            current.Color,
            current.Description,
            current.Status,
            cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Changes status without touching name or slug. "ARCHIVED" counts as archived because the
    /// check ignores case; anything else, including null, becomes "active".
    /// </summary>
    public async Task SetPaymentMethodStatusAsync(long userId, long id, string status, CancellationToken cancellationToken = default)
    {
        string normalizedStatus = NormalizePaymentMethodStatus(status);
        string now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        await using SqliteConnection c = _factory.OpenReadWrite();
        await using SqliteCommand cmd = c.CreateCommand();
        cmd.CommandText = """
            UPDATE payment_methods
            SET status = $s, is_default = CASE WHEN $s = 'archived' THEN 0 ELSE is_default END,
                updated_at = $now
            WHERE id = $id AND user_id = $u;
            """;
        cmd.Parameters.AddWithValue("$s", normalizedStatus);
        cmd.Parameters.AddWithValue("$now", now);
        cmd.Parameters.AddWithValue("$id", id);
        cmd.Parameters.AddWithValue("$u", userId);
        await cmd.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Hard delete; unlike the origin delete, no other table is updated first.
    /// </summary>
    public async Task DeletePaymentMethodAsync(long userId, long id, CancellationToken cancellationToken = default)
    {
        await using SqliteConnection c = _factory.OpenReadWrite();
        await using SqliteCommand cmd = c.CreateCommand();
        cmd.CommandText = "DELETE FROM payment_methods WHERE id = $id AND user_id = $u;";
        cmd.Parameters.AddWithValue("$id", id);
        cmd.Parameters.AddWithValue("$u", userId);
        await cmd.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Reads the fields the full update needs; slug, is_default and sort_order are not part of the
    /// record.
    /// </summary>
    public async Task<SetupPaymentMethodRecord?> GetPaymentMethodAsync(long userId, long id, CancellationToken cancellationToken = default)
    {
        await using SqliteConnection c = _factory.OpenReadWrite();
        await using SqliteCommand cmd = c.CreateCommand();
        cmd.CommandText = """
            SELECT id, name, description, type, icon, color, status
            FROM payment_methods
            WHERE id = $id AND user_id = $u;
            """;
        cmd.Parameters.AddWithValue("$id", id);
        cmd.Parameters.AddWithValue("$u", userId);
        await using SqliteDataReader r = await cmd.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);
        if (!await r.ReadAsync(cancellationToken).ConfigureAwait(false))
        {
            return null;
        }

        // The defaults for NULL columns match the create parameters, so a row with missing values
        // round-trips through UpdatePaymentMethodNameAsync as if it had been created with
        // defaults.
        return new SetupPaymentMethodRecord(
            Convert.ToInt64(r.GetValue(0)),
            r.IsDBNull(1) ? "" : r.GetString(1),
            r.IsDBNull(2) ? null : r.GetValue(2)?.ToString(),
            r.IsDBNull(3) ? "other" : r.GetString(3),
            r.IsDBNull(4) ? "credit-card" : r.GetString(4),
            r.IsDBNull(5) ? "#6366F1" : r.GetString(5),
            r.IsDBNull(6) ? "active" : r.GetString(6));
    }

    /// <summary>
    /// Uses the same rules as CreateSupplierAsync, so a status other than "inactive" re-activates
    /// the supplier and an unknown type becomes "company".
    /// </summary>
    public async Task UpdateSupplierAsync(
        long userId,
        long id,
        string name,
        string type = "company",
        string status = "active",
        string? phone = null,
        string? email = null,
        string? notes = null,
        CancellationToken cancellationToken = default)
    {
        name = RequireName(name);
        phone = NormalizeOptionalText(phone);
        email = NormalizeOptionalText(email);
        notes = NormalizeOptionalText(notes);
        string now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        await using SqliteConnection c = _factory.OpenReadWrite();
        await using SqliteCommand cmd = c.CreateCommand();
        cmd.CommandText = """
            UPDATE suppliers SET
                name = $n, type = $t, phone = $p, email = $e, notes = $notes,
                status = $s, updated_at = $now
            WHERE id = $id AND user_id = $u;
            """;
        cmd.Parameters.AddWithValue("$n", name);
        cmd.Parameters.AddWithValue("$t", type is "person" or "company" ? type : "company");
        cmd.Parameters.AddWithValue("$p", (object?)phone ?? DBNull.Value);
        cmd.Parameters.AddWithValue("$e", (object?)email ?? DBNull.Value);
        cmd.Parameters.AddWithValue("$notes", (object?)notes ?? DBNull.Value);
        cmd.Parameters.AddWithValue("$s", status == "inactive" ? "inactive" : "active");
        cmd.Parameters.AddWithValue("$now", now);
        cmd.Parameters.AddWithValue("$id", id);
        cmd.Parameters.AddWithValue("$u", userId);
        await cmd.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Reads the supplier, returns quietly if it is absent, and resends every other field so only
    /// the name changes.
    /// </summary>
    public async Task UpdateSupplierNameAsync(long userId, long id, string name, CancellationToken cancellationToken = default)
    {
        SetupSupplierRecord? current = await GetSupplierAsync(userId, id, cancellationToken).ConfigureAwait(false);
        if (current is null)
        {
            return;
        }

        await UpdateSupplierAsync(
            userId,
            id,
            name,
            current.Type,
            current.Status,
            current.Phone,
            current.Email,
            current.Notes,
            cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Hard delete of one of the caller's suppliers; no other table is updated first.
    /// </summary>
    public async Task DeleteSupplierAsync(long userId, long id, CancellationToken cancellationToken = default)
    {
        await using SqliteConnection c = _factory.OpenReadWrite();
        await using SqliteCommand cmd = c.CreateCommand();
        cmd.CommandText = "DELETE FROM suppliers WHERE id = $id AND user_id = $u;";
        cmd.Parameters.AddWithValue("$id", id);
        cmd.Parameters.AddWithValue("$u", userId);
        await cmd.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Phone, email and notes come back as null when NULL, matching how the create and update
    /// methods store blank values.
    /// </summary>
    public async Task<SetupSupplierRecord?> GetSupplierAsync(long userId, long id, CancellationToken cancellationToken = default)
    {
        await using SqliteConnection c = _factory.OpenReadWrite();
        await using SqliteCommand cmd = c.CreateCommand();
        cmd.CommandText = """
            SELECT id, name, type, phone, email, notes, status
            FROM suppliers
            WHERE id = $id AND user_id = $u;
            """;
        cmd.Parameters.AddWithValue("$id", id);
        cmd.Parameters.AddWithValue("$u", userId);
        await using SqliteDataReader r = await cmd.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);
        if (!await r.ReadAsync(cancellationToken).ConfigureAwait(false))
        {
            return null;
        }

        return new SetupSupplierRecord(
            Convert.ToInt64(r.GetValue(0)),
            r.IsDBNull(1) ? "" : r.GetString(1),
            r.IsDBNull(2) ? "company" : r.GetString(2),
            r.IsDBNull(3) ? null : r.GetValue(3)?.ToString(),
            r.IsDBNull(4) ? null : r.GetValue(4)?.ToString(),
            r.IsDBNull(5) ? null : r.GetValue(5)?.ToString(),
            r.IsDBNull(6) ? "active" : r.GetString(6));
    }

    /// <summary>
    /// The deleted_at IS NULL filter means a soft-deleted purpose can no longer be edited; the
    /// statement matches nothing and returns normally.
    /// </summary>
    public async Task UpdateFinancialPurposeAsync(
        long userId,
        long id,
        string name,
        string icon = "target",
        string color = "#0EA5E9",
        string status = "active",
        string? description = null,
        CancellationToken cancellationToken = default)
    {
        name = RequireName(name, 120);
        description = NormalizeOptionalText(description);
        string now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        await using SqliteConnection c = _factory.OpenReadWrite();
        await using SqliteCommand cmd = c.CreateCommand();
        cmd.CommandText = """
            UPDATE financial_purposes SET
                name = $n, description = $d, icon = $i, color = $c,
                status = $s, updated_at = $now
            WHERE id = $id AND user_id = $u AND deleted_at IS NULL;
            """;
        cmd.Parameters.AddWithValue("$n", name);
        cmd.Parameters.AddWithValue("$d", (object?)description ?? DBNull.Value);
        cmd.Parameters.AddWithValue("$i", string.IsNullOrWhiteSpace(icon) ? "target" : icon.Trim());
        cmd.Parameters.AddWithValue("$c", NormalizeColor(color));
        // This check is case-sensitive, while SetFinancialPurposeStatusAsync ignores case, so
        // "Archived" is stored as "active" here but as "archived" there.
        cmd.Parameters.AddWithValue("$s", status == "archived" ? "archived" : "active");
        cmd.Parameters.AddWithValue("$now", now);
        cmd.Parameters.AddWithValue("$id", id);
        cmd.Parameters.AddWithValue("$u", userId);
        await cmd.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// GetFinancialPurposeAsync hides soft-deleted rows, so renaming a deleted purpose returns at
    /// the null check without writing.
    /// </summary>
    public async Task UpdateFinancialPurposeNameAsync(long userId, long id, string name, CancellationToken cancellationToken = default)
    {
        SetupPurposeRecord? current = await GetFinancialPurposeAsync(userId, id, cancellationToken).ConfigureAwait(false);
        if (current is null)
        {
            return;
        }

        await UpdateFinancialPurposeAsync(
            userId,
            id,
            name,
            current.Icon,
            current.Color,
            current.Status,
            current.Description,
            cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Changes only the status and the timestamp, and only on rows that are not soft-deleted.
    /// </summary>
    public async Task SetFinancialPurposeStatusAsync(
        long userId,
        long id,
        string status,
        CancellationToken cancellationToken = default)
    {
        string normalizedStatus = string.Equals(status, "archived", StringComparison.OrdinalIgnoreCase)
            ? "archived"
            : "active";
        string now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        await using SqliteConnection c = _factory.OpenReadWrite();
        await using SqliteCommand cmd = c.CreateCommand();
        cmd.CommandText = """
            UPDATE financial_purposes
            SET status = $s, updated_at = $now
            WHERE id = $id AND user_id = $u AND deleted_at IS NULL;
            """;
        cmd.Parameters.AddWithValue("$s", normalizedStatus);
        cmd.Parameters.AddWithValue("$now", now);
        cmd.Parameters.AddWithValue("$id", id);
        cmd.Parameters.AddWithValue("$u", userId);
        await cmd.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Soft-deletes a purpose inside one transaction: capital funds of this user lose their link to
    /// it, then the purpose gets deleted_at. If either statement throws before the commit,
    /// disposing the uncommitted transaction rolls both back.
    /// </summary>
    public async Task DeleteFinancialPurposeAsync(long userId, long id, CancellationToken cancellationToken = default)
    {
        await using SqliteConnection c = _factory.OpenReadWrite();
        // Microsoft.Data.Sqlite requires each command on a connection with a pending transaction
        // to name that transaction, which is why both commands below set it.
        await using SqliteTransaction tx = c.BeginTransaction();
        await using (SqliteCommand clear = c.CreateCommand())
        {
            clear.Transaction = tx;
            clear.CommandText = """
                UPDATE capital_funds SET financial_purpose_id = NULL
                WHERE financial_purpose_id = $id AND user_id = $u;
                """;
            clear.Parameters.AddWithValue("$id", id);
            clear.Parameters.AddWithValue("$u", userId);
            await clear.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
        }

        // The deleted_at IS NULL guard keeps the first deletion time; a repeated delete changes
        // nothing here, and the fund update above finds no remaining links.
        await using (SqliteCommand clear = c.CreateCommand())
        {
            clear.Transaction = tx;
            clear.CommandText = """
                UPDATE financial_purposes
                SET deleted_at = $now, updated_at = $now
                WHERE id = $id AND user_id = $u AND deleted_at IS NULL;
                """;
            string now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            clear.Parameters.AddWithValue("$now", now);
            clear.Parameters.AddWithValue("$id", id);
            clear.Parameters.AddWithValue("$u", userId);
            await clear.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
        }

        // Nothing is visible to other connections until this commit succeeds.
        await tx.CommitAsync(cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Soft-deleted purposes are hidden, so callers get null for them just as for a missing or
    /// foreign id.
    /// </summary>
    public async Task<SetupPurposeRecord?> GetFinancialPurposeAsync(long userId, long id, CancellationToken cancellationToken = default)
    {
        await using SqliteConnection c = _factory.OpenReadWrite();
        await using SqliteCommand cmd = c.CreateCommand();
        cmd.CommandText = """
            SELECT id, name, description, icon, color, status
            FROM financial_purposes
            WHERE id = $id AND user_id = $u AND deleted_at IS NULL;
            """;
        cmd.Parameters.AddWithValue("$id", id);
        cmd.Parameters.AddWithValue("$u", userId);
        await using SqliteDataReader r = await cmd.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);
        if (!await r.ReadAsync(cancellationToken).ConfigureAwait(false))
        {
            return null;
        }

        return new SetupPurposeRecord(
            Convert.ToInt64(r.GetValue(0)),
            r.IsDBNull(1) ? "" : r.GetString(1),
            r.IsDBNull(2) ? null : r.GetValue(2)?.ToString(),
            r.IsDBNull(3) ? "target" : r.GetString(3),
            r.IsDBNull(4) ? "#0EA5E9" : r.GetString(4),
            r.IsDBNull(5) ? "active" : r.GetString(5));
    }

    /// <summary>
    /// Trims the name and rejects it when empty or longer than max; null counts as empty. "  Caja
    /// " returns "Caja", and the length check applies to the trimmed text, so 121 characters after
    /// trimming fail when max is 120.
    /// </summary>
    private static string RequireName(string name, int max = 160)
    {
        string clean = (name ?? "").Trim();
        if (clean.Length == 0)
        {
            throw new InvalidOperationException(CommonUiStrings.NameRequired);
        }

        if (clean.Length > max)
        {
            throw new InvalidOperationException($"El nombre no puede superar {max} caracteres.");
        }

        return clean;
    }

    /// <summary>
    /// Null, empty or whitespace-only input returns null so callers can bind DBNull; otherwise the
    /// trimmed text is returned, and it throws when a max is given and exceeded.
    /// </summary>
    private static string? NormalizeOptionalText(string? value, int? max = null)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return null;
        }

        string clean = value.Trim();
        if (max is { } limit && clean.Length > limit)
        {
            throw new InvalidOperationException($"El texto no puede superar {limit} caracteres.");
        }

        return clean;
    }

    /// <summary>
    /// Only "archived", in any casing, is kept; null and every other value become "active".
    /// </summary>
    private static string NormalizePaymentMethodStatus(string? status)
    {
        return string.Equals(status, "archived", StringComparison.OrdinalIgnoreCase)
            ? "archived"
            : "active";
    }

    /// <summary>
    /// Accepts exactly "#" plus six hex digits after trimming and returns them uppercased: "
    /// #0ea5e9 " gives "#0EA5E9", while "#abc", "red" or null give "#6366F1".
    /// </summary>
    private static string NormalizeColor(string? color)
    {
        string c = (color ?? "#6366F1").Trim();
        if (!Regex.IsMatch(c, @"^#[0-9A-Fa-f]{6}$"))
        {
            return "#6366F1";
        }

        return c.ToUpperInvariant();
    }

    /// <summary>
    /// The table name is interpolated into the SQL text, so it cannot be a parameter; the callers
    /// here pass literal table names.
    /// </summary>
    private static async Task<int> NextSortOrderAsync(SqliteConnection c, long userId, string table, CancellationToken cancellationToken)
    {
        await using SqliteCommand cmd = c.CreateCommand();
        // MAX over a user with no rows is NULL, which COALESCE turns into 0, so the first row gets
        // 1; with existing orders 1, 2 and 5 the result is 6, and gaps are never filled.
        cmd.CommandText = $"SELECT COALESCE(MAX(sort_order), 0) + 1 FROM {table} WHERE user_id = $u;";
        cmd.Parameters.AddWithValue("$u", userId);
        object? scalar = await cmd.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false);
        return Convert.ToInt32(scalar ?? 1);
    }

    /// <summary>
    /// Probes candidate slugs for the user's payment methods until one is unused: the bare slug
    /// first, then "-2", "-3" and so on appended to the base.
    /// </summary>
    private static async Task<string> UniqueSlugAsync(
        SqliteConnection c,
        long userId,
        string name,
        long? ignoreId,
        CancellationToken cancellationToken)
    {
        string baseSlug = Slugify(name);
        string slug = baseSlug;
        int suffix = 2;
        while (true)
        {
            await using SqliteCommand cmd = c.CreateCommand();
            // The $id condition and parameter are added only when ignoreId is set, because the
            // other query text has no $id placeholder.
            cmd.CommandText = ignoreId is { } id
                ? "SELECT COUNT(*) FROM payment_methods WHERE user_id = $u AND slug = $s AND id <> $id;"
                : "SELECT COUNT(*) FROM payment_methods WHERE user_id = $u AND slug = $s;";
            cmd.Parameters.AddWithValue("$u", userId);
            cmd.Parameters.AddWithValue("$s", slug);
            if (ignoreId is { } param)
            {
                cmd.Parameters.AddWithValue("$id", param);
            }

            long count = Convert.ToInt64(await cmd.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false) ?? 0L);
            if (count == 0)
            {
                return slug;
            }

            // Suffixes always build on the base slug, so with "efectivo" and "efectivo-2" taken
            // the next candidate is "efectivo-3", not "efectivo-2-2".
            slug = $"{baseSlug}-{suffix++}";
        }
    }

    /// <summary>
    /// Builds a slug from the lowercased name: FormD splits accented letters into a base letter
    /// plus a combining mark, and the marks are dropped. "Tarjeta Crédito_Visa!" becomes
    /// "tarjeta-credito-visa".
    /// </summary>
    private static string Slugify(string name)
    {
        string lower = name.Trim().ToLowerInvariant().Normalize(NormalizationForm.FormD);
        var sb = new StringBuilder();
        foreach (char ch in lower)
        {
            if (CharUnicodeInfo.GetUnicodeCategory(ch) == UnicodeCategory.NonSpacingMark)
            {
                continue;
            }

            // char.IsLetterOrDigit also accepts non-Latin letters, so those stay in the slug;
            // punctuation other than space, hyphen and underscore is dropped.
            if (char.IsLetterOrDigit(ch))
            {
                sb.Append(ch);
            }
            else if (ch is ' ' or '-' or '_')
            {
                sb.Append('-');
            }
        }

        // Runs of hyphens collapse to one and edge hyphens are removed, so "A - B" becomes "a---b"
        // and then "a-b"; a name with no usable characters, such as "!!!", falls back to "metodo".
        string slug = Regex.Replace(sb.ToString(), "-{2,}", "-").Trim('-');
        return string.IsNullOrEmpty(slug) ? "metodo" : slug;
    }
}
