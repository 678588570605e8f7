/*
 * Shapes the money vault board for display and the data used to write a vault. A board holds
 * metrics, vault cards and the current search, filter and sort choices. Each card carries its own
 * movements, goal links and fund allocations. The audit model sets calculated and stored balances
 * side by side per vault. MoneyVaultWriteRules.Normalize clears the automatic percentage on write
 * data whenever fund linking applies.
 */
namespace Galnovex.Application.ReadModels;

public sealed class MoneyVaultsBoardReadModel
{
    /// <summary>
    /// DatabaseFound defaults to true, so a board built without setting it reports the database as
    /// found.
    /// </summary>
    public bool DatabaseFound { get; init; } = true;
    public string? ErrorMessage { get; init; }
    public MoneyVaultMetricsReadModel Metrics { get; init; } = new();
    /// <summary>
    /// Both vault lists default to empty arrays rather than null, so views can enumerate them
    /// without null checks.
    /// </summary>
    public IReadOnlyList<MoneyVaultCardReadModel> AllVaults { get; init; } = Array.Empty<MoneyVaultCardReadModel>();
    public IReadOnlyList<MoneyVaultCardReadModel> Vaults { get; init; } = Array.Empty<MoneyVaultCardReadModel>();
    public string Search { get; init; } = "";
    /// <summary>
    /// The "active" filter and "priority" sort apply whenever these properties are left unset.
    /// </summary>
    public string Filter { get; init; } = "active";
    public string SortBy { get; init; } = "priority";
    /// <summary>
    /// This array is static and shared. Every board that leaves IconOptions unset points at this
    /// same array instance, not a copy, and Currencies does the same with DefaultCurrencies.
    /// </summary>
    public static readonly string[] DefaultIcons =
    [
        "landmark", "wallet", "credit-card", "shield", "target", "piggy-bank", "home", "car", "plane",
        "graduation-cap", "briefcase", "coins", "heart", "gift", "calendar"
    ];
    public static readonly (string Code, string Label)[] DefaultCurrencies =
    [
        ("COP", "COP Peso Colombiano"),
        ("USD", "USD Dólar Estadounidense"),
        ("EUR", "EUR Euro"),
        ("MXN", "MXN Peso Mexicano"),
        ("CLP", "CLP Peso Chileno"),
        ("PEN", "PEN Sol Peruano"),
        ("ARS", "ARS Peso Argentino"),
        ("GBP", "GBP Libra Esterlina"),
        ("JPY", "JPY Yen"),
        ("BRL", "BRL Real Brasileño")
    ];
    public IReadOnlyList<string> IconOptions { get; init; } = DefaultIcons;
    public IReadOnlyList<(string Code, string Label)> Currencies { get; init; } = DefaultCurrencies;
    public MoneyVaultAuditReadModel? Audit { get; init; }
    public bool ShowAudit { get; init; }
    public string? FlashMessage { get; init; }
}

public sealed class MoneyVaultMetricsReadModel
{
    /// <summary>
    /// Each amount has a matching preformatted label. Label defaults such as "$0" and "0%" do not
    /// follow the numeric value, so set both together to keep them in step.
    /// </summary>
    public string AccountBalanceLabel { get; init; } = "$0";
    public decimal AccountBalance { get; init; }
    public string ReservedLabel { get; init; } = "$0";
    public decimal Reserved { get; init; }
    public string ReservedPctLabel { get; init; } = "0%";
    public double ReservedSharePct { get; init; }
    public string FreeLabel { get; init; } = "$0";
    public decimal Free { get; init; }
    public string TargetLabel { get; init; } = "$0";
    public decimal Target { get; init; }
    public string CompletionLabel { get; init; } = "0%";
    public int ActiveCount { get; init; }
    public int ArchivedCount { get; init; }
    public string OverReservedLabel { get; init; } = "$0";
    public decimal OverReserved { get; init; }
}

