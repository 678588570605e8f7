/*
 * Manages the expense catalog of categories and their subcategories: duplicating a category
 * together with its subcategories, and adding, editing, re-statusing, deleting and reordering
 * subcategories. It also holds the shared helpers for validation, status normalization, slugs and
 * sort order. Each public method first calls EngineWriteGate.EnsureInside and then opens its own
 * read-write connection. The database helpers it calls either open another connection or reuse the
 * one passed in. A new row gets a slug unique within its scope and a sort_order one past the
 * current maximum, and reordering swaps sort_order with the nearest neighbour under the same
 * parent.
 */
using System.Data;
using System.Text;
using System.Text.Json;
using Galnovex.Domain.Finance;
using Microsoft.Data.Sqlite;

namespace Galnovex.Infrastructure.Persistence;

/// <summary>
/// Catálogo de gastos (categorías/subcategorías).
/// </summary>
public sealed partial class SqliteFinancialMutationStore
{
    /// <summary>
    /// Copies a category and its subcategories for the same user and returns the new category id.
    /// The copy's name gets the suffix " (copia)", so "Rent" becomes "Rent (copia)".
    /// </summary>
    public async Task<long> DuplicateExpenseCatalogCategoryAsync(long categoryId, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        await using var c = _factory.OpenReadWrite();
        await using var load = c.CreateCommand();
        load.CommandText = """
SELECT user_id, name, description, icon, color
FROM expense_categories WHERE id = $id;
""";
        load.Parameters.AddWithValue("$id", categoryId);
        await using var r = await load.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);
        // A missing id throws before anything is written.
        if (!await r.ReadAsync(cancellationToken).ConfigureAwait(false))
        {
            throw new InvalidOperationException("Categoría no encontrada.");
        }

        var userId = Convert.ToInt64(r.GetValue(0));
        var name = (r.GetValue(1)?.ToString() ?? "Categoría") + " (copia)";
        var description = r.IsDBNull(2) ? null : r.GetValue(2)?.ToString();
        var icon = r.GetValue(3)?.ToString() ?? "layers";
        var color = r.GetValue(4)?.ToString() ?? "#6D5DF6";
        // The reader is closed before the category insert, so no result set stays open on this
        // connection while the inserts below run.
        await r.DisposeAsync().ConfigureAwait(false);

        // The copy is requested with status active regardless of the source category's status.
        var newId = await RegisterExpenseCatalogCategoryAsync(
            userId,
            new ExpenseCatalogCategoryWriteData(name, description, icon, color, "active"),
            cancellationToken).ConfigureAwait(false);

