/*
 * Immutable view models for mobile list screens, set once through init-only properties. Each
 * MobileBoardListItem carries display text, hex colour strings, flags that gate toggle, navigation
 * and management actions, optional metadata and metric rows. Help sections group such items as
 * cards, and help categories mark which key is active.
 */
using Galnovex.Application.Localization;

namespace Galnovex.Mobile.Shared.Models;

public sealed class MobileBoardListItem
{
    public long Id { get; init; }
    public required string Title { get; init; }
    public required string Subtitle { get; init; }
    public string Detail { get; init; } = "";
    public string AmountLabel { get; init; } = "";
    public string Badge { get; init; } = "";
    public string Color { get; init; } = "#6D5DF6";
    public bool IsIncome { get; init; }
    public bool CanToggle { get; init; }
    public bool IsToggled { get; init; }
    public bool CanNavigate { get; init; }
    /// <summary>
    /// Nothing in this class ties the route or item id to CanNavigate, so either can be null even
    /// when navigation is allowed.
    /// </summary>
    public string? NavigateRoute { get; init; }
    public long? NavigateItemId { get; init; }
    public bool CanManage { get; init; }
    public string ManageKind { get; init; } = "";
    public string? MetaIcon { get; init; }
    public string? MetaDescription { get; init; }
    public int MetaSortOrder { get; init; }
    public string? MetaCategoryKey { get; init; }
    public int MetaAssetsCount { get; init; }
    public bool MetaGeneratesIncome { get; init; }
    public bool MetaIsDepreciable { get; init; }
    public bool MetaIsLiquid { get; init; }
    /// <summary>
    /// StatusKey is "active" unless the creator sets it.
    /// </summary>
    public string StatusKey { get; init; } = "active";
    /// <summary>A standard entry that cannot be deleted (standard expense categories).</summary>
    public bool IsLocked { get; init; }
    /// <summary>
    /// Recomputed on every read: it passes the key and a Spanish fallback text to GalnovexLocale.T
    /// when locked, and returns an empty string otherwise.
    /// </summary>
    public string LockLabel => IsLocked ? GalnovexLocale.T("mobile.categories.locked", "Las categorías estándar no se pueden eliminar.") : "";
    /// <summary>
    /// The class does not clamp this value to any range.
    /// </summary>
    public double ProgressFraction { get; init; }
    public bool CanAcceptDismiss { get; init; }
    public string? CeoCode { get; init; }
    public string? CeoFingerprint { get; init; }
    public string IconBackground { get; init; } = "#E7F6F0";
    public string IconTint { get; init; } = "#159A91";
    public string BadgeBackground { get; init; } = "#F3F4F6";
    public string BadgeForeground { get; init; } = "#6B7280";
    /// <summary>
    /// Defaults to a shared empty array, so an unset list enumerates as empty.
    /// </summary>
    public IReadOnlyList<MobileBoardMetricItem> Metrics { get; init; } = Array.Empty<MobileBoardMetricItem>();
    public string MetaCategoryLabel { get; init; } = "";
    /// <summary>
    /// Unlike the other flags, this one defaults to true.
    /// </summary>
    public bool MetaIncludesInNetWorth { get; init; } = true;
}

public sealed class MobileHelpSectionItem
{
    public required string Title { get; init; }
    public IReadOnlyList<MobileBoardListItem> Cards { get; init; } = Array.Empty<MobileBoardListItem>();
}

public sealed class MobileHelpCategoryItem
{
    public required string Key { get; init; }
    public required string Title { get; init; }
    public bool IsActive { get; init; }
}
