/*
 * Inserts the standard expense categories, their subcategories and the standard asset types for
 * every user, in one transaction per user. Each statement is an INSERT ... SELECT guarded by NOT
 * EXISTS, so a second run adds only what is missing and never updates or revives a row the user
 * already has. Categories match by slug, subcategories by case-insensitive name within their
 * category, and asset types by legacy_key. ExecAsync binds each statement to the user's
 * transaction, and Slug builds subcategory slugs from their display names.
 */
using System.Text.Json;
using Galnovex.Application.ReadModels;
using Microsoft.Data.Sqlite;

namespace Galnovex.Infrastructure.Persistence;

/// <summary>Standard expense category with its subcategories, in display order.</summary>
internal sealed record StandardExpenseCategoryDef(
    string Key, string Name, string Icon, string Color, string Description, IReadOnlyList<string> Subcategories);

/// <summary>
/// Gives every user the standard catalogs of <see cref="StandardCatalogDefinitions"/> (expense
/// categories with subcategories, asset types). Idempotent: an entry the user already has, even
/// archived or deleted, is left alone. Capital funds are not seeded here; the onboarding wizard
/// offers them.
/// </summary>
public sealed class OfficialCatalogSeeder
{
    private readonly SqliteConnectionFactory _factory;

    public OfficialCatalogSeeder(SqliteConnectionFactory factory) => _factory = factory;

    /// <summary>Adds the missing standard catalog rows for every user in the database.</summary>
    public async Task EnsureAsync(CancellationToken ct = default)
    {
        // Without a database file there is nothing to seed, and the method returns before opening
        // a connection.
        if (!_factory.DatabaseExists)
            return;

        await using var c = _factory.OpenReadWrite();
        var users = new List<long>();
        // All user ids are read first, and the reader is disposed before any transaction starts,
        // so the writes below never run while this query is still open on the same connection.
        await using (var q = c.CreateCommand())
        {
            q.CommandText = "SELECT id FROM users ORDER BY id;";
            await using var r = await q.ExecuteReaderAsync(ct).ConfigureAwait(false);
            while (await r.ReadAsync(ct).ConfigureAwait(false))
                users.Add(r.GetInt64(0));
        }

        foreach (var userId in users)
        {
            // If seeding fails for a user, disposing the uncommitted transaction rolls back that
            // user's rows. Users committed earlier keep theirs.
            await using var tx = (SqliteTransaction)await c.BeginTransactionAsync(ct).ConfigureAwait(false);
            await SeedExpenseCategoriesAsync(c, tx, userId, ct).ConfigureAwait(false);
            await SeedAssetTypesAsync(c, tx, userId, ct).ConfigureAwait(false);
            await tx.CommitAsync(ct).ConfigureAwait(false);
        }
    }

    private static async Task SeedExpenseCategoriesAsync(SqliteConnection c, SqliteTransaction tx, long userId, CancellationToken ct)
    {
        // sort_order is 1-based and follows definition order, so three definitions get 1, 2 and 3.
        // An existing category keeps its own sort_order, because matching rows are skipped rather
        // than updated.
        var sort = 0;
        foreach (var def in StandardCatalogDefinitions.ExpenseCategories)
        {
            sort++;
            await ExecAsync(c, tx, """
INSERT INTO expense_categories (user_id, slug, name, description, icon, color, is_standard, status, sort_order, created_at, updated_at)
SELECT $u, $slug, $n, $d, $i, $c, 1, 'active', $so, datetime('now'), datetime('now')
WHERE NOT EXISTS (SELECT 1 FROM expense_categories WHERE user_id = $u AND slug = $slug);
""", ct, ("$u", userId), ("$slug", def.Key), ("$n", def.Name), ("$d", def.Description), ("$i", def.Icon), ("$c", def.Color), ("$so", sort)).ConfigureAwait(false);

            var subSort = 0;
            foreach (var sub in def.Subcategories)
            {
                subSort++;
                // Selecting from expense_categories ties the subcategory to the category's id by
                // slug, whether the category was just inserted or already existed. The duplicate
                // check compares names without case, so a subcategory with the same name under a
                // different slug still blocks a new one. For example, key "salud" with "Médico /
                // Dentista" gets the slug "salud-medico-dentista".
                await ExecAsync(c, tx, """
INSERT INTO expense_subcategories (user_id, expense_category_id, slug, name, description, is_standard, status, sort_order, created_at, updated_at)
SELECT $u, cat.id, $slug, $n, NULL, 1, 'active', $so, datetime('now'), datetime('now')
FROM expense_categories cat
WHERE cat.user_id = $u AND cat.slug = $cat
  AND NOT EXISTS (SELECT 1 FROM expense_subcategories s
                  WHERE s.user_id = $u AND s.expense_category_id = cat.id AND lower(s.name) = lower($n));
""", ct, ("$u", userId), ("$cat", def.Key), ("$slug", def.Key + "-" + Slug(sub)), ("$n", sub), ("$so", subSort)).ConfigureAwait(false);
            }
        }
    }

