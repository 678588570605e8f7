/*
 * Defines an immutable row of asset figures and display strings. Every property is init-only, so a
 * row is filled once in an object initializer and then only read. Omitted properties keep their
 * defaults: a row built with only Id and Name has IncludesInNetWorth true, SharePct 0 with
 * ShareLabel "0%", and every value label "—".
 */
namespace Galnovex.Application.ReadModels;

public sealed class AssetPortfolioCardRow
{
    public long Id { get; init; }
    public string Name { get; init; } = "";
    public long? AssetTypeId { get; init; }
    public string TypeLabel { get; init; } = "Activo";
    public string CategoryKey { get; init; } = "others";
    public string Color { get; init; } = "#94A3B8";
    public string DetailsLine { get; init; } = "";
    public decimal CurrentValue { get; init; }
    /// <summary>
    /// PurchaseValue, MonthlyIncome, GainLoss and GainLossPct are nullable, so an absent figure
    /// stays distinct from a real zero, unlike CurrentValue, which reads 0 when unset.
    /// </summary>
    public decimal? PurchaseValue { get; init; }
    public bool IsArchived { get; init; }
    public string CurrentValueLabel { get; init; } = "—";
    public string PurchaseValueLabel { get; init; } = "—";
    public string GainLossLabel { get; init; } = "—";
    public string GainLossPctLabel { get; init; } = "—";
    public string MonthlyIncomeLabel { get; init; } = "No produce";
    public double SharePct { get; init; }
    public string ShareLabel { get; init; } = "0%";
    public bool ProducesIncome { get; init; }
    public bool IsLiquid { get; init; }
    public bool IncludesInNetWorth { get; init; } = true;
    public decimal? MonthlyIncome { get; init; }
    public decimal? GainLoss { get; init; }
    public double? GainLossPct { get; init; }
    public string UpdatedAgo { get; init; } = "—";
    public string Currency { get; init; } = "COP";
    public string SearchBlob { get; init; } = "";
    public string? Notes { get; init; }
    public string? PurchaseDateIso { get; init; }
    public long? CapitalFundId { get; init; }
    public string FundName { get; init; } = "";
    public string LegacyTypeKey { get; init; } = "other";
    /// <summary>
    /// Each instance gets its own new empty dictionary unless the initializer supplies one.
    /// </summary>
    public IReadOnlyDictionary<string, string> Details { get; init; } = new Dictionary<string, string>();
}
