/*
 * Stores the create, update, archive and delete writes for asset types and user expense categories
 * in SQLite, and holds the helpers that check and bind asset rows. Every public method first calls
 * EngineWriteGate.EnsureInside, then opens its own read-write connection from _factory and runs
 * parameterized commands on it. The asset helpers run in a set order: ReadAssetFundIdAsync gives
 * the fund used by EnsureAssetCatalogValidAsync, and BindAssetParams turns an AssetWriteData into
 * SQL parameters. Inserts return the new row id from a trailing last_insert_rowid() in the same
 * command, and updates or deletes that touch no row throw InvalidOperationException.
 */
using System.Globalization;
using System.Text.Json;
using Galnovex.Domain.Finance;
using Microsoft.Data.Sqlite;

namespace Galnovex.Infrastructure.Persistence;

/// <summary>
/// Primera escritura del motor vivo: CRUD de activos. SQL 100% parametrizado,
/// columna dinámica <c>asset_type_id</c> + columna legacy <c>type</c> (CHECK)
/// mapeada desde el catálogo (<c>legacy_key</c>).
/// </summary>
public sealed partial class SqliteFinancialMutationStore : IFinancialMutationStore
{
    /// <summary>ID del fondo actual de un recurso en edición (opcional). Null para creación.</summary>
    private static async Task<long?> ReadAssetFundIdAsync(SqliteConnection c, long assetId, CancellationToken ct)
    {
        await using var cmd = c.CreateCommand();
        cmd.CommandText = "SELECT capital_fund_id FROM assets WHERE id = $id LIMIT 1;";
        cmd.Parameters.AddWithValue("$id", assetId);
        object? v = await cmd.ExecuteScalarAsync(ct);
        // Returns null both when no asset has this id and when its capital_fund_id column is NULL,
        // so callers cannot tell these two cases apart.
        return v is null or DBNull ? null : Convert.ToInt64(v);
    }


    /// <summary>
    /// Validación defensiva del catálogo antes de cada escritura: el tipo
    /// debe existir y estar activo; si se envía fondo, debe existir y estar
    /// activo (o ser el fondo actual del recurso en edición). Misma conexión.
    /// </summary>
    private static async Task EnsureAssetCatalogValidAsync(
        Microsoft.Data.Sqlite.SqliteConnection c,
        Galnovex.Domain.Finance.AssetWriteData data,
        long? editingFundId,
        CancellationToken ct)
    {
        // The type must exist, must not be soft-deleted (deleted_at IS NULL only), and must have a
        // status that reads 'active' in any case. A NULL status counts as active through COALESCE.
        await using (var typeCmd = c.CreateCommand())
        {
            typeCmd.CommandText = @"SELECT COUNT(*) FROM asset_types
WHERE id = $id AND deleted_at IS NULL
  AND lower(COALESCE(status,'active')) = 'active';";
            typeCmd.Parameters.AddWithValue("$id", data.AssetTypeId!.Value);
            int count = Convert.ToInt32(await typeCmd.ExecuteScalarAsync(ct) ?? 0L);
            if (count <= 0)
            {
                throw new InvalidOperationException(
                    "El tipo de activo seleccionado no es válido.");
            }
        }

        // A missing or non-positive fund id skips the fund check, which matches BindAssetParams
        // storing 0 as NULL.
        if (!data.CapitalFundId.HasValue || data.CapitalFundId.Value <= 0)
        {
            return; // Sin fondo es válido
        }

        await using var fundCmd = c.CreateCommand();
        // Unlike the type query, a fund whose deleted_at is an empty string also counts as not
        // deleted. A non-active fund passes only when it is the asset's current fund.
        fundCmd.CommandText = @"SELECT COUNT(*) FROM capital_funds
WHERE id = $id
  AND (deleted_at IS NULL OR deleted_at = '')
  AND (
        lower(COALESCE(status,'active')) = 'active'
        OR id = $current
      );";
        fundCmd.Parameters.AddWithValue("$id", data.CapitalFundId.Value);
        // Usar edición actual para no bloquear al modal de edición de un recurso con un fondo cerrado temporal o si el usuario no hace cambios
        fundCmd.Parameters.AddWithValue("$current", editingFundId != null && editingFundId > 0 ? (object)editingFundId.Value : DBNull.Value);
        int fundCount = Convert.ToInt32(await fundCmd.ExecuteScalarAsync(ct) ?? 0L);
        if (fundCount <= 0)
        {
            throw new InvalidOperationException(
                "El fondo de capital seleccionado no es válido.");
        }
    }

