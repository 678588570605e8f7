/*
 * Builds the capital-funds list screen model and turns asset database rows into portfolio cards,
 * with small helpers for categories, detail text, relative times, goal dates and a six-month
 * wealth series. LoadFundsAsync combines the fund cards, four SQL aggregates and the engine
 * snapshot into KPIs and a reset flag, and converts amounts from COP to the display currency only
 * at the end. MapAssetCard reads each reader row by column position, so the calling query's column
 * order is a contract. QueryWealthEvolutionAsync takes cards already produced by MapAssetCard and
 * replays their stored valuations month by month.
 */
using Galnovex.Application.Abstractions;
using Microsoft.Data.Sqlite;
using Galnovex.Application.ReadModels;
using Galnovex.Domain.Finance;
using System.Text.Json;

namespace Galnovex.Infrastructure.Persistence;

public sealed partial class SqliteModuleListStore : IModuleListStore
{
    /// <summary>
    /// Counts and goal totals come from the fund cards; money totals come from separate SQL sums.
    /// The reset check compares those sums with the engine snapshot before any currency conversion.
    /// </summary>
    private async Task<ModuleListReadModel> LoadFundsAsync(SqliteConnection c, long userId, CancellationToken ct)
    {
        var cards = await QueryCapitalFundCardsAsync(c, userId, ct, true, 100);
        var activeCount = cards.Count(x => x.IsActive);
        var archivedCount = cards.Count(x => x.IsArchived);
        // Inactive is whatever remains after removing the active and archived counts, so a card
        // flagged both ways would be subtracted twice.
        var inactiveCount = cards.Count - activeCount - archivedCount;

        var progressSamples = new List<double>();
        var goalsCount = 0;
        var completedGoals = 0;
        // Only funds with HasMeta contribute a progress sample, and a fund counts as a completed
        // goal when its progress is 100 or more.
        foreach (var f in cards)
        {
            goalsCount += f.GoalsCount;
            if (f.HasMeta && f.Progress >= 100) completedGoals++;
            if (f.HasMeta) progressSamples.Add(f.Progress);
        }

        // Each fund's balance is its distributed items minus debt-type movements, floored at 0 per
        // fund before summing, so one overdrawn fund cannot cancel out another fund's reserve.
        // Only this user's non-deleted funds count.
        var reservedTotal = await ScalarAsync(c, """
SELECT COALESCE(SUM(s.bal),0) FROM (
  SELECT f.id,
         MAX(0,
           COALESCE((SELECT SUM(i.amount) FROM capital_distribution_items i
                     WHERE i.capital_fund_id = f.id),0)
           - COALESCE((SELECT SUM(m.amount) FROM capital_movements m
                       INNER JOIN capital_distribution_items i2 ON i2.id = m.capital_distribution_item_id
                       WHERE i2.capital_fund_id = f.id
                         AND lower(COALESCE(m.movement_type,'')) LIKE '%debt%'),0)
         ) AS bal
  FROM capital_funds f WHERE f.deleted_at IS NULL AND f.user_id = $u
  GROUP BY f.id
) s;
""", ct, userId);
        // Unlike the reserved total, this sums every distribution item of the user with no fund or
        // deletion filter and no debt deduction, so it is the gross historical amount distributed.
        var distributedTotal = await ScalarAsync(c, """
SELECT COALESCE(SUM(i.amount),0)
FROM capital_distribution_items i
INNER JOIN capital_distributions d ON d.id = i.capital_distribution_id
WHERE d.user_id = $u;
""", ct, userId);
        // Counts only items whose distribution comes from a utility whose sourceable_type contains
        // "Income". SQLite LIKE ignores ASCII case here.
        var assignedInFunds = await ScalarAsync(c, """
SELECT COALESCE(SUM(i.amount), 0)
FROM capital_distribution_items i
INNER JOIN capital_distributions d ON d.id = i.capital_distribution_id
INNER JOIN capital_utilities u ON u.id = d.capital_utility_id
WHERE u.user_id = $u AND u.sourceable_type LIKE '%Income%';
""", ct, userId);
        var fromUtilities = await ScalarAsync(c, """
SELECT COALESCE(SUM(distributed_amount), 0) FROM capital_utilities
WHERE user_id = $u AND sourceable_type LIKE '%Income%';
""", ct, userId);

        // The snapshot supplies the liquidity that the fund totals are checked against. Both the
        // snapshot and the SQL sums are treated as COP values.
        var snap = await _engine.SnapshotAsync(userId, ct).ConfigureAwait(false);
        var availableCapital = snap.AvailableCapital;
        var grossLiquidity = snap.GrossLiquidity;
        // Excess is how far either the income-sourced assignments or the fund balances exceed
        // gross liquidity, taking the larger. For example, with reserved 1,200,000, assigned
        // 900,000 and liquidity 1,000,000, the two values are 0 and 200,000, so fundsExcess is
        // 200,000.
        var capExcessFromIncome = SnapshotIdentity.Round2(Math.Max(0m, assignedInFunds - grossLiquidity));
        var capExcessFromFunds = SnapshotIdentity.Round2(Math.Max(0m, reservedTotal - grossLiquidity));
        var fundsExcess = SnapshotIdentity.Round2(Math.Max(capExcessFromIncome, capExcessFromFunds));
        var capMismatch = SnapshotIdentity.Round2(Math.Abs(assignedInFunds - fromUtilities));
        // A reset is flagged when the excess is at least one cent after rounding, or when the two
        // income totals differ by more than 1.
        var needsReset = fundsExcess > 0.009m || capMismatch > 1.0m;
        // When both conditions hold, the excess message wins. The message is built before the
        // conversion below, so the amounts it shows are the unconverted COP values.
        var resetMessage = needsReset
            ? fundsExcess > 0.009m
                ? $"Tus fondos tienen {FormatKpiMoney(reservedTotal)} asignados, pero tu liquidez real (ingresos − gastos pagados) es {FormatKpiMoney(grossLiquidity)}. " +
                  $"Hay un exceso de {FormatKpiMoney(fundsExcess)} por datos anteriores o desalineados."
                : "Los movimientos en fondos no coinciden con las utilidades de ingreso. Restablece para reconciliar el historial."
            : "";

        // When no display currency is set it falls back to COP. Every amount passed to the
        // conversion is declared as COP.
        var displayCurrency = DisplayCurrency.Value ?? "COP";
        reservedTotal = await ToDisplayAsync(reservedTotal, "COP", ct);
        distributedTotal = await ToDisplayAsync(distributedTotal, "COP", ct);
        availableCapital = await ToDisplayAsync(availableCapital, "COP", ct);
        grossLiquidity = await ToDisplayAsync(grossLiquidity, "COP", ct);
        fundsExcess = await ToDisplayAsync(fundsExcess, "COP", ct);
        // When no fund has HasMeta, the average is null and the KPI shows a dash instead of 0.
        var avgProgress = progressSamples.Count > 0
            ? (double?)progressSamples.Average()
            : null;
        // The format gives at most one decimal and then swaps a dot for a comma; 45.67 becomes
        // "45,7%" in a dot-decimal culture.
        var rentability = avgProgress is null
            ? "—"
            : $"{avgProgress.Value:0.#}%".Replace(".", ",", StringComparison.Ordinal);
        var activeGoalsHint = completedGoals > 0
            ? $"Metas asociadas · {completedGoals} completadas"
            : "Metas asociadas";
        // The available-capital hint appears only when the converted reserved total is positive.
        var kpi5Hint = reservedTotal > 0
            ? "Histórico asignado · disponible " + FormatKpiMoney(availableCapital)
            : "Histórico asignado";

        // The action ids are the identifiers handed to the screen, and only "create" is marked
        // primary.
        return new ModuleListReadModel
        {
            Title = "Fondos de Capital",
            Subtitle = "Administra y visualiza todos los fondos donde reservas tu capital.",
            Eyebrow = "Portfolio de capital personal",
            QuickToday = displayCurrency,
            Kpi1Label = "Capital total",
            Kpi1 = FormatKpiMoney(reservedTotal),
            Kpi1Hint = "Saldo consolidado en fondos",
            Kpi2Label = "Fondos activos",
            Kpi2 = activeCount.ToString("0"),
            Kpi2Hint = $"{archivedCount} archivados · {inactiveCount} inactivos",
            Kpi3Label = "Objetivos activos",
            Kpi3 = goalsCount.ToString("0"),
            Kpi3Hint = activeGoalsHint,
            Kpi4Label = "Rentabilidad",
            Kpi4 = rentability,
            Kpi4Hint = "Avance promedio hacia las metas",
            Kpi5Label = "Capital distribuido",
            Kpi5 = FormatKpiMoney(distributedTotal),
            Kpi5Hint = kpi5Hint,
            AvailableCapitalAmount = availableCapital,
            GrossLiquidityAmount = grossLiquidity,
            FundsExcessOverLiquidity = fundsExcess,
            FundsNeedsReset = needsReset,
            FundsResetMessage = resetMessage,
            CapitalFundCards = cards,
            Actions = new[]
            {
                new ModuleAction { Id = "back", Label = "Volver a Capital" },
                new ModuleAction { Id = "archived", Label = "Ver archivados" },
                new ModuleAction { Id = "reset", Label = "Restablecer" },
                new ModuleAction { Id = "create", Label = "Nuevo destino de capital", IsPrimary = true }
            }
        };
    }

