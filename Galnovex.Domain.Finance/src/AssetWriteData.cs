/*
 * Immutable record holding the values for writing one asset.
 */
namespace Galnovex.Domain.Finance;

/// <summary>
/// PurchaseDate and Details may be omitted, in which case they default to null.
/// </summary>
public sealed record AssetWriteData(
    string Name,
    string Type,
    decimal CurrentValue,
    decimal? PurchaseValue,
    string Currency,
    bool ProducesIncome,
    decimal? MonthlyIncome,
    long? CapitalFundId,
    long? AssetTypeId,
    string Notes,
    DateOnly? PurchaseDate = null,
    IReadOnlyDictionary<string, string>? Details = null);