        await using var subs = c.CreateCommand();
        // Subcategories are read in their displayed order, with NULL sort_order counting as 0 and
        // ties broken by name. Because each registration takes the next sort value, the copies
        // keep that same order.
        subs.CommandText = """
SELECT name, description FROM expense_subcategories
WHERE expense_category_id = $id ORDER BY COALESCE(sort_order,0), name;
""";
        subs.Parameters.AddWithValue("$id", categoryId);
        await using var sr = await subs.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);
        // All rows are buffered and the reader is disposed before inserting, so no reader is open
        // while the copies are written.
        var copies = new List<(string Name, string? Description)>();
        while (await sr.ReadAsync(cancellationToken).ConfigureAwait(false))
        {
            copies.Add((sr.GetValue(0)?.ToString() ?? "", sr.IsDBNull(1) ? null : sr.GetValue(1)?.ToString()));
        }

        await sr.DisposeAsync().ConfigureAwait(false);
        // Each copy goes through the normal registration path and gets its own slug, the next sort
        // order and is_standard 0. Standard subcategories therefore become custom ones in the
        // copy.
        foreach (var (subName, subDesc) in copies)
        {
            await RegisterExpenseCatalogSubcategoryAsync(
                userId,
                newId,
                new ExpenseCatalogSubcategoryWriteData(subName, subDesc, "active"),
                cancellationToken).ConfigureAwait(false);
        }

        return newId;
    }

    /// <summary>
    /// Adds a custom subcategory (is_standard 0) under categoryId and returns its row id.
    /// </summary>
    public async Task<long> RegisterExpenseCatalogSubcategoryAsync(
        long userId,
        long categoryId,
        ExpenseCatalogSubcategoryWriteData data,
        CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        ValidateCatalogSubcategory(data);
        await using var c = _factory.OpenReadWrite();
        var slug = await UniqueSubcategorySlugAsync(c, categoryId, data.Name, cancellationToken).ConfigureAwait(false);
        // The sort value is one past the category's maximum. If sort orders 1, 2 and 5 exist, the
        // new row gets 6, and in an empty category it gets 1.
        var sort = await NextSubcategorySortAsync(c, categoryId, cancellationToken).ConfigureAwait(false);
        await using var cmd = c.CreateCommand();
        cmd.CommandText = """
INSERT INTO expense_subcategories (
    user_id, expense_category_id, slug, name, description, is_standard, status, sort_order,
    created_at, updated_at
) VALUES (
    $u, $cat, $slug, $n, $d, 0, $st, $so, datetime('now'), datetime('now')
);
SELECT last_insert_rowid();
""";
        cmd.Parameters.AddWithValue("$u", userId);
        cmd.Parameters.AddWithValue("$cat", categoryId);
        cmd.Parameters.AddWithValue("$slug", slug);
        cmd.Parameters.AddWithValue("$n", data.Name.Trim());
        // Blank or whitespace-only descriptions are stored as NULL; any other description is
        // trimmed.
        cmd.Parameters.AddWithValue("$d", string.IsNullOrWhiteSpace(data.Description) ? DBNull.Value : data.Description.Trim());
        cmd.Parameters.AddWithValue("$st", NormalizeStatus(data.Status));
        cmd.Parameters.AddWithValue("$so", sort);
        return Convert.ToInt64(await cmd.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false));
    }

    /// <summary>
    /// Changes only name, description and status. The slug and sort_order keep their values even
    /// when the name changes.
    /// </summary>
    public async Task UpdateExpenseCatalogSubcategoryAsync(
        long subcategoryId,
        ExpenseCatalogSubcategoryWriteData data,
        CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        ValidateCatalogSubcategory(data);
        await using var c = _factory.OpenReadWrite();
        await using var cmd = c.CreateCommand();
        cmd.CommandText = """
UPDATE expense_subcategories SET
    name = $n, description = $d, status = $st, updated_at = datetime('now')
WHERE id = $id;
""";
        cmd.Parameters.AddWithValue("$n", data.Name.Trim());
        cmd.Parameters.AddWithValue("$d", string.IsNullOrWhiteSpace(data.Description) ? DBNull.Value : data.Description.Trim());
        cmd.Parameters.AddWithValue("$st", NormalizeStatus(data.Status));
        cmd.Parameters.AddWithValue("$id", subcategoryId);
        // Zero affected rows means no row has this id, and that is raised as an error rather than
        // ignored.
        if (await cmd.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false) == 0)
        {
            throw new InvalidOperationException("No se pudo actualizar la subcategoría.");
        }
    }

    /// <summary>
    /// Any unrecognized status, such as "paused", is stored as active by NormalizeStatus.
    /// </summary>
    public async Task SetExpenseCatalogSubcategoryStatusAsync(long subcategoryId, string status, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        await using var c = _factory.OpenReadWrite();
        await using var cmd = c.CreateCommand();
        cmd.CommandText = "UPDATE expense_subcategories SET status = $st, updated_at = datetime('now') WHERE id = $id;";
        cmd.Parameters.AddWithValue("$st", NormalizeStatus(status));
        cmd.Parameters.AddWithValue("$id", subcategoryId);
        if (await cmd.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false) == 0)
        {
            throw new InvalidOperationException("No se pudo cambiar el estado de la subcategoría.");
        }
    }

    /// <summary>
    /// Deletes a subcategory. A standard one may be deleted only when another row in the same
    /// category has the same name, ignoring case and surrounding spaces, so the last copy of a
    /// standard entry stays.
    /// </summary>
    public async Task DeleteExpenseCatalogSubcategoryAsync(long subcategoryId, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        await using var c = _factory.OpenReadWrite();
        await using var check = c.CreateCommand();
        check.CommandText = "SELECT COALESCE(is_standard,0) FROM expense_subcategories WHERE id = $id;";
        check.Parameters.AddWithValue("$id", subcategoryId);
        // A missing row yields null, which is read as 0. It then falls through to the delete
        // below, which throws on zero affected rows.
        var standard = Convert.ToInt32(await check.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false) ?? 0) != 0;
        if (standard)
        {
            await using var meta = c.CreateCommand();
            meta.CommandText = """
SELECT expense_category_id, COALESCE(name,'')
FROM expense_subcategories WHERE id = $id;
""";
            meta.Parameters.AddWithValue("$id", subcategoryId);
            await using var r = await meta.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);
            if (!await r.ReadAsync(cancellationToken).ConfigureAwait(false))
            {
                throw new InvalidOperationException("Subcategoría no encontrada.");
            }

            var categoryId = Convert.ToInt64(r.GetValue(0));
            var name = r.GetValue(1)?.ToString() ?? "";
            await using var dup = c.CreateCommand();
            // For example, deleting a standard " Rent " is allowed if the category also has
            // "rent", because lower(trim()) is applied to both sides.
            dup.CommandText = """
SELECT COUNT(*) FROM expense_subcategories
WHERE expense_category_id = $c
  AND id != $id
  AND lower(trim(COALESCE(name,''))) = lower(trim($n));
""";
            dup.Parameters.AddWithValue("$c", categoryId);
            dup.Parameters.AddWithValue("$id", subcategoryId);
            dup.Parameters.AddWithValue("$n", name);
            if (Convert.ToInt32(await dup.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false) ?? 0) <= 0)
            {
                throw new InvalidOperationException("Las subcategorías estándar no se pueden eliminar. Actívala o déjala archivada.");
            }
        }

        await using var cmd = c.CreateCommand();
        cmd.CommandText = "DELETE FROM expense_subcategories WHERE id = $id;";
        cmd.Parameters.AddWithValue("$id", subcategoryId);
        if (await cmd.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false) == 0)
        {
            throw new InvalidOperationException("No se pudo eliminar la subcategoría.");
        }
    }

    public async Task MoveExpenseCatalogSubcategoryAsync(long subcategoryId, string direction, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        await using var c = _factory.OpenReadWrite();
        await using var find = c.CreateCommand();
        find.CommandText = "SELECT expense_category_id FROM expense_subcategories WHERE id = $id;";
        find.Parameters.AddWithValue("$id", subcategoryId);
        // A missing row returns null, which becomes 0 and is reported as not found.
        var categoryId = Convert.ToInt64(await find.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false) ?? 0);
        if (categoryId <= 0)
        {
            throw new InvalidOperationException("Subcategoría no encontrada.");
        }

        // Scoping by parent keeps the swap within this subcategory's own category.
        await SwapSortOrderAsync("expense_subcategories", "id", subcategoryId, direction, userScoped: false, "expense_category_id", categoryId, cancellationToken).ConfigureAwait(false);
    }


    /// <summary>
    /// Swaps sort_order between the given row and its nearest neighbour in the chosen direction,
    /// scoped either by user_id or by a parent column. Table and column names go into the SQL text,
    /// while values are bound as parameters.
    /// </summary>
    private async Task SwapSortOrderAsync(string table, string idColumn, long id, string direction, bool userScoped, string parentColumn, long? parentId, CancellationToken ct)
    {
        // Direction is compared after trimming and lower-casing, so " Up" works. Any value other
        // than up or down throws before the database is touched.
        var dir = direction.Trim().ToLowerInvariant();
        if (dir != "up" && dir != "down")
        {
            throw new InvalidOperationException("Dirección inválida.");
        }

        await using var c = _factory.OpenReadWrite();
        await using var cur = c.CreateCommand();
        cur.CommandText = $"SELECT COALESCE(sort_order,0), COALESCE(user_id,1) FROM {table} WHERE {idColumn} = $id;";
        cur.Parameters.AddWithValue("$id", id);
        await using var r = await cur.ExecuteReaderAsync(ct).ConfigureAwait(false);
        if (!await r.ReadAsync(ct).ConfigureAwait(false))
        {
            throw new InvalidOperationException("Registro no encontrado.");
        }

        // Through the COALESCE in the query, a NULL sort_order reads as 0 and a NULL user_id as 1.
        var sort = Convert.ToInt32(r.GetValue(0));
        var userId = Convert.ToInt64(r.GetValue(1));
        await r.DisposeAsync().ConfigureAwait(false);

        await using var neighbor = c.CreateCommand();
        // Up looks for the largest sort_order strictly below the current one, and down for the
        // smallest strictly above it, with name breaking ties. Rows that share the current value
        // are never picked.
        var op = dir == "up" ? "<" : ">";
        var order = dir == "up" ? "DESC" : "ASC";
        var scope = userScoped ? "user_id = $u" : $"{parentColumn} = $p";
        neighbor.CommandText = $"""
SELECT {idColumn}, COALESCE(sort_order,0) FROM {table}
WHERE {scope} AND COALESCE(sort_order,0) {op} $so
ORDER BY COALESCE(sort_order,0) {order}, name ASC
LIMIT 1;
""";
        if (userScoped)
        {
            neighbor.Parameters.AddWithValue("$u", userId);
        }
        else
        {
            neighbor.Parameters.AddWithValue("$p", parentId.GetValueOrDefault());
        }

        neighbor.Parameters.AddWithValue("$so", sort);
        await using var nr = await neighbor.ExecuteReaderAsync(ct).ConfigureAwait(false);
        // No neighbour means the row is already first or last, so the call returns without
        // changes.
        if (!await nr.ReadAsync(ct).ConfigureAwait(false))
        {
            return;
        }

        var otherId = Convert.ToInt64(nr.GetValue(0));
        var otherSort = Convert.ToInt32(nr.GetValue(1));
        await nr.DisposeAsync().ConfigureAwait(false);

        // Example: the current row is at 3 and moves up to a neighbour at 2. This update sets the
        // row to 2, and the next one sets the neighbour to 3.
        await using var swap1 = c.CreateCommand();
        swap1.CommandText = $"UPDATE {table} SET sort_order = $so, updated_at = datetime('now') WHERE {idColumn} = $id;";
        swap1.Parameters.AddWithValue("$so", otherSort);
        swap1.Parameters.AddWithValue("$id", id);
        await swap1.ExecuteNonQueryAsync(ct).ConfigureAwait(false);

        await using var swap2 = c.CreateCommand();
        swap2.CommandText = $"UPDATE {table} SET sort_order = $so, updated_at = datetime('now') WHERE {idColumn} = $id;";
        swap2.Parameters.AddWithValue("$so", sort);
        swap2.Parameters.AddWithValue("$id", otherId);
        await swap2.ExecuteNonQueryAsync(ct).ConfigureAwait(false);
    }

    /// <summary>
    /// The name must be non-blank and at most 120 characters after trimming. The 500-character
    /// description limit is checked on the untrimmed text, and a null description passes.
    /// </summary>
    private static void ValidateCatalogCategory(ExpenseCatalogCategoryWriteData data)
    {
        if (string.IsNullOrWhiteSpace(data.Name) || data.Name.Trim().Length > 120)
        {
            throw new InvalidOperationException("El nombre es obligatorio (máx. 120).");
        }

        if (data.Description is { Length: > 500 })
        {
            throw new InvalidOperationException("La descripción no puede superar 500 caracteres.");
        }
    }

    /// <summary>
    /// Applies the same limits as category validation, to subcategory input.
    /// </summary>
    private static void ValidateCatalogSubcategory(ExpenseCatalogSubcategoryWriteData data)
    {
        if (string.IsNullOrWhiteSpace(data.Name) || data.Name.Trim().Length > 120)
        {
            throw new InvalidOperationException("El nombre es obligatorio (máx. 120).");
        }

        if (data.Description is { Length: > 500 })
        {
            throw new InvalidOperationException("La descripción no puede superar 500 caracteres.");
        }
    }

    /// <summary>
    /// Null becomes active, and the input is trimmed and lower-cased, so "Archived " gives
    /// "archived". Any value outside active, inactive and archived falls back to active.
    /// </summary>
    private static string NormalizeStatus(string status)
    {
        var normalized = (status ?? "active").Trim().ToLowerInvariant();
        return normalized is "active" or "inactive" or "archived" ? normalized : "active";
    }

    /// <summary>
    /// Lower-cases the name and keeps Unicode letters and digits. Spaces, hyphens and underscores
    /// become a single hyphen that is never leading or doubled, and other characters are dropped.
    /// "Café &amp; Bar__2" gives "café-bar-2", and a name with no letters or digits gives
    /// "categoria".
    /// </summary>
    private static string Slugify(string name)
    {
        var lowered = name.Trim().ToLowerInvariant();
        var sb = new StringBuilder(lowered.Length);
        foreach (var ch in lowered)
        {
            if (char.IsLetterOrDigit(ch))
            {
                sb.Append(ch);
            }
            else if (ch is ' ' or '-' or '_')
            {
                if (sb.Length > 0 && sb[^1] != '-')
                {
                    sb.Append('-');
                }
            }
        }

        // Trimming removes a trailing hyphen left when the name ends in a separator.
        var slug = sb.ToString().Trim('-');
        return string.IsNullOrWhiteSpace(slug) ? "categoria" : slug;
    }

    /// <summary>
    /// Returns the soft slug of the name if none of this user's categories has it; otherwise it
    /// tries base-2, base-3 and so on. With "food" and "food-2" taken, the result is "food-3".
    /// </summary>
    private static async Task<string> UniqueCategorySlugAsync(SqliteConnection c, long userId, string name, CancellationToken ct)
    {
        var baseSlug = SoftSlug(name);
        var slug = baseSlug;
        var suffix = 2;
        while (true)
        {
            await using var cmd = c.CreateCommand();
            cmd.CommandText = "SELECT COUNT(*) FROM expense_categories WHERE user_id = $u AND slug = $s;";
            cmd.Parameters.AddWithValue("$u", userId);
            cmd.Parameters.AddWithValue("$s", slug);
            if (Convert.ToInt64(await cmd.ExecuteScalarAsync(ct).ConfigureAwait(false) ?? 0) == 0)
            {
                return slug;
            }

            slug = $"{baseSlug}-{suffix++}";
        }
    }

    /// <summary>
    /// Uses the same probing as for categories, but checks uniqueness only within one category.
    /// </summary>
    private static async Task<string> UniqueSubcategorySlugAsync(SqliteConnection c, long categoryId, string name, CancellationToken ct)
    {
        var baseSlug = SoftSlug(name);
        var slug = baseSlug;
        var suffix = 2;
        while (true)
        {
            await using var cmd = c.CreateCommand();
            cmd.CommandText = "SELECT COUNT(*) FROM expense_subcategories WHERE expense_category_id = $c AND slug = $s;";
            cmd.Parameters.AddWithValue("$c", categoryId);
            cmd.Parameters.AddWithValue("$s", slug);
            if (Convert.ToInt64(await cmd.ExecuteScalarAsync(ct).ConfigureAwait(false) ?? 0) == 0)
            {
                return slug;
            }

            slug = $"{baseSlug}-{suffix++}";
        }
    }

    /// <summary>
    /// Returns the next sort position among the user's categories: the highest existing sort_order
    /// plus 1, or 1 when the user has none.
    /// </summary>
    private static async Task<int> NextCategorySortAsync(SqliteConnection c, long userId, CancellationToken ct)
    {
        await using var cmd = c.CreateCommand();
        cmd.CommandText = "SELECT COALESCE(MAX(sort_order),0) FROM expense_categories WHERE user_id = $u;";
        cmd.Parameters.AddWithValue("$u", userId);
        return Convert.ToInt32(await cmd.ExecuteScalarAsync(ct).ConfigureAwait(false) ?? 0) + 1;
    }

    /// <summary>
    /// Returns the next sort position within a category, computed the same way as for categories.
    /// </summary>
    private static async Task<int> NextSubcategorySortAsync(SqliteConnection c, long categoryId, CancellationToken ct)
    {
        await using var cmd = c.CreateCommand();
        cmd.CommandText = "SELECT COALESCE(MAX(sort_order),0) FROM expense_subcategories WHERE expense_category_id = $c;";
        cmd.Parameters.AddWithValue("$c", categoryId);
        return Convert.ToInt32(await cmd.ExecuteScalarAsync(ct).ConfigureAwait(false) ?? 0) + 1;
    }
}