    /// <summary>
    /// Maps an asset type id to the legacy key stored in the CHECK-constrained type column. Without
    /// a usable id, it falls back to normalizing the given string.
    /// </summary>
    private static async Task<string> ResolveAssetLegacyTypeAsync(
        Microsoft.Data.Sqlite.SqliteConnection c,
        long? assetTypeId,
        string fallback,
        CancellationToken ct)
    {
        if (assetTypeId is null || assetTypeId <= 0)
        {
            return NormalizeLegacyAssetType(fallback);
        }

        await using var cmd = c.CreateCommand();
        cmd.CommandText = @"SELECT COALESCE(legacy_key, '')
FROM asset_types
WHERE id = $id AND deleted_at IS NULL
LIMIT 1;";
        cmd.Parameters.AddWithValue("$id", assetTypeId.Value);
        // A missing row gives a null scalar and a NULL legacy_key gives ''. Both fall to "other",
        // as does any key not in ValidAssetLegacyKeys. The key is not trimmed before the lookup.
        string? legacy = (await cmd.ExecuteScalarAsync(ct))?.ToString();
        return string.IsNullOrWhiteSpace(legacy) || !ValidAssetLegacyKeys.Contains(legacy)
            ? "other"
            : legacy.ToLowerInvariant();
    }

    private static string NormalizeLegacyAssetType(string? value)
    {
        // For example, " X " becomes "x" and is kept only if "x" is in ValidAssetLegacyKeys. A
        // null value becomes "other".
        string normalized = (value ?? "other").Trim().ToLowerInvariant();
        return ValidAssetLegacyKeys.Contains(normalized) ? normalized : "other";
    }

    /// <summary>
    /// Returns null rather than an empty JSON object, so the details column is stored as NULL when
    /// there is nothing to keep.
    /// </summary>
    private static string? SerializeAssetDetails(IReadOnlyDictionary<string, string>? details)
    {
        if (details is not { Count: > 0 })
        {
            return null;
        }

        // Entries with blank values are dropped and the remaining values are trimmed. For example,
        // {"a":" x ","b":"  "} serializes as {"a":"x"}. Keys are compared ignoring case, so two
        // keys that differ only in case make ToDictionary throw ArgumentException.
        Dictionary<string, string> filtered = details
            .Where(kv => !string.IsNullOrWhiteSpace(kv.Value))
            .ToDictionary(kv => kv.Key, kv => kv.Value.Trim(), StringComparer.OrdinalIgnoreCase);
        return filtered.Count == 0 ? null : JsonSerializer.Serialize(filtered);
    }

