/*
 * Reads two per-user listings from a SQLite connection the caller supplies: asset portfolio cards
 * and capital fund templates. Each method first runs a full query and, if anything throws, retries
 * a reduced query with fewer columns, returning an empty list when that also fails. Rows become
 * read models as they are read. Asset rows go through MapAssetCard, so both asset queries must
 * return the same 23 columns in the same order. Fund rows are built inline with display labels.
 * Neither method opens or closes the connection.
 */
using Galnovex.Application.Abstractions;
using Galnovex.Application.ReadModels;
using Microsoft.Data.Sqlite;

namespace Galnovex.Infrastructure.Persistence;

/// <summary>Lecturas de listados de módulos.</summary>
public sealed partial class SqliteModuleListStore : IModuleListStore
{
    /// <summary>
    /// Returns at most 200 of the user's assets, highest current value first. Only rows whose
    /// origin is missing, empty or 'manual' in any letter case are kept. Fund and type data come
    /// from left joins, so an asset with no fund or type still appears, with empty names.
    /// </summary>
    public async Task<IReadOnlyList<AssetPortfolioCardRow>> ListAssetCardsAsync(
        SqliteConnection c,
        long userId,
        CancellationToken ct)
    {
        // The bare catch also takes cancellation, so a cancelled call runs the fallback and can
        // end with an empty list instead of throwing.
        try
        {
            await using var cg = c.CreateCommand();
            cg.CommandText = """
SELECT a.id,
       COALESCE(a.name,''),
       COALESCE(a.type,''),
       COALESCE(a.currency,'COP'),
       COALESCE(a.current_value,0),
       a.purchase_value,
       COALESCE(a.produces_income,0),
       a.monthly_income,
       COALESCE(a.is_archived,0),
       a.capital_fund_id,
       COALESCE(a.updated_at, a.created_at, ''),
       COALESCE(a.last_valued_at, ''),
       COALESCE(a.details, ''),
       COALESCE(f.name, ''),
       COALESCE(t.name, ''),
       COALESCE(t.category, ''),
       COALESCE(t.color, ''),
       COALESCE(t.is_liquid, 0),
       COALESCE(t.includes_in_net_worth, 1),
       COALESCE(t.legacy_key, a.type, ''),
       COALESCE(a.notes, ''),
       COALESCE(a.purchase_date, ''),
       a.asset_type_id
FROM assets a
LEFT JOIN capital_funds f ON f.id = a.capital_fund_id
LEFT JOIN asset_types t ON t.id = a.asset_type_id
WHERE a.user_id = $u
  AND lower(COALESCE(a.origin,'manual')) IN ('manual','')
ORDER BY COALESCE(a.current_value,0) DESC
LIMIT 200;
""";
            cg.Parameters.AddWithValue("$u", userId);
            var list = new List<AssetPortfolioCardRow>();
            await using (var r = await cg.ExecuteReaderAsync(ct))
            {
                while (await r.ReadAsync(ct))
                {
                    list.Add(MapAssetCard(r));
                }
            }

            return list;
        }
        catch
        {
            try
            {
                await using var cmd = c.CreateCommand();
                // Has no joins and no origin filter, so imported assets are listed too. The
                // literal placeholders hold the positions MapAssetCard reads, for example 0 for
                // is_liquid, 1 for includes_in_net_worth and NULL for asset_type_id.
                cmd.CommandText = """
SELECT id, COALESCE(name,''), COALESCE(type,''), COALESCE(currency,'COP'),
       COALESCE(current_value,0), purchase_value,
       COALESCE(produces_income,0), monthly_income,
       COALESCE(is_archived,0), capital_fund_id,
       COALESCE(updated_at,''), '', '', '', '', '', '', 0, 1,
       COALESCE(type,''), '', '', NULL
FROM assets
WHERE user_id = $u
ORDER BY COALESCE(current_value,0) DESC LIMIT 200;
""";
                cmd.Parameters.AddWithValue("$u", userId);
                var list = new List<AssetPortfolioCardRow>();
                await using var r = await cmd.ExecuteReaderAsync(ct);
                while (await r.ReadAsync(ct))
                {
                    list.Add(MapAssetCard(r));
                }

                return list;
            }
            catch
            {
                // An empty result therefore means either no assets or two failed queries; callers
                // cannot tell these apart.
                return Array.Empty<AssetPortfolioCardRow>();
            }
        }
    }

