/*
 * Builds a user's list of capital utilities still pending assignment. Up to 300 non-adjustment
 * rows are read oldest first, and each row is linked to a project through the income map or by
 * name. Rows sharing a project collapse into one entry valued at that project's assignable amount.
 * PendingUtilityAllocator then splits the available capital across the entries, and only entries
 * that receive at least 0.01 are formatted and returned.
 */
using System.Text.Json;
using Galnovex.Application.Abstractions;
using Galnovex.Application.ReadModels;
using Galnovex.Domain.Finance;
using Microsoft.Data.Sqlite;

namespace Galnovex.Infrastructure.Persistence;

public sealed partial class SqliteModuleListStore : IModuleListStore
{
    private static async Task<IReadOnlyList<CapitalUtilityRow>> QueryCapitalUtilitiesAsync(SqliteConnection c, long userId, decimal availableCapital, CancellationToken ct)
    {
        try
        {
            // Destino REAL por renglón de ingreso (income_id), igual que SqliteProjectAssignable: cada renglón
            // se mapea por su propio id al proyecto real que lo asignó; sin ese id se resuelve por nombre.
            var incomeProject = await LoadIncomeProjectMapAsync(c, ct).ConfigureAwait(false);
            var projectNames = await LoadProjectNameMapAsync(c, ct).ConfigureAwait(false);
            await using var command = c.CreateCommand();
            // Pending prefers pending_amount when above 0.009, else net minus distributed when
            // positive, else 0. For example, net 100, distributed 30 and no pending_amount give
            // 70. The LEFT JOINs keep utilities that have no matching income.
            command.CommandText = "SELECT u.id,\n       COALESCE(u.origin_label, 'Utilidad'),\n       COALESCE(s.name, u.source_kind, 'Sin fuente'),\n       u.occurred_at,\n       COALESCE(u.net_utility, 0),\n       COALESCE(u.distributed_amount, 0),\n       COALESCE(\n           CASE WHEN COALESCE(u.pending_amount,0) > 0.009 THEN u.pending_amount\n                WHEN (u.net_utility - COALESCE(u.distributed_amount,0)) > 0\n                     THEN (u.net_utility - COALESCE(u.distributed_amount,0))\n                ELSE 0 END, 0),\n       COALESCE(u.status, 'pending'),\n       COALESCE(u.currency, 'COP'),\n       u.sourceable_id,\n       COALESCE(i.source, '')\nFROM capital_utilities u\nLEFT JOIN incomes i ON u.sourceable_type LIKE '%Income%' AND u.sourceable_id = i.id\nLEFT JOIN income_sources s ON s.id = i.income_source_id\nWHERE u.user_id = $u AND COALESCE(u.source_kind, '') != 'adjustment'\nORDER BY u.occurred_at ASC, u.id ASC\nLIMIT 300;";
            command.Parameters.AddWithValue("$u", userId);
            var rows = new List<(long Id, string Origin, string Source, string? Date, decimal Net, decimal Distributed, decimal PendR, string Status, string Currency, long? ProjectId)>();
            await using (var reader = await command.ExecuteReaderAsync(ct))
            {
                while (await reader.ReadAsync(ct))
                {
                    // Column 9 is sourceable_id. When it is a key of the income-to-project map,
                    // that project is used directly.
                    long? incomeId = reader.IsDBNull(9) ? null : Convert.ToInt64(reader.GetValue(9));
                    var origin = reader.GetValue(10)?.ToString() ?? "";
                    var source = reader.GetValue(2)?.ToString() ?? "Sin fuente";
                    long? pid = null;
                    if (incomeId is long iid && incomeProject.TryGetValue(iid, out var realPid)) pid = realPid;
                    else
                    {
                        // Without a mapped income, names are tried in order: source name, income
                        // source text (column 10), then origin label. The first match wins.
                        pid = ResolveProjectIdByName(source, projectNames) ?? (ResolveProjectIdByName(origin, projectNames) ?? ResolveProjectIdByName(reader.GetValue(1)?.ToString(), projectNames));
                    }
                    rows.Add((Convert.ToInt64(reader.GetValue(0)), reader.GetValue(1)?.ToString() ?? "Utilidad", source, reader.IsDBNull(3) ? null : reader.GetValue(3)?.ToString(), Convert.ToDecimal(reader.GetValue(4)), Convert.ToDecimal(reader.GetValue(5)), Convert.ToDecimal(reader.GetValue(6)), reader.GetValue(7)?.ToString() ?? "pending", reader.GetValue(8)?.ToString() ?? "COP", pid));
                }
            }
            // The null argument loads details for every project. Their Assignable values both
            // price project entries and cap the allocator.
            var details = await SqliteProjectAssignable.LoadDetailsAsync(c, null, ct).ConfigureAwait(false);
            var assignableByProject = details.ToDictionary(kv => kv.Key, kv => kv.Value.Assignable);

            var mapped = new List<(long, string, string, string?, decimal, decimal, string, long?)>();
            var processed = new HashSet<long>();
            foreach (var row in rows)
            {
                if (row.ProjectId is long pid)
                {
                    // Only the first, oldest row of a project creates its entry. Later rows with
                    // the same project are skipped, so each project appears at most once.
                    if (!processed.Add(pid)) continue;
                    var p = details.GetValueOrDefault(pid);
                    // A project's pending comes from its Assignable clamped at zero and rounded,
                    // not from its rows' own pending sums.
                    var derivedPending = SnapshotIdentity.Round2(Math.Max(0m, p.Assignable));
                    if (derivedPending <= 0.009m) continue;
                    var group = rows.Where(x => x.ProjectId == pid).ToList();
                    var withPending = group.Where(x => x.PendR > 0.009m).OrderByDescending(x => x.PendR).ThenBy(x => x.Date).ThenBy(x => x.Id).ToList();
                    // The entry takes its id, date and currency from the row with the largest
                    // pending, with ties broken by earliest date then lowest id. For rows pending
                    // 50 and 80, the 80 row is chosen. If no row is pending, the newest row is
                    // used.
                    var parent = withPending.Count > 0 ? withPending[0] : group.OrderByDescending(x => x.Date).ThenByDescending(x => x.Id).First();
                    // The label is the project name, falling back to the cleaned origin. The unit
                    // reads "Proyecto", and net utility is the project's figure.
                    mapped.Add((parent.Id, string.IsNullOrWhiteSpace(p.Name) ? CleanUtilityOrigin(row.Origin, row.Source) : p.Name, "Proyecto", parent.Date, p.NetUtility, derivedPending, parent.Currency, pid));
                }
                else
                {
                    // Unlinked rows keep their own SQL-derived pending, rounded and clamped at
                    // zero.
                    var pending = SnapshotIdentity.Round2(Math.Max(0m, row.PendR));
                    if (pending <= 0.009m) continue;
                    mapped.Add((row.Id, CleanUtilityOrigin(row.Origin, row.Source), row.Source, row.Date, row.Net, pending, row.Currency, null));
                }
            }

            // Each item carries the entry id, its pending amount and its optional project id.
            var pendingItems = mapped.Select(x => new PendingUtilityAllocator.Item(x.Item1, x.Item6, x.Item8)).ToList();
            var allocated = PendingUtilityAllocator.Allocate(pendingItems, availableCapital, assignableByProject);
            var result = new List<CapitalUtilityRow>();
            // Ordered by allocated amount, then date text, then id, all descending. Dates compare
            // as strings here.
            foreach (var add in mapped.OrderByDescending(r => allocated.GetValueOrDefault(r.Item1)).ThenByDescending(r => r.Item4).ThenByDescending(r => r.Item1))
            {
                var agg = SnapshotIdentity.Round2(Math.Max(0m, allocated.GetValueOrDefault(add.Item1)));
                // Entries whose allocation rounds below 0.01 are dropped, so rows beyond the
                // available capital never appear.
                if (agg <= 0.009m) continue;
                result.Add(new CapitalUtilityRow {
                    Id = add.Item1, Origin = add.Item2, BusinessUnit = add.Item3, ProjectLabel = add.Item3,
                    DateLabel = TryParseDate(add.Item4)?.ToString("d MMM", EsCo) ?? "—",
                    DateYear = TryParseDate(add.Item4)?.ToString("yyyy", EsCo) ?? "",
                    NetUtility = add.Item5, RawPending = add.Item6, Pending = agg,
                    NetLabel = FormatMoney(add.Item5, add.Item7), PendingLabel = FormatMoney(agg, add.Item7),
                    StatusKey = "pending", StatusLabel = "Pendiente por asignar", CanAssign = true
                });
            }
            return result;
        }
        catch { }
        // Reached only after an exception above, so any failure gives the caller an empty list.
        return Array.Empty<CapitalUtilityRow>();
    }
}