    private static void BindAssetParams(
        Microsoft.Data.Sqlite.SqliteCommand cmd,
        long userId,
        AssetWriteData data)
    {
        // $u is bound only for a positive userId, so a caller passing 0 must use SQL that has no
        // $u placeholder.
        if (userId > 0) cmd.Parameters.AddWithValue("$u", userId);
        cmd.Parameters.AddWithValue("$n", data.Name.Trim());
        // The CHECK column only accepts known legacy keys; anything else becomes 'other'.
        cmd.Parameters.AddWithValue("$t", NormalizeLegacyAssetType(data.Type));
        // A blank currency is stored as "COP".
        cmd.Parameters.AddWithValue("$ccy", string.IsNullOrWhiteSpace(data.Currency) ? "COP" : data.Currency.Trim());
        cmd.Parameters.AddWithValue("$cv", data.CurrentValue);
        cmd.Parameters.AddWithValue("$pv", data.PurchaseValue.HasValue ? data.PurchaseValue : DBNull.Value);
        cmd.Parameters.AddWithValue("$pi", data.ProducesIncome ? 1 : 0);
        // Monthly income is stored only when ProducesIncome is true. Otherwise it is NULL even if
        // a value was sent.
        cmd.Parameters.AddWithValue("$mi", data.ProducesIncome && data.MonthlyIncome.HasValue
            ? data.MonthlyIncome
            : DBNull.Value);
        // A fund or type id of 0 is stored as NULL, the same as a missing one.
        cmd.Parameters.AddWithValue("$cf", data.CapitalFundId is null or 0L ? DBNull.Value : data.CapitalFundId);
        cmd.Parameters.AddWithValue("$at", data.AssetTypeId is null or 0L ? DBNull.Value : data.AssetTypeId);
        cmd.Parameters.AddWithValue("$notes", string.IsNullOrWhiteSpace(data.Notes) ? DBNull.Value : data.Notes.Trim());
        // Purchase dates are written as yyyy-MM-dd with the invariant culture, so the stored text
        // does not depend on the thread culture.
        cmd.Parameters.AddWithValue("$pd", data.PurchaseDate.HasValue
            ? data.PurchaseDate.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)
            : DBNull.Value);
        cmd.Parameters.AddWithValue("$details", SerializeAssetDetails(data.Details) ?? (object)DBNull.Value);
    }

    /// <summary>Crea un tipo de activo (<c>asset_type_id</c>).</summary>
    public async Task<long> RegisterAssetTypeAsync(
        long userId,
        AssetTypeWriteData data,
        CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        ValidateAssetType(data);
        await using var c = _factory.OpenReadWrite();
        await using var cmd = c.CreateCommand();
        // Both statements run in one command. The scalar read back is the id that the trailing
        // SELECT returns for the row just inserted.
        cmd.CommandText = @"INSERT INTO asset_types (
    user_id, name, description, icon, color, category, status,
    generates_income, includes_in_net_worth, is_depreciable, is_liquid,
    sort_order, created_at, updated_at
) VALUES (
    $u, $n, $d, $i, $c, $cat, $st, $gi, $nw, $dep, $liq, $so,
    datetime('now'), datetime('now')
);
SELECT last_insert_rowid();";
        BindAssetTypeParams(cmd, userId, data);
        object? v = await cmd.ExecuteScalarAsync(cancellationToken);
        return Convert.ToInt64(v);
    }

    /// <summary>Actualiza un tipo de activo. No modifica <c>user_id</c> ni el slug.</summary>
    public async Task UpdateAssetTypeAsync(
        long assetTypeId,
        AssetTypeWriteData data,
        CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        ValidateAssetType(data);
        await using var c = _factory.OpenReadWrite();
        await using var cmd = c.CreateCommand();
        cmd.CommandText = @"UPDATE asset_types SET
    name = $n, description = $d, icon = $i, color = $c, category = $cat,
    status = $st, generates_income = $gi, includes_in_net_worth = $nw,
    is_depreciable = $dep, is_liquid = $liq, sort_order = $so,
    updated_at = datetime('now')
WHERE id = $id;";
        // Passing 0 leaves $u unbound, because this UPDATE has no user_id placeholder.
        BindAssetTypeParams(cmd, 0L, data);
        cmd.Parameters.AddWithValue("$id", assetTypeId);
        int affected = await cmd.ExecuteNonQueryAsync(cancellationToken);
        // Zero affected rows means no asset type has this id.
        if (affected == 0)
        {
            throw new InvalidOperationException("No se pudo actualizar el tipo de activo.");
        }
    }

    /// <summary>Archiva o restaura un tipo de activo.</summary>
    public async Task ToggleAssetTypeArchiveAsync(
        long assetTypeId,
        CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        await using var c = _factory.OpenReadWrite();
        await using var cmd = c.CreateCommand();
        // The status flips between two values: 'active' in any case, or NULL, becomes 'archived',
        // and any other status, such as 'archived' or 'inactive', becomes 'active'.
        cmd.CommandText = @"UPDATE asset_types
SET status = CASE WHEN lower(COALESCE(status,'active')) = 'active' THEN 'archived' ELSE 'active' END,
    updated_at = datetime('now')
WHERE id = $id;";
        cmd.Parameters.AddWithValue("$id", assetTypeId);
        int affected = await cmd.ExecuteNonQueryAsync(cancellationToken);
        if (affected == 0)
        {
            throw new InvalidOperationException("No se pudo archivar/restaurar el tipo.");
        }
    }

    /// <summary>Elimina un tipo (solo si no tiene activos asociados).</summary>
    public async Task DeleteAssetTypeAsync(
        long assetTypeId,
        CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        await using var c = _factory.OpenReadWrite();
        await using (var check = c.CreateCommand())
        {
            // Counts every asset that references the type, with no deleted_at filter, so
            // soft-deleted assets also block the delete.
            check.CommandText = "SELECT COUNT(*) FROM assets WHERE asset_type_id = $id;";
            check.Parameters.AddWithValue("$id", assetTypeId);
            long n = Convert.ToInt64(await check.ExecuteScalarAsync(cancellationToken) ?? 0L);
            if (n > 0)
            {
                throw new InvalidOperationException(
                    "No se puede eliminar: hay activos asociados. Archívalo en su lugar.");
            }
        }

        // Runs only after the count above is zero. An unknown id passes the check and then fails
        // here with zero affected rows.
        await using var cmd = c.CreateCommand();
        cmd.CommandText = "DELETE FROM asset_types WHERE id = $id;";
        cmd.Parameters.AddWithValue("$id", assetTypeId);
        int affected = await cmd.ExecuteNonQueryAsync(cancellationToken);
        if (affected == 0)
        {
            throw new InvalidOperationException("No se pudo eliminar el tipo de activo.");
        }
    }

    /// <summary>
    /// Only the name is checked: it must not be blank and must be at most 120 characters after
    /// trimming. A name that is 121 characters after trimming fails. Other fields get their
    /// defaults when they are bound.
    /// </summary>
    private static void ValidateAssetType(AssetTypeWriteData data)
    {
        if (string.IsNullOrWhiteSpace(data.Name) || data.Name.Trim().Length > 120)
        {
            throw new InvalidOperationException("El nombre es obligatorio (máx. 120).");
        }
    }

    private static void BindAssetTypeParams(
        Microsoft.Data.Sqlite.SqliteCommand cmd,
        long userId,
        AssetTypeWriteData data)
    {
        // As in BindAssetParams, $u is added only for a positive userId.
        if (userId > 0) cmd.Parameters.AddWithValue("$u", userId);
        cmd.Parameters.AddWithValue("$n", data.Name.Trim());
        cmd.Parameters.AddWithValue("$d", string.IsNullOrWhiteSpace(data.Description)
            ? DBNull.Value
            : data.Description.Trim());
        // Blank optional fields get defaults: icon "layers", the fixed color literal, and category
        // "others".
        cmd.Parameters.AddWithValue("$i", string.IsNullOrWhiteSpace(data.Icon) ? "layers" : data.Icon.Trim());
        cmd.Parameters.AddWithValue("$c", string.IsNullOrWhiteSpace(data.Color) ? "#6D5DF6" : data.Color.Trim());
        cmd.Parameters.AddWithValue("$cat", string.IsNullOrWhiteSpace(data.Category) ? "others" : data.Category.Trim());
        // Status is trimmed and lowercased so that the lower(...) = 'active' comparisons elsewhere
        // match. A blank status becomes "active".
        cmd.Parameters.AddWithValue("$st", string.IsNullOrWhiteSpace(data.Status) ? "active" : data.Status.Trim().ToLowerInvariant());
        // Boolean flags are stored as the integers 1 and 0.
        cmd.Parameters.AddWithValue("$gi", data.GeneratesIncome ? 1 : 0);
        cmd.Parameters.AddWithValue("$nw", data.IncludesInNetWorth ? 1 : 0);
        cmd.Parameters.AddWithValue("$dep", data.IsDepreciable ? 1 : 0);
        cmd.Parameters.AddWithValue("$liq", data.IsLiquid ? 1 : 0);
        cmd.Parameters.AddWithValue("$so", data.SortOrder);
    }

    /// <summary>Crea una categoría personalizada de gastos para un usuario.</summary>
    public async Task<long> RegisterExpenseCatalogCategoryAsync(
        long userId,
        ExpenseCatalogCategoryWriteData data,
        CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        ValidateCatalogCategory(data);
        await using var c = _factory.OpenReadWrite();
        // The slug and the sort position are worked out on the same connection before the insert.
        // UniqueCategorySlugAsync uses the userId and name, and NextCategorySortAsync uses the
        // userId.
        string slug = await UniqueCategorySlugAsync(c, userId, data.Name, cancellationToken).ConfigureAwait(false);
        int sort = await NextCategorySortAsync(c, userId, cancellationToken).ConfigureAwait(false);
        await using var cmd = c.CreateCommand();
        // is_standard is fixed at 0, so categories created here pass the standard check in
        // DeleteExpenseCatalogCategoryAsync.
        cmd.CommandText = @"INSERT INTO expense_categories (
    user_id, slug, name, description, icon, color, is_standard, status, sort_order,
    created_at, updated_at
) VALUES (
    $u, $slug, $n, $d, $i, $c, 0, $st, $so, datetime('now'), datetime('now')
);
SELECT last_insert_rowid();";
        cmd.Parameters.AddWithValue("$u", userId);
        cmd.Parameters.AddWithValue("$slug", slug);
        cmd.Parameters.AddWithValue("$n", data.Name.Trim());
        cmd.Parameters.AddWithValue("$d", string.IsNullOrWhiteSpace(data.Description)
            ? DBNull.Value
            : data.Description.Trim());
        cmd.Parameters.AddWithValue("$i", string.IsNullOrWhiteSpace(data.Icon) ? "layers" : data.Icon.Trim());
        cmd.Parameters.AddWithValue("$c", string.IsNullOrWhiteSpace(data.Color) ? "#6D5DF6" : data.Color.Trim());
        // Status goes through NormalizeStatus here, not the trim-and-lowercase rule used for asset
        // types.
        cmd.Parameters.AddWithValue("$st", NormalizeStatus(data.Status));
        cmd.Parameters.AddWithValue("$so", sort);
        object? v = await cmd.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false);
        return Convert.ToInt64(v);
    }

    /// <summary>Actualiza una categoría (nombre, icono, color, estado). No cambia slug; mueve con el botón de orden.</summary>
    public async Task UpdateExpenseCatalogCategoryAsync(
        long categoryId,
        ExpenseCatalogCategoryWriteData data,
        CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        ValidateCatalogCategory(data);
        await using var c = _factory.OpenReadWrite();
        await using var cmd = c.CreateCommand();
        // The slug, sort_order and user_id are left unchanged; order changes go through
        // MoveExpenseCatalogCategoryAsync.
        cmd.CommandText = @"UPDATE expense_categories SET
    name = $n, description = $d, icon = $i, color = $c, status = $st,
    updated_at = datetime('now')
WHERE id = $id;";
        cmd.Parameters.AddWithValue("$n", data.Name.Trim());
        cmd.Parameters.AddWithValue("$d", string.IsNullOrWhiteSpace(data.Description)
            ? DBNull.Value
            : data.Description.Trim());
        cmd.Parameters.AddWithValue("$i", string.IsNullOrWhiteSpace(data.Icon) ? "layers" : data.Icon.Trim());
        cmd.Parameters.AddWithValue("$c", string.IsNullOrWhiteSpace(data.Color) ? "#6D5DF6" : data.Color.Trim());
        cmd.Parameters.AddWithValue("$st", NormalizeStatus(data.Status));
        cmd.Parameters.AddWithValue("$id", categoryId);
        int affected = await cmd.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
        if (affected == 0)
        {
            throw new InvalidOperationException("No se pudo actualizar la categoría.");
        }
    }

    /// <summary>Activa o desactiva una categoría.</summary>
    public async Task SetExpenseCatalogCategoryStatusAsync(
        long categoryId,
        string status,
        CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        // The status is normalized before the connection is opened.
        string normalized = NormalizeStatus(status);
        await using var c = _factory.OpenReadWrite();
        await using var cmd = c.CreateCommand();
        cmd.CommandText = "UPDATE expense_categories SET status = $st, updated_at = datetime('now') WHERE id = $id;";
        cmd.Parameters.AddWithValue("$st", normalized);
        cmd.Parameters.AddWithValue("$id", categoryId);
        int affected = await cmd.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
        if (affected == 0)
        {
            throw new InvalidOperationException("No se pudo cambiar el estado de la categoría.");
        }
    }

    /// <summary>Elimina una categoría personalizada y sus subcategorías.</summary>
    public async Task DeleteExpenseCatalogCategoryAsync(
        long categoryId,
        CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        await using var c = _factory.OpenReadWrite();
        await using (var check = c.CreateCommand())
        {
            // An unknown id returns a null scalar, which becomes 0 and passes this check. It then
            // fails at the final delete with zero affected rows.
            check.CommandText = "SELECT COALESCE(is_standard,0) FROM expense_categories WHERE id = $id;";
            check.Parameters.AddWithValue("$id", categoryId);
            int standard = Convert.ToInt32(await check.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false) ?? 0);
            if (standard != 0)
            {
                throw new InvalidOperationException("Las categorías estándar no se pueden eliminar.");
            }
        }

        // Subcategories are removed before their parent, so no subcategory row is left pointing at
        // a deleted category.
        await using (var delSubs = c.CreateCommand())
        {
            delSubs.CommandText = "DELETE FROM expense_subcategories WHERE expense_category_id = $id;";
            delSubs.Parameters.AddWithValue("$id", categoryId);
            await delSubs.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
        }

        await using var cmd = c.CreateCommand();
        cmd.CommandText = "DELETE FROM expense_categories WHERE id = $id;";
        cmd.Parameters.AddWithValue("$id", categoryId);
        // Zero affected rows here means the category id did not exist. Any subcategory delete
        // above that ran for that id matched nothing.
        int affected = await cmd.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
        if (affected == 0)
        {
            throw new InvalidOperationException("No se pudo eliminar la categoría.");
        }
    }

    /// <summary>Mueve una categoría arriba o abajo (orden) entre las del mismo usuario.</summary>
    public async Task MoveExpenseCatalogCategoryAsync(
        long categoryId,
        string direction,
        CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        // The reordering is handed to SwapSortOrderAsync with this table, its id column, the
        // category id and the direction string, plus the fixed remaining arguments.
        await SwapSortOrderAsync("expense_categories", "id", categoryId, direction,
            true, null, null, cancellationToken).ConfigureAwait(false);
    }
}
