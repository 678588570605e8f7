/*
 * Builds the initial-setup checklist for one user by running one existence query per entry in
 * Checks against an open SQLite connection, in order. It then summarises the results into a panel
 * with counts, a rounded percentage and a completion flag. EmptyPanel yields the same items
 * without querying, with every value left at its default.
 */
using Galnovex.Application.ReadModels;
using Microsoft.Data.Sqlite;

namespace Galnovex.Infrastructure.Persistence;

/// <summary>
/// Initial setup checklist: one existence probe per required entity.
/// </summary>
internal static class InitialSetupReadinessReader
{
    /// <summary>
    /// Each probe selects at most one row, filtered by the $u parameter, and any returned row marks
    /// the item as configured. Key, Label and NavTag are copied unchanged onto the item.
    /// </summary>
    private static readonly (string Key, string Label, string NavTag, string ProbeSql)[] Checks =
    {
        ("income_source", "Fuente de Ingreso", "income-sources", """
SELECT 1 FROM income_sources
WHERE user_id = $u AND COALESCE(is_active, 1) = 1
LIMIT 1;
"""),
        ("financial_origin", "Origen de Ingreso", "financial-origins", """
SELECT 1 FROM financial_origins
WHERE user_id = $u AND archived_at IS NULL
LIMIT 1;
"""),
        ("payment_method", "Método de Pago", "payment-methods", """
SELECT 1 FROM payment_methods
WHERE user_id = $u AND status = 'active'
LIMIT 1;
"""),
        ("capital_fund", "Fondo de Capital", "funds", """
SELECT 1 FROM capital_funds
WHERE user_id = $u AND status = 'active' AND deleted_at IS NULL
LIMIT 1;
"""),
        ("money_vault", "Bóveda", "money-vaults", """
SELECT 1 FROM money_vaults
WHERE user_id = $u AND status = 'active'
LIMIT 1;
"""),
        ("income_category", "Categoría de Ingreso", "categories", """
SELECT 1 FROM expense_categories
WHERE user_id = $u AND status = 'active'
LIMIT 1;
""")
    };

    public static async Task<SettingsReadinessPanel> LoadAsync(
        SqliteConnection connection,
        long userId,
        CancellationToken cancellationToken = default)
    {
        var items = new List<SettingsReadinessItem>(Checks.Length);
        foreach (var (key, label, navTag, sql) in Checks)
        {
            var ok = await ExistsAsync(connection, sql, userId, cancellationToken).ConfigureAwait(false);
            items.Add(new SettingsReadinessItem { Key = key, Label = label, NavTag = navTag, Configured = ok });
        }

        var configured = items.Count(i => i.Configured);
        var total = items.Count;
        // Rounds to the nearest integer, so 1 of 6 configured is 16.67 and is shown as 17. An
        // empty list would count as 100.
        var percent = total > 0 ? (int)Math.Round(configured * 100.0 / total) : 100;
        return new SettingsReadinessPanel
        {
            Complete = configured == total,
            Configured = configured,
            Total = total,
            Percentage = percent,
            Items = items
        };
    }

    public static SettingsReadinessPanel EmptyPanel() => new()
    {
        Items = Checks.Select(c => new SettingsReadinessItem { Key = c.Key, Label = c.Label, NavTag = c.NavTag }).ToList()
    };

    private static async Task<bool> ExistsAsync(SqliteConnection c, string sql, long userId, CancellationToken ct)
    {
        try
        {
            await using var cmd = c.CreateCommand();
            cmd.CommandText = sql;
            cmd.Parameters.AddWithValue("$u", userId);
            var scalar = await cmd.ExecuteScalarAsync(ct).ConfigureAwait(false);
            // When no row matches, ExecuteScalarAsync returns null, so only a real row counts as
            // configured.
            return scalar is not null and not DBNull;
        }
        catch (SqliteException)
        {
            // A failing probe, such as one against a missing table, reports its item as
            // unconfigured instead of failing the whole panel. Cancellation and other exceptions
            // still propagate.
            return false;
        }
    }
}
