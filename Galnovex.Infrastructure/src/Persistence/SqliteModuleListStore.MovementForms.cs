/*
 * Reads stored incomes and expenses back out of SQLite, both as income rows for the incomes list
 * and as the values an edit form starts from for a single income or expense. The form loaders
 * return null when the database file is absent or the id has no row. The expense loader first
 * ensures the expense-funding schema on a short-lived read-write connection, then reads on a
 * read-only connection. Date text is cut to its first ten characters before parsing. The list
 * falls back to no date, while ParseDay falls back to today.
 */
using Galnovex.Application.Abstractions;
using Galnovex.Application.ReadModels;
using Galnovex.Domain.Finance;
using Microsoft.Data.Sqlite;
using System.Globalization;

namespace Galnovex.Infrastructure.Persistence;

/// <summary>Income rows of the incomes list, and the stored income or expense an edit form starts from.</summary>
public sealed partial class SqliteModuleListStore : IModuleListStore
{
    /// <summary>Incomes as the engine writes them (source, method, currency), newest first.</summary>
    private static async Task<IReadOnlyList<IncomeDetailRow>> QueryIncomeRowsAsync(SqliteConnection c, long userId, CancellationToken ct)
    {
        await using var cmd = c.CreateCommand();
        // Rows marked by either deleted_at or removed_at are skipped. The source name falls back
        // to the income's own source text, an empty description falls back to name, and currency
        // defaults to COP. The list is capped at 500 rows, with ties on received_at broken by id
        // descending.
        cmd.CommandText = """
SELECT i.id, COALESCE(s.name, i.source, ''), COALESCE(i.income_source_id, ''), COALESCE(s.color, ''), COALESCE(s.icon, ''),
       COALESCE(NULLIF(i.description, ''), i.name, ''), COALESCE(i.amount, 0), COALESCE(i.currency, 'COP'),
       i.received_at, COALESCE(i.is_recurring, 0), COALESCE(pm.name, '')
FROM incomes i
LEFT JOIN income_sources s ON s.id = i.income_source_id
LEFT JOIN payment_methods pm ON pm.id = i.payment_method_id
WHERE i.user_id = $u AND COALESCE(i.deleted_at, '') = '' AND COALESCE(i.removed_at, '') = ''
ORDER BY i.received_at DESC, i.id DESC
LIMIT 500;
""";
        cmd.Parameters.AddWithValue("$u", userId);
        var rows = new List<IncomeDetailRow>();
        await using var r = await cmd.ExecuteReaderAsync(ct).ConfigureAwait(false);
        while (await r.ReadAsync(ct).ConfigureAwait(false))
        {
            // Only the leading ten characters are parsed, so a date-time text keeps just its date
            // part. Null, shorter or unparseable text gives a null date, which is displayed as a
            // dash.
            var raw = r.IsDBNull(8) ? "" : r.GetString(8);
            DateOnly? date = raw.Length >= 10 && DateOnly.TryParse(raw[..10], CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d : null;
            // Empty colour, icon and method values get fixed defaults, and IsRecurring is true
            // only when the stored flag is exactly 1.
            rows.Add(new IncomeDetailRow
            {
                Id = r.GetInt64(0),
                Fuente = r.GetString(1),
                FuenteId = r.GetValue(2).ToString() ?? "",
                FuenteColor = r.GetString(3) is { Length: > 0 } color ? color : "#94A3B8",
                FuenteIcon = r.GetString(4) is { Length: > 0 } icon ? icon : "wallet",
                Descripcion = r.GetString(5),
                Amount = Convert.ToDecimal(r.GetValue(6), CultureInfo.InvariantCulture),
                Moneda = r.GetString(7),
                Fecha = date?.ToString("d MMM yyyy", EsCo) ?? "—",
                DueDate = date,
                IsRecurring = Convert.ToInt64(r.GetValue(9)) == 1,
                Metodo = r.GetString(10) is { Length: > 0 } method ? method : "—",
            });
        }
        return rows;
    }

    /// <summary>The stored income as the form saves it, with its vault reservations as percentages; null when missing.</summary>
    public async Task<IncomeWriteData?> LoadIncomeFormAsync(long incomeId, CancellationToken cancellationToken = default)
    {
        // Without a database file, null is returned before any connection is opened.
        if (!_paths.DatabaseExists)
            return null;
        await using var c = _factory.OpenReadOnly();
        IncomeWriteData data;
        await using (var cmd = c.CreateCommand())
        {
            // A null income_source_id comes back as 0, and an empty description falls back to
            // name.
            cmd.CommandText = """
SELECT COALESCE(amount, 0), COALESCE(NULLIF(description, ''), name, ''), received_at, COALESCE(income_source_id, 0),
       COALESCE(currency, 'COP'), COALESCE(is_recurring, 0), payment_method_id, financial_origin_id
FROM incomes WHERE id = $id;
""";
            cmd.Parameters.AddWithValue("$id", incomeId);
            await using var r = await cmd.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);
            // An unknown id returns null, and the vault query never runs.
            if (!await r.ReadAsync(cancellationToken).ConfigureAwait(false))
                return null;
            data = new IncomeWriteData(
                Convert.ToDecimal(r.GetValue(0), CultureInfo.InvariantCulture),
                r.GetString(1),
                ParseDay(r.IsDBNull(2) ? null : r.GetString(2)),
                Convert.ToInt64(r.GetValue(3)),
                r.GetString(4),
                Convert.ToInt64(r.GetValue(5)) == 1,
                r.IsDBNull(6) ? null : r.GetInt64(6),
                r.IsDBNull(7) ? null : r.GetInt64(7));
        }

        // Each vault's income reservations are summed and expressed as a percent of the income
        // amount, rounded to two decimals. For example, 250 000 reserved from 1 000 000 gives
        // 25.00. When the amount is zero or negative, no percentages are added and the dictionary
        // stays empty.
        var vaults = new Dictionary<long, decimal>();
        await using (var cmd = c.CreateCommand())
        {
            cmd.CommandText = """
SELECT money_vault_id, SUM(amount) FROM money_vault_movements
WHERE income_id = $id AND type = 'income_reservation' GROUP BY money_vault_id;
""";
            cmd.Parameters.AddWithValue("$id", incomeId);
            await using var r = await cmd.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);
            while (await r.ReadAsync(cancellationToken).ConfigureAwait(false))
                if (data.Amount > 0)
                    vaults[r.GetInt64(0)] = Math.Round(Convert.ToDecimal(r.GetValue(1), CultureInfo.InvariantCulture) / data.Amount * 100m, 2);
        }
        return data with { VaultPercentages = vaults };
    }

    /// <summary>The stored expense as the form saves it; null when missing.</summary>
    public async Task<ExpenseWriteData?> LoadExpenseFormAsync(long expenseId, CancellationToken cancellationToken = default)
    {
        if (!_paths.DatabaseExists)
            return null;
        // The schema step gets its own read-write connection, which is disposed before the
        // read-only connection opens.
        await using (var write = _factory.OpenReadWrite())
            await SqliteExpenseFunding.EnsureSchemaAsync(write, cancellationToken).ConfigureAwait(false);
        await using var c = _factory.OpenReadOnly();
        await using var cmd = c.CreateCommand();
        // A null payment_status reads as 'paid' and a null commits_liquidity as 1, so liquidity
        // commitment defaults to true.
        cmd.CommandText = """
SELECT COALESCE(amount, 0), COALESCE(description, ''), spent_at, COALESCE(payment_status, 'paid'), COALESCE(commits_liquidity, 1),
       nature, currency, category, category_group, subcategory, COALESCE(is_recurring, 0), frequency,
       project_id, capital_fund_id, money_vault_id, goal_id, financial_origin_id, payment_method_id, priority, notes, attachment_path,
       recurrence_starts_at, recurrence_ends_at, recurrence_status
FROM expenses WHERE id = $id;
""";
        cmd.Parameters.AddWithValue("$id", expenseId);
        await using var r = await cmd.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);
        if (!await r.ReadAsync(cancellationToken).ConfigureAwait(false))
            return null;
        // Text turns SQL NULL into null and any other value into its string. Id converts any
        // non-null value to long.
        string? Text(int i) => r.IsDBNull(i) ? null : r.GetValue(i).ToString();
        long? Id(int i) => r.IsDBNull(i) ? null : Convert.ToInt64(r.GetValue(i));
        // Recurrence start and end stay null when absent instead of falling back to today, as
        // spent_at does through ParseDay.
        return new ExpenseWriteData(
            Convert.ToDecimal(r.GetValue(0), CultureInfo.InvariantCulture),
            r.GetString(1),
            ParseDay(Text(2)),
            r.GetString(3),
            Convert.ToInt64(r.GetValue(4)) != 0,
            Text(5), Text(6), Text(7), Text(8), Text(9),
            Convert.ToInt64(r.GetValue(10)) == 1,
            Text(11),
            Text(21) is null ? null : ParseDay(Text(21)), Text(22) is null ? null : ParseDay(Text(22)), Text(23),
            ProjectId: Id(12), CapitalFundId: Id(13), MoneyVaultId: Id(14), GoalId: Id(15),
            FinancialOriginId: Id(16), PaymentMethodId: Id(17), Priority: Text(18), Notes: Text(19), AttachmentPath: Text(20));
    }

    /// <summary>
    /// This parses the first ten characters in the invariant culture. Null, short or unparseable
    /// input yields today's local date, so a stored income or expense without a valid date opens on
    /// today.
    /// </summary>
    private static DateOnly ParseDay(string? raw) =>
        raw is { Length: >= 10 } && DateOnly.TryParse(raw[..10], CultureInfo.InvariantCulture, DateTimeStyles.None, out var day)
            ? day
            : DateOnly.FromDateTime(DateTime.Today);
}
