/*
 * Declares the read-only rows for capital views: utility entries, fund templates, history and
 * movement records, fund cards with goal and asset previews, and timeline items. Each type is a
 * plain init-only container with defaults. None computes anything, so consistency between raw
 * numbers and their labels, or between counts and preview lists, rests on whoever fills the row.
 */
namespace Galnovex.Application.ReadModels;

public sealed class CapitalUtilityRow
{
    public long Id { get; init; }
    public string Origin { get; init; } = "";
    public string BusinessUnit { get; init; } = "Sin fuente";
    public string ProjectLabel { get; init; } = "—";
    public string DateLabel { get; init; } = "—";
    public string DateYear { get; init; } = "";
    public decimal NetUtility { get; init; }
    public string NetLabel { get; init; } = "—";
    /// <summary>
    /// RawPending and Pending are two separate amounts and CanAssign is a separate flag; this class
    /// ties none of them to the others, so a row whose Pending is zero can still carry CanAssign
    /// true if it is built that way.
    /// </summary>
    public decimal RawPending { get; init; }
    public decimal Pending { get; init; }
    public string PendingLabel { get; init; } = "—";
    public bool CanAssign { get; init; }
    public string StatusKey { get; init; } = "";
    public string StatusLabel { get; init; } = "";
}

public sealed class CapitalFundTemplateRow
{
    public long Id { get; init; }
    public string Name { get; init; } = "";
    public string Color { get; init; } = "#6D5DF6";
    public string PriorityLabel { get; init; } = "";
    public string Purpose { get; init; } = "Sin finalidad";
    /// <summary>
    /// DefaultPercentage is a decimal with no range enforced here, and PercentLabel is a separate
    /// string that is not formatted from it.
    /// </summary>
    public decimal DefaultPercentage { get; init; }
    public string PercentLabel { get; init; } = "";
    public int SortOrder { get; init; }
    public bool IsActive { get; init; }
    public string StatusLabel { get; init; } = "";
}

public sealed class CapitalHistoryRow
{
    public long Id { get; init; }
    public string DateLabel { get; init; } = "";
    public string Origin { get; init; } = "";
    public string Source { get; init; } = "";
    public string FundName { get; init; } = "";
    public string GoalName { get; init; } = "";
    public string PercentLabel { get; init; } = "";
    public string AmountLabel { get; init; } = "";
    public string Notes { get; init; } = "—";
}

public sealed class CapitalMovementRow
{
    public long Id { get; init; }
    public string DateLabel { get; init; } = "";
    public string MovementType { get; init; } = "";
    public string TypeLabel { get; init; } = "";
    public string FundName { get; init; } = "";
    public string Origin { get; init; } = "";
    public string Source { get; init; } = "";
    public string Description { get; init; } = "";
    /// <summary>
    /// Amount is a single decimal with no sign rule here, and MovementType and TypeLabel are free
    /// strings, so any meaning given to positive versus negative amounts lies outside this class.
    /// </summary>
    public decimal Amount { get; init; }
    public string Currency { get; init; } = "COP";
}

public sealed class CapitalFundCardRow
{
    public long Id { get; init; }
    public string Name { get; init; } = "";
    public string Description { get; init; } = "";
    public string Color { get; init; } = "#6D5DF6";
    public string PriorityLabel { get; init; } = "";
    public string Purpose { get; init; } = "Sin finalidad";
    public string BalanceLabel { get; init; } = "—";
    public string AssignedLabel { get; init; } = "—";
    /// <summary>
    /// These two labels are typed string? yet default to "—", so they are null only when an
    /// initializer sets null explicitly.
    /// </summary>
    public string? InvestedCapitalLabel { get; init; } = "—";
    public string? AvailableRemainingLabel { get; init; } = "—";
    public string CapitalTotalLabel { get; init; } = "—";
    public string MetaLabel { get; init; } = "—";
    public string ProgressLabel { get; init; } = "";
    public double Progress { get; init; }
    public string StatusLabel { get; init; } = "Activo";
    public bool IsActive { get; init; } = true;
    public bool IsArchived { get; init; }
    /// <summary>
    /// The count fields are independent of GoalPreviews and AssetPreviews; for example, GoalsCount
    /// can be 5 while GoalPreviews holds 3 items, since nothing here links them.
    /// </summary>
    public int GoalsCount { get; init; }
    public int AssetsCount { get; init; }
    public int AssignmentsCount { get; init; }
    public int MovementsCount { get; init; }
    public string LastMovementAgo { get; init; } = "Sin movimientos";
    public IReadOnlyList<FundGoalPreview> GoalPreviews { get; init; } = Array.Empty<FundGoalPreview>();
    public IReadOnlyList<FundAssetPreview> AssetPreviews { get; init; } = Array.Empty<FundAssetPreview>();
    public bool HasMeta { get; init; }
}

public sealed class FundGoalPreview
{
    public string Title { get; init; } = "";
    public string Color { get; init; } = "#6D5DF6";
    public string ProgressLabel { get; init; } = "0%";
}

public sealed class FundAssetPreview
{
    public string Name { get; init; } = "";
    public string ValueLabel { get; init; } = "—";
}

public sealed class CapitalTimelineItem
{
    public long Id { get; init; }
    public string Color { get; init; } = "#6D5DF6";
    public string Title { get; init; } = "";
    public string Meta { get; init; } = "";
    public string AmountLabel { get; init; } = "";
}