    /// <summary>
    /// Columns 0–18 must be present in the order read here. Columns 19–22 are optional and are
    /// checked against FieldCount, so shorter queries can reuse this mapper.
    /// </summary>
    private static AssetPortfolioCardRow MapAssetCard(SqliteDataReader r)
    {
        var id = Convert.ToInt64(r.GetValue(0));
        var name = r.GetValue(1)?.ToString() ?? "";
        var typeRaw = r.GetValue(2)?.ToString() ?? "";
        var currency = r.GetValue(3)?.ToString() ?? "COP";
        var currentValue = Convert.ToDecimal(r.GetValue(4));
        // Nullable numeric columns are checked with IsDBNull first, because converting DBNull
        // would throw.
        decimal? purchase = r.IsDBNull(5) ? null : Convert.ToDecimal(r.GetValue(5));
        var gen = Convert.ToInt32(r.GetValue(6)) != 0;
        decimal? monthly = r.IsDBNull(7) ? null : Convert.ToDecimal(r.GetValue(7));
        var archived = Convert.ToInt32(r.GetValue(8)) != 0;
        var capitalId = r.IsDBNull(9) ? null : (long?)Convert.ToInt64(r.GetValue(9));
        var createdAt = r.GetValue(10)?.ToString() ?? "";
        var updatedAt = r.GetValue(11)?.ToString() ?? "";
        var details = r.GetValue(12)?.ToString() ?? "";
        var fundName = r.GetValue(13)?.ToString() ?? "";
        var typeName = r.GetValue(14)?.ToString() ?? "";
        var catKey = r.GetValue(15)?.ToString() ?? "";
        var typeColorDb = r.GetValue(16)?.ToString() ?? "";
        // Boolean flags are stored as integers, and any non-zero value means true.
        var liquidFlag = Convert.ToInt32(r.GetValue(17)) != 0;
        var netWorth = Convert.ToInt32(r.GetValue(18)) != 0;
        var legacyType = r.FieldCount > 19 ? r.GetValue(19)?.ToString() ?? typeRaw : typeRaw;
        var notesRaw = r.FieldCount > 20 ? r.GetValue(20)?.ToString() : null;
        var purchaseDateRaw = r.FieldCount > 21 ? r.GetValue(21)?.ToString() : null;
        // The normalized key chooses the fallback label and colour, and it also feeds the IsLiquid
        // check below.
        var normKey = NormalizeAssetCategory(catKey, typeRaw);
        var (displayType, typeColor) = AssetCategoryMeta(normKey);
        // Label priority is the joined type name, then the raw type text, then the category label.
        // Colour priority is the stored type colour, then the category colour.
        var directColor = string.IsNullOrWhiteSpace(typeColorDb) ? typeColor : typeColorDb;

        var typeLabel = string.IsNullOrWhiteSpace(typeName) ? (string.IsNullOrWhiteSpace(typeRaw) ? displayType : typeRaw) : typeName;
        var color = string.IsNullOrWhiteSpace(directColor) ? typeColor : directColor;

        // Gain and percentage are computed only when the purchase value is positive, which avoids
        // dividing by zero. A purchase of 1,000,000 against a current value of 1,250,000 gives a
        // gain of 250,000 and 25%.
        decimal? gain = purchase is > 0m ? Math.Round(currentValue - purchase.Value, 2) : null;
        double? gainPct = purchase is > 0m ? (double?)Math.Round((currentValue - purchase.Value) / purchase.Value * 100m, 2) : null;

        var detailsLine = FormatAssetDetails(details);
        // Relative time uses the update timestamp and falls back to the creation timestamp when
        // that is blank.
        var ago = HumanAgo(!string.IsNullOrWhiteSpace(updatedAt) ? updatedAt : createdAt);
        // Income-producing assets show their monthly amount when known, or a generic "Sí produce"
        // when it is missing.
        var incomeLabel = gen ? (monthly is null ? "Sí produce" : FormatMoney(monthly.Value, currency)) : "No produce";

        // IsLiquid is true either from the stored flag or from the liquidity category. SearchBlob
        // is lowercased so searches can match without regard to case.
        return new AssetPortfolioCardRow
        {
            Id = id,
            Name = name,
            TypeLabel = typeLabel,
            CategoryKey = normKey,
            Color = color,
            DetailsLine = detailsLine,
            FundName = fundName,
            IsLiquid = liquidFlag || normKey == "liquidity",
            IsArchived = archived,
            ProducesIncome = gen,
            IncludesInNetWorth = netWorth,
            CurrentValue = currentValue,
            PurchaseValue = purchase,
            MonthlyIncome = monthly,
            GainLoss = gain,
            GainLossPct = gainPct,
            CurrentValueLabel = FormatMoney(currentValue, currency),
            PurchaseValueLabel = purchase is null ? "—" : FormatMoney(purchase.Value, currency),
            GainLossLabel = gain is null ? "—" : FormatMoney(gain.Value, currency),
            GainLossPctLabel = gainPct is null ? "—" : $"{(gainPct >= 0 ? "▲" : "▼")} {Math.Abs(gainPct.Value):0.#}%".Replace(".", ",", StringComparison.Ordinal),
            MonthlyIncomeLabel = incomeLabel,
            UpdatedAgo = ago,
            Currency = currency,
            SearchBlob = $"{name} {typeLabel} {detailsLine} {fundName}".ToLowerInvariant(),
            AssetTypeId = r.FieldCount > 22 && !r.IsDBNull(22) ? Convert.ToInt64(r.GetValue(22)) : null,
            CapitalFundId = capitalId,
            LegacyTypeKey = string.IsNullOrWhiteSpace(legacyType) ? typeRaw : legacyType,
            Notes = notesRaw,
            PurchaseDateIso = string.IsNullOrWhiteSpace(purchaseDateRaw) ? null : purchaseDateRaw,
            Details = ParseAssetDetailsJson(details)
        };
    }