    private static async Task SeedAssetTypesAsync(SqliteConnection c, SqliteTransaction tx, long userId, CancellationToken ct)
    {
        foreach (var def in StandardCatalogDefinitions.AssetTypes)
        {
            // When FormFields is a (Key, Label, Placeholder) tuple array it is mapped to
            // AssetTypeFormField objects; otherwise an empty array is used. Either way form_fields
            // receives JSON, "[]" in the empty case, never NULL.
            var fields = def.FormFields is (string Key, string Label, string Placeholder)[] tuples
                ? tuples.Select(f => new AssetTypeFormField { Key = f.Key, Label = f.Label, Placeholder = f.Placeholder }).ToArray()
                : Array.Empty<AssetTypeFormField>();
            // Seeded types always get includes_in_net_worth = 1, and the boolean flags are written
            // as 0/1 integers.
            await ExecAsync(c, tx, """
INSERT INTO asset_types (user_id, name, description, icon, color, category, status, generates_income, includes_in_net_worth,
                         is_depreciable, is_liquid, sort_order, legacy_key, form_fields, created_at, updated_at)
SELECT $u, $n, $d, $i, $c, $cat, 'active', $gi, 1, $dep, $liq, $so, $key, $ff, datetime('now'), datetime('now')
WHERE NOT EXISTS (SELECT 1 FROM asset_types WHERE user_id = $u AND legacy_key = $key);
""", ct, ("$u", userId), ("$n", def.Name), ("$d", def.Description), ("$i", def.Icon), ("$c", def.Color), ("$cat", def.Category),
                ("$gi", def.GeneratesIncome ? 1 : 0), ("$dep", def.IsDepreciable ? 1 : 0), ("$liq", def.IsLiquid ? 1 : 0),
                ("$so", def.SortOrder), ("$key", def.LegacyKey), ("$ff", JsonSerializer.Serialize(fields))).ConfigureAwait(false);
        }
    }

    private static async Task ExecAsync(SqliteConnection c, SqliteTransaction tx, string sql, CancellationToken ct, params (string Name, object? Value)[] args)
    {
        await using var cmd = c.CreateCommand();
        // Microsoft.Data.Sqlite requires a command on a connection with an open transaction to be
        // enlisted in that transaction; otherwise execution throws.
        cmd.Transaction = tx;
        cmd.CommandText = sql;
        foreach (var (name, value) in args)
            cmd.Parameters.AddWithValue(name, value ?? DBNull.Value);
        await cmd.ExecuteNonQueryAsync(ct).ConfigureAwait(false);
    }

    /// <summary>Lower-case ASCII-ish slug: letters and digits kept, runs of other characters become one dash.</summary>
    private static string Slug(string name)
    {
        var sb = new System.Text.StringBuilder();
        // FormD splits an accented letter into its base letter and a combining mark. The mark is
        // not an ASCII letter and is dropped, so "Educación" gives "educacion".
        foreach (var ch in name.Trim().ToLowerInvariant().Normalize(System.Text.NormalizationForm.FormD))
        {
            // Whitespace, '-', '_' and '/' add one dash, unless the slug is still empty or already
            // ends in a dash; any other character vanishes without a dash. Traces: "Médico /
            // Dentista" gives "medico-dentista", and "A & B" gives "a-b".
            if (char.IsAsciiLetterOrDigit(ch)) sb.Append(ch);
            else if (char.IsWhiteSpace(ch) || ch is '-' or '_' or '/') { if (sb.Length > 0 && sb[^1] != '-') sb.Append('-'); }
        }

        // Trimming removes a dash left by trailing separators, so "Hogar /" gives "hogar". A name
        // with no ASCII letter or digit yields an empty slug.
        return sb.ToString().Trim('-');
    }
}
