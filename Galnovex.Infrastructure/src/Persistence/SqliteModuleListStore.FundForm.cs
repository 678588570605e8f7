/*
 * Loads one capital fund by id as CapitalFundWriteData for the edit form, and returns null when
 * the database file or the row is missing.
 */
using Galnovex.Application.Abstractions;
using Galnovex.Domain.Finance;

namespace Galnovex.Infrastructure.Persistence;

/// <summary>The stored capital fund a fund edit form starts from.</summary>
public sealed partial class SqliteModuleListStore : IModuleListStore
{
    /// <summary>The fund as SaveCapitalFund writes it (deleted funds too); null when missing.</summary>
    public async Task<CapitalFundWriteData?> LoadCapitalFundFormAsync(long fundId, CancellationToken cancellationToken = default)
    {
        if (!_paths.DatabaseExists)
            return null;
        await using var c = _factory.OpenReadOnly();
        await using var cmd = c.CreateCommand();
        // COALESCE supplies the form defaults: the wallet icon, "#6D5DF6", active status, medium
        // priority, 0 % and automatic assignments on. Status and priority are lower-cased. The
        // query filters by id alone, with no user or deleted_at condition.
        cmd.CommandText = """
SELECT COALESCE(name, ''), COALESCE(description, ''), COALESCE(icon, 'wallet'), COALESCE(color, '#6D5DF6'),
       lower(COALESCE(status, 'active')), lower(COALESCE(priority, 'medium')), COALESCE(default_percentage, 0),
       financial_purpose_id, primary_goal_id, COALESCE(sort_order, 0), COALESCE(notes, ''), COALESCE(allows_automatic_assignments, 1)
FROM capital_funds WHERE id = $id;
""";
        cmd.Parameters.AddWithValue("$id", fundId);
        await using var r = await cmd.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);
        if (!await r.ReadAsync(cancellationToken).ConfigureAwait(false))
            return null;
        // Numeric columns go through Convert because SQLite may return them as integer or real.
        // The two nullable ids stay null, and the 0/1 flag becomes a bool that is true for any
        // non-zero value.
        return new CapitalFundWriteData(
            r.GetString(0), r.GetString(1), r.GetString(2), r.GetString(3), r.GetString(4), r.GetString(5),
            Convert.ToDecimal(r.GetValue(6)),
            r.IsDBNull(7) ? null : r.GetInt64(7),
            r.IsDBNull(8) ? null : r.GetInt64(8),
            Convert.ToInt32(r.GetValue(9)), r.GetString(10),
            Convert.ToInt64(r.GetValue(11)) != 0);
    }
}