/// <summary>
/// One vault card. Most numeric values come paired with a ready-made label, and Status drives
/// IsArchived.
/// </summary>
public sealed class MoneyVaultCardReadModel
{
    public long Id { get; init; }
    public string Name { get; init; } = "";
    public string? Description { get; init; }
    public string Icon { get; init; } = "landmark";
    public string Color { get; init; } = "#6D5DF6";
    public string Currency { get; init; } = "COP";
    public string Status { get; init; } = "active";
    public string StatusLabel { get; init; } = "Activa";
    public string Priority { get; init; } = "medium";
    public string PriorityLabel { get; init; } = "Media";
    public int SortOrder { get; init; }
    /// <summary>
    /// TargetAmount and AutomaticPercentage are nullable, so a vault can have neither.
    /// AutomaticLabel defaults to "No configurada" independently of them.
    /// </summary>
    public string? TargetLabel { get; init; }
    public decimal? TargetAmount { get; init; }
    public string AutomaticLabel { get; init; } = "No configurada";
    public decimal? AutomaticPercentage { get; init; }
    public string ReservedLabel { get; init; } = "$0";
    public decimal ReservedBalance { get; init; }
    public string ProgressLabel { get; init; } = "0%";
    public double ProgressPct { get; init; }
    /// <summary>
    /// Compares Status to "archived" ignoring case, so "Archived" also counts. Any other value,
    /// including the "active" default, gives false.
    /// </summary>
    public bool IsArchived => string.Equals(Status, "archived", StringComparison.OrdinalIgnoreCase);
    public IReadOnlyList<MoneyVaultMovementRow> RecentMovements { get; init; } = Array.Empty<MoneyVaultMovementRow>();
    public MoneyVaultMovementRow? LastMovement { get; init; }
    public string GoalsAssignedLabel { get; init; } = "$0";
    public decimal GoalsAssignedTotal { get; init; }
    public string GoalsUnassignedLabel { get; init; } = "$0";
    public decimal GoalsUnassignedTotal { get; init; }
    public IReadOnlyList<VaultGoalLinkRow> LinkedGoals { get; init; } = Array.Empty<VaultGoalLinkRow>();
    public IReadOnlyList<VaultFundAllocationRow> LinkedFunds { get; init; } = Array.Empty<VaultFundAllocationRow>();
    /// <summary>
    /// HasFundAllocations is stored, not derived from LinkedFunds, so whoever builds the card must
    /// keep the two consistent.
    /// </summary>
    public bool HasFundAllocations { get; init; }
    public decimal LedgerReservedBalance { get; init; }
}

public sealed class VaultFundAllocationRow
{
    public long FundId { get; init; }
    public string FundName { get; init; } = "";
    public decimal SharePercent { get; init; }
    public string ShareLabel { get; init; } = "";
    public decimal FundBalance { get; init; }
    public string FundBalanceLabel { get; init; } = "";
    public decimal ReservedAmount { get; init; }
    public string ReservedLabel { get; init; } = "";
}

/// <summary>
/// One fund link in write input. UsesFundAllocations counts an entry only if its fund id is
/// positive and its share is above 0.009.
/// </summary>
public sealed class VaultFundAllocationWrite
{
    public long CapitalFundId { get; init; }
    public decimal SharePercentage { get; init; }
}

public sealed class VaultFundOptionRow
{
    public long Id { get; init; }
    public string Name { get; init; } = "";
    public decimal Balance { get; init; }
    public string BalanceLabel { get; init; } = "";
    public string Currency { get; init; } = "COP";
}

public sealed class VaultGoalLinkRow
{
    public long GoalId { get; init; }
    public string Title { get; init; } = "";
    public decimal SharePercent { get; init; }
    public string ShareLabel { get; init; } = "";
    public decimal ReservedAmount { get; init; }
    public string ReservedLabel { get; init; } = "";
    public double GoalProgressPercent { get; init; }
    public string GoalProgressLabel { get; init; } = "";
    public bool IsCompleted { get; init; }
}