    /// <summary>
    /// Lists up to 100 funds that are not soft-deleted, where deleted_at is NULL or empty. They are
    /// ordered by sort_order, then name. The same default color and status are applied in SQL and
    /// again in C#.
    /// </summary>
    public async Task<IReadOnlyList<CapitalFundTemplateRow>> QueryCapitalFundTemplatesAsync(
        SqliteConnection c,
        long userId,
        CancellationToken ct)
    {
        try
        {
            await using var cmd = c.CreateCommand();
            cmd.CommandText = """
SELECT id, COALESCE(name,''), COALESCE(color,'#6D5DF6'),
       COALESCE(priority,'medium'), COALESCE(default_percentage,0),
       COALESCE(sort_order,0), COALESCE(status,'active'),
       COALESCE(purpose, financial_purpose, '')
FROM capital_funds
WHERE user_id = $u
  AND (deleted_at IS NULL OR deleted_at = '')
ORDER BY sort_order ASC, name ASC
LIMIT 100;
""";
            cmd.Parameters.AddWithValue("$u", userId);
            var list = new List<CapitalFundTemplateRow>();
            await using var r = await cmd.ExecuteReaderAsync(ct);
            while (await r.ReadAsync(ct))
            {
                // Percent labels use a comma decimal: 12.5 gives "12,5%", and 10 gives "10%"
                // because the "#" digit drops a zero fraction.
                var pct = Convert.ToDecimal(r.GetValue(4));
                var statusRaw = r.GetValue(6)?.ToString() ?? "active";
                var priorityRaw = r.GetValue(3)?.ToString() ?? "medium";
                // Purpose becomes "Sin finalidad" when both purpose columns are blank. Only a
                // status of exactly 'active' counts as active and is shown as "Activo"; any other
                // value is shown as stored.
                list.Add(new CapitalFundTemplateRow
                {
                    Id = Convert.ToInt64(r.GetValue(0)),
                    Name = r.GetValue(1)?.ToString() ?? "",
                    Color = r.GetValue(2)?.ToString() ?? "#6D5DF6",
                    PriorityLabel = CapitalPriorityLabel(priorityRaw),
                    Purpose = string.IsNullOrWhiteSpace(r.GetValue(7)?.ToString()) ? "Sin finalidad" : r.GetValue(7)!.ToString()!,
                    DefaultPercentage = pct,
                    PercentLabel = $"{pct:0.#}%".Replace(".", ",", StringComparison.Ordinal),
                    SortOrder = Convert.ToInt32(r.GetValue(5)),
                    StatusLabel = statusRaw == "active" ? "Activo" : statusRaw,
                    IsActive = statusRaw == "active"
                });
            }

            return list;
        }
        catch
        {
            try
            {
                await using var cmd = c.CreateCommand();
                // Leaves out both purpose columns and caps the list at 40 rows, so every fund from
                // this path gets "Sin finalidad".
                cmd.CommandText = """
SELECT id, COALESCE(name,''), COALESCE(color,'#6D5DF6'),
       COALESCE(priority,'medium'), COALESCE(default_percentage,0),
       COALESCE(sort_order,0), COALESCE(status,'active')
FROM capital_funds
WHERE user_id = $u
  AND (deleted_at IS NULL OR deleted_at = '')
ORDER BY sort_order ASC, name ASC LIMIT 40;
""";
                cmd.Parameters.AddWithValue("$u", userId);
                var list = new List<CapitalFundTemplateRow>();
                await using var r = await cmd.ExecuteReaderAsync(ct);
                while (await r.ReadAsync(ct))
                {
                    var pct = Convert.ToDecimal(r.GetValue(4));
                    var statusRaw = r.GetValue(6)?.ToString() ?? "active";
                    list.Add(new CapitalFundTemplateRow
                    {
                        Id = Convert.ToInt64(r.GetValue(0)),
                        Name = r.GetValue(1)?.ToString() ?? "",
                        Color = r.GetValue(2)?.ToString() ?? "#6D5DF6",
                        PriorityLabel = CapitalPriorityLabel(r.GetValue(3)?.ToString()),
                        Purpose = "Sin finalidad",
                        DefaultPercentage = pct,
                        PercentLabel = $"{pct:0.#}%".Replace(".", ",", StringComparison.Ordinal),
                        SortOrder = Convert.ToInt32(r.GetValue(5)),
                        StatusLabel = statusRaw == "active" ? "Activo" : statusRaw,
                        IsActive = statusRaw == "active"
                    });
                }

                return list;
            }
            catch
            {
                // As with assets, failure of both queries is reported as an empty list.
                return Array.Empty<CapitalFundTemplateRow>();
            }
        }
    }
}
