using Galnovex.Domain.Finance;
using Microsoft.Data.Sqlite;

namespace Galnovex.Infrastructure.Persistence;

/// <summary>
/// Consulta SQL manual de riesgo de proyecto.
///
/// Por proyecto:
///   Paid         = SUM(project_payments.amount) WHERE income_id IS NOT NULL
///   Expenses     = SUM(expenses.amount)         WHERE payment_status='paid'
///   Distributed  = SUM(capital_utilities.distributed_amount) JOIN project_payments ON income_id
///   NetUtility   = max(Paid − Expenses, 0)
///   Assignable   = max(NetUtility − Distributed, 0)
/// </summary>
internal static class SqliteProjectAssignable
{
    /// <summary>
    /// Devuelve el mapa projectId → assignable.
    /// </summary>
    public static async Task<Dictionary<long, decimal>> LoadAsync(SqliteConnection c, SqliteTransaction tx, CancellationToken ct)
    {
        var details = await LoadDetailsAsync(c, tx, ct).ConfigureAwait(false);
        return details.ToDictionary(kv => kv.Key, kv => kv.Value.Assignable);
    }

    /// <summary>
    /// Detalle económico completo del proyecto (paid, expenses,
    /// distributed, netUtility, assignable).
    /// </summary>
    public static async Task<Dictionary<long, ProjectCash>> LoadDetailsAsync(SqliteConnection c, SqliteTransaction tx, CancellationToken ct)
    {
        // Payments without an income link are excluded, so only cash tied to an income counts as
        // received.
        var payments = await LoadSumByProjectAsync(c, tx,
            @"SELECT project_id, COALESCE(SUM(amount), 0)
FROM project_payments
WHERE project_id IS NOT NULL AND income_id IS NOT NULL
GROUP BY project_id;", ct).ConfigureAwait(false);

        var expenses = await LoadSumByProjectAsync(c, tx,
            @"SELECT project_id, COALESCE(SUM(amount), 0)
FROM expenses
WHERE project_id IS NOT NULL
  AND payment_status = 'paid'
GROUP BY project_id;", ct).ConfigureAwait(false);

        // Only utilities whose source type contains "Income" are joined to payments; a utility
        // matching several payments of one project is counted once for that project.
        var distributed = await LoadSumByProjectAsync(c, tx,
            @"SELECT x.project_id, COALESCE(SUM(x.distributed_amount), 0)
FROM (SELECT DISTINCT u.id, pp.project_id, u.distributed_amount
FROM capital_utilities u
INNER JOIN project_payments pp
    ON pp.income_id = u.sourceable_id
   AND u.sourceable_type LIKE '%Income%'
WHERE pp.project_id IS NOT NULL) x
GROUP BY x.project_id;", ct).ConfigureAwait(false);

        var names = await LoadProjectNamesAsync(c, tx, ct).ConfigureAwait(false);

        // A project appears if it has any of the three sums; missing sums default to 0.
        var ids = payments.Keys.Union(expenses.Keys).Union(distributed.Keys);

        var result = new Dictionary<long, ProjectCash>();

        foreach (var id in ids)
        {
            // Each input is rounded before subtraction so the derived figures come from the same
            // two-decimal values that are returned.
            var paid = Snapshot(payments.GetValueOrDefault(id));
            var exp = Snapshot(expenses.GetValueOrDefault(id));
            var dist = Snapshot(distributed.GetValueOrDefault(id));

            // Net is floored at zero before distributions are subtracted, so losses never raise
            // the distributed figure into a negative assignable. Example: paid 100, expenses 150,
            // distributed 20 gives net 0 and assignable 0.
            var net = Snapshot(Math.Max(0m, paid - exp));
            // Example: paid 1000, expenses 400, distributed 250 gives net 600 and assignable 350.
            var assignable = Snapshot(Math.Max(0m, net - dist));

            names.TryGetValue(id, out var name);

            result[id] = new ProjectCash(
                id,
                string.IsNullOrWhiteSpace(name) ? $"Proyecto #{id}" : name,
                paid,
                exp,
                dist,
                net,
                assignable);
        }

        return result;
    }

    /// <summary>
    /// Disponible de distribución de UNA utilidad en SQL puro.
    ///
    /// Resuelve la utilidad → proyecto a través de la cadena:
    /// capital_utilities.sourceable_id → project_payments.income_id y
    /// obtiene el assignable del proyecto. Si la utilidad no se puede
    /// asociar a un proyecto (o falla la lectura) devuelve
    /// <see cref="decimal.MaxValue"/>.
    /// </summary>
    public static async Task<decimal> ForUtilityAsync(SqliteConnection c, SqliteTransaction tx, long utilityId, CancellationToken ct)
    {
        try
        {
            long? projectId = null;
            await using (var q = c.CreateCommand())
            {
                q.Transaction = tx;
                q.CommandText =
                    @"SELECT pp.project_id
FROM capital_utilities u
INNER JOIN project_payments pp
    ON pp.income_id = u.sourceable_id
   AND u.sourceable_type LIKE '%Income%'
WHERE u.id = $id
LIMIT 1;";
                q.Parameters.AddWithValue("$id", utilityId);
                var r = await q.ExecuteScalarAsync(ct).ConfigureAwait(false);
                if (r is not null && r is not DBNull)
                    projectId = Convert.ToInt64(r);
            }

            // A utility that matches no income-linked payment yields decimal.MaxValue here, so
            // callers see it as unlimited rather than blocked.
            if (!projectId.HasValue) return decimal.MaxValue;

            var map = await LoadAsync(c, tx, ct).ConfigureAwait(false);
            // A project found by the join but absent from the map, for example one with no sums at
            // all, returns 0, unlike the unmatched case above.
            return map.GetValueOrDefault(projectId.Value);
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch
        {
            // Any other failure, such as a database without project_payments, is reported as
            // decimal.MaxValue, the same value as an unresolved project.
            return decimal.MaxValue;
        }
    }

    private static async Task<Dictionary<long, string>> LoadProjectNamesAsync(
        SqliteConnection c,
        SqliteTransaction tx,
        CancellationToken ct)
    {
        var map = new Dictionary<long, string>();
        try
        {
            await using var cmd = c.CreateCommand();
            cmd.Transaction = tx;
            cmd.CommandText = @"SELECT id, COALESCE(name,'') FROM projects;";
            await using var r = await cmd.ExecuteReaderAsync(ct).ConfigureAwait(false);
            while (await r.ReadAsync(ct).ConfigureAwait(false))
            {
                map[Convert.ToInt64(r.GetValue(0))] = r.GetValue(1)?.ToString() ?? "";
            }
        }
        catch { }
        return map;
    }

    private static async Task<Dictionary<long, decimal>> LoadSumByProjectAsync(
        SqliteConnection c,
        SqliteTransaction tx,
        string sql,
        CancellationToken ct)
    {
        var map = new Dictionary<long, decimal>();
        try
        {
            await using var cmd = c.CreateCommand();
            cmd.Transaction = tx;
            cmd.CommandText = sql;

            await using var r = await cmd.ExecuteReaderAsync(ct).ConfigureAwait(false);
            while (await r.ReadAsync(ct).ConfigureAwait(false))
            {
                // Rows with a null project id are skipped; the queries already filter them, so
                // this only guards the key conversion.
                if (r.IsDBNull(0)) continue;
                var pid = Convert.ToInt64(r.GetValue(0));
                var sum = Convert.ToDecimal(r.GetValue(1));
                // Each query groups by project, so a key appears once and the assignment never
                // overwrites a real sum.
                map[pid] = sum;
            }
        }
        catch { }
        return map;
    }

    /// <summary>
    /// Redondeo identidad de <see cref="SnapshotIdentity.Round2"/>.
    /// </summary>
    private static decimal Snapshot(decimal value) => SnapshotIdentity.Round2(value);

    /// <summary>
    /// Detalle del riesgo de un proyecto.
    /// </summary>
    public readonly record struct ProjectCash(
        long ProjectId,
        string Name,
        decimal Paid,
        decimal Expenses,
        decimal Distributed,
        decimal NetUtility,
        decimal Assignable);
}
