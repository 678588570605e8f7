/*
 * Immutable record carrying the values for writing an asset type, compared by value.
 */
namespace Galnovex.Domain.Finance;

public sealed record AssetTypeWriteData(
    string Name,
    string Description,
    string Icon,
    string Color,
    string Category,
    string Status,
    bool GeneratesIncome,
    bool IncludesInNetWorth,
    bool IsDepreciable,
    bool IsLiquid,
    int SortOrder);