    /// <summary>
    /// Returns an empty dictionary for blank text, invalid JSON or a JSON null. Values that are not
    /// strings make deserialization throw, which also lands in the empty result.
    /// </summary>
    private static IReadOnlyDictionary<string, string> ParseAssetDetailsJson(string raw)
    {
        if (string.IsNullOrWhiteSpace(raw)) return new Dictionary<string, string>();
        try
        {
            return System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, string>>(raw) ?? new Dictionary<string, string>();
        }
        catch
        {
            return new Dictionary<string, string>();
        }
    }

    /// <summary>
    /// Parsing is delegated entirely to AssetTypeFormFieldParser.
    /// </summary>
    private static IReadOnlyList<AssetTypeFormField> ParseAssetTypeFormFields(string raw)
    {
        return AssetTypeFormFieldParser.Parse(raw);
    }

    /// <summary>
    /// Yields six points, running from the first day of the month five months back through the
    /// current month, so a March run covers October to March.
    /// </summary>
    private static async Task<IReadOnlyList<(string Label, decimal Value, string ValueLabel)>> QueryWealthEvolutionAsync(
        SqliteConnection c,
        IReadOnlyList<AssetPortfolioCardRow> active,
        CancellationToken ct)
    {
        var months = new List<(string, decimal, string)>();
        var cursor = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddMonths(-5);
        var end = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);

