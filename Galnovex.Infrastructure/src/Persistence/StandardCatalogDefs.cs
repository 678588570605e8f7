/*
 * Declares two internal positional records for standard catalog entries, one for asset types and
 * one for capital funds; both compare by value and expose init-only properties.
 */
using System.Text.Json;
using BCrypt.Net;

namespace Galnovex.Infrastructure.Persistence;

// ─── Standard asset type form field definitions ────────────────────────────────

internal sealed record StandardAssetTypeDef(
    string LegacyKey, string Name, string Description, string Icon, string Color,
    string Category, bool GeneratesIncome, bool IsDepreciable, bool IsLiquid,
    int SortOrder, object FormFields);

/// <summary>
/// Describes one standard capital fund; the record checks nothing, so DefaultPercentage can take
/// any decimal and Priority any string.
/// </summary>
internal sealed record StandardCapitalFundDef(
    string Name, string Description, string Icon, string Color,
    string Priority, decimal DefaultPercentage, int SortOrder);