public sealed class MoneyVaultMovementRow
{
    public long Id { get; init; }
    public string Type { get; init; } = "";
    public string TypeLabel { get; init; } = "";
    public decimal Amount { get; init; }
    public string AmountLabel { get; init; } = "$0";
    public bool IsPositive { get; init; }
    public string OccurredLabel { get; init; } = "";
    public string RelativeLabel { get; init; } = "";
    public string? Description { get; init; }
    public string Currency { get; init; } = "COP";
}

/// <summary>
/// Formula is a fixed default text. Balanced and IdentitySummary are filled in by whoever builds
/// the audit.
/// </summary>
public sealed class MoneyVaultAuditReadModel
{
    public bool Balanced { get; init; }
    public string Formula { get; init; } = "Liquidez = Capital Libre + Reservado + Comprometido";
    public string IdentitySummary { get; init; } = "";
    public IReadOnlyList<MoneyVaultAuditRow> Vaults { get; init; } = Array.Empty<MoneyVaultAuditRow>();
}

public sealed class MoneyVaultAuditRow
{
    public long VaultId { get; init; }
    public string Name { get; init; } = "";
    public string Status { get; init; } = "";
    public string EntriesLabel { get; init; } = "$0";
    public string ExitsLabel { get; init; } = "$0";
    public string CalculatedLabel { get; init; } = "$0";
    public string StoredLabel { get; init; } = "$0";
    public string DiffLabel { get; init; } = "$0";
    public bool HasDiff { get; init; }
}

/// <summary>
/// Write input for a vault. Normalize copies it field by field, so a property added here must also
/// be copied there, or it resets to its default in the copy.
/// </summary>
public sealed class MoneyVaultWriteData
{
    public string Name { get; init; } = "";
    public string? Description { get; init; }
    public string Icon { get; init; } = "landmark";
    public string Color { get; init; } = "#6D5DF6";
    public decimal? TargetAmount { get; init; }
    public string Currency { get; init; } = "COP";
    public decimal? AutomaticPercentage { get; init; }
    public string Status { get; init; } = "active";
    public string Priority { get; init; } = "medium";
    public int SortOrder { get; init; }
    /// <summary>
    /// To UsesFundAllocations, null and an empty list both mean no allocations.
    /// </summary>
    public IReadOnlyList<VaultFundAllocationWrite>? FundAllocations { get; init; }
}

public static class MoneyVaultWriteRules
{
    /// <summary>When fund allocations are present, automatic reserve migration does not apply.</summary>
    public static bool UsesFundAllocations(IReadOnlyList<VaultFundAllocationWrite>? allocations)
        => allocations is not null && allocations.Any(a => a.CapitalFundId > 0 && a.SharePercentage > 0.009m);

    /// <summary>
    /// Returns the same instance when fund linking is unavailable and no allocation counts;
    /// otherwise it returns a copy with AutomaticPercentage set to null. Example: with
    /// fundLinkingAvailable false and one allocation of fund 4 at share 0.005, the share is not
    /// above 0.009, so data comes back unchanged. Raising that share to 0.01 yields a copy with the
    /// percentage cleared.
    /// </summary>
    public static MoneyVaultWriteData Normalize(MoneyVaultWriteData data, bool fundLinkingAvailable = false)
    {
        // When fundLinkingAvailable is true, the percentage is cleared even if no allocation is
        // given.
        if (!fundLinkingAvailable && !UsesFundAllocations(data.FundAllocations))
            return data;
        // Builds a new object because every property is init-only. The caller's data keeps its
        // automatic percentage.
        return new MoneyVaultWriteData
        {
            Name = data.Name,
            Description = data.Description,
            Icon = data.Icon,
            Color = data.Color,
            TargetAmount = data.TargetAmount,
            Currency = data.Currency,
            AutomaticPercentage = null,
            Status = data.Status,
            Priority = data.Priority,
            SortOrder = data.SortOrder,
            FundAllocations = data.FundAllocations
        };
    }
}