        // A null valuations map means every month uses each asset's current value. Any failure
        // while loading resets the map to null rather than propagating.
        Dictionary<long, List<(DateTime At, decimal Value)>>? valuations = null;
        try
        {
            var ids = active.Select(a => a.Id).ToList();
            if (ids.Count > 0)
            {
                valuations = new Dictionary<long, List<(DateTime, decimal)>>();
                await using var cmd = c.CreateCommand();
                cmd.CommandText = """
SELECT asset_id, valued_at, COALESCE(value,0)
FROM asset_valuations
ORDER BY valued_at ASC;
""";
                await using var r = await cmd.ExecuteReaderAsync(ct);
                while (await r.ReadAsync(ct))
                {
                    var aid = Convert.ToInt64(r.GetValue(0));
                    if (!ids.Contains(aid)) continue;
                    // Rows with unparseable dates are skipped silently.
                    if (!DateTime.TryParse(r.GetValue(1)?.ToString(), out var at)) continue;
                    if (!valuations.TryGetValue(aid, out var list))
                    {
                        list = new List<(DateTime, decimal)>();
                        valuations[aid] = list;
                    }
                    list.Add((at, Convert.ToDecimal(r.GetValue(2))));
                }
            }
        }
        catch
        {
            valuations = null;
        }

        while (cursor <= end)
        {
            // The end of month is the last day at midnight, so a valuation stamped later on that
            // day is treated as belonging to the next month.
            var eom = cursor.AddMonths(1).AddDays(-1);
            var total = 0m;
            foreach (var a in active)
            {
                if (valuations != null && valuations.TryGetValue(a.Id, out var hist))
                {
                    // When no valuation is on or before the month end, LastOrDefault returns the
                    // default tuple. Its default At is detected, and the current value is used
                    // instead.
                    var last = hist.LastOrDefault(v => v.At <= eom);
                    total += last.At == default ? a.CurrentValue : last.Value;
                }
                else
                {
                    total += a.CurrentValue;
                }
            }
            // The month is abbreviated in Colombian Spanish with its first letter capitalized. The
            // stored value is rounded, while its label is formatted from the unrounded total.
            var mLabel = cursor.ToString("MMM", System.Globalization.CultureInfo.GetCultureInfo("es-CO"));
            mLabel = char.ToUpperInvariant(mLabel[0]) + mLabel[1..];
            months.Add((mLabel, Math.Round(total, 2), FormatKpiMoney(total)));
            cursor = cursor.AddMonths(1);
        }

        return months;
    }

    /// <summary>
    /// A catalog category wins when it is one of the seven known keys. Otherwise the legacy type
    /// text is mapped, so "ETF " becomes "investment", and anything unknown becomes "others".
    /// </summary>
    private static string NormalizeAssetCategory(string? catalogCategory, string? legacyType)
    {
        var c = (catalogCategory ?? "").Trim().ToLowerInvariant();
        if (c is "liquidity" or "business" or "vehicles" or "investment" or "real_estate" or "crypto" or "others")
            return c;
        return (legacyType ?? "").Trim().ToLowerInvariant() switch
        {
            "bank" or "cash" or "liquidity" or "wallet" => "liquidity",
            "business" or "empresa" => "business",
            "stocks" or "acciones" or "etf" or "investment" => "investment",
            "vehicles" or "vehicle" or "car" => "vehicles",
            "home" or "property" or "real_estate" => "real_estate",
            "crypto" or "digital" => "crypto",
            _ => "others"
        };
    }

    /// <summary>
    /// Maps each normalized key to a Spanish label and a hex colour, and any unmatched key gets the
    /// "Otro" pair.
    /// </summary>
    private static (string Label, string Color) AssetCategoryMeta(string key) => key switch
    {
        "liquidity" => ("Liquidez", "#10B981"),
        "business" => ("Empresa", "#F59E0B"),
        "investment" => ("Inversión", "#6D5DF6"),
        "vehicles" => ("Vehículo", "#64748B"),
        "real_estate" => ("Bien Raíz", "#0EA5E9"),
        "crypto" => ("Activo Digital", "#8B5CF6"),
        _ => ("Otro", "#94A3B8")
    };

    /// <summary>
    /// A JSON object becomes its first two non-blank property values joined with " · ". Arrays,
    /// other JSON roots, plain text and unparseable input fall through to truncation at 40
    /// characters plus an ellipsis.
    /// </summary>
    private static string FormatAssetDetails(string raw)
    {
        if (string.IsNullOrWhiteSpace(raw)) return "";
        var trimmed = raw.Trim();
        if (trimmed.StartsWith('{') || trimmed.StartsWith('['))
        {
            try
            {
                using var doc = JsonDocument.Parse(trimmed);
                if (doc.RootElement.ValueKind == JsonValueKind.Object)
                {
                    var parts = new List<string>();
                    foreach (var p in doc.RootElement.EnumerateObject())
                    {
                        var v = p.Value.ToString();
                        if (!string.IsNullOrWhiteSpace(v)) parts.Add(v);
                        // Stopping at two values keeps the card's details line short.
                        if (parts.Count >= 2) break;
                    }
                    return string.Join(" · ", parts);
                }
            }
            catch
            {
                // plain text
            }
        }

        return trimmed.Length <= 40 ? trimmed : trimmed[..40] + "…";
    }

    /// <summary>
    /// Timestamps less than one day old, including future ones, show "hoy". Older ones show whole
    /// days truncated, so 3.8 days becomes "hace 3 días".
    /// </summary>
    private static string HumanAgo(string? when)
    {
        if (string.IsNullOrWhiteSpace(when)) return "—";
        if (!DateTime.TryParse(when, out var dt)) return "—";
        var days = (DateTime.Now - dt).TotalDays;
        if (days < 1) return "hoy";
        if (days < 2) return "hace 1 día";
        return $"hace {(int)days} días";
    }

    /// <summary>
    /// Only the first ten characters are parsed, which is the date part of an ISO timestamp.
    /// Parsing tries the invariant culture first, then the current culture, before giving up with
    /// "Sin fecha objetivo".
    /// </summary>
    private static string FormatGoalDate(string? iso)
    {
        if (string.IsNullOrWhiteSpace(iso)) return "Sin fecha objetivo";
        var trimmed = iso.Length >= 10 ? iso[..10] : iso;
        if (!DateTime.TryParse(trimmed, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var dt))
        {
            if (!DateTime.TryParse(trimmed, out dt)) return "Sin fecha objetivo";
        }
        return dt.ToString("dd MMM yyyy", System.Globalization.CultureInfo.GetCultureInfo("es-CO"));
    }

    /// <summary>
    /// A thin wrapper that returns whatever LoadProjectsAsync builds for the same connection.
    /// </summary>
    private async Task<ModuleListReadModel> LoadProjectsModuleAsync(SqliteConnection c, CancellationToken ct)
    {
        return await LoadProjectsAsync(c, ct).ConfigureAwait(false);
    }
}
