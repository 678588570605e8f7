/*
 * Immutable display records for the finance, project, habit, journal and goal screens. Each holds
 * text that is already formatted (labels, amounts, dates) alongside hex colors, icon names and
 * visibility flags, so views bind to them without further formatting. All properties are init-only
 * except MobileJournalTagItem.IsSelected, which can be set so a tag list can toggle selection in
 * place. Raw progress percentages are turned into 0–1 fractions by clamping, so out-of-range
 * inputs still draw a valid bar.
 */
namespace Galnovex.Mobile.Shared.Models;

public sealed class MobileFundTemplateItem
{
    public long Id { get; init; }
    public required string Name { get; init; }
    public required string PercentLabel { get; init; }
    public required string PriorityLabel { get; init; }
    public required string Purpose { get; init; }
    public required string StatusLabel { get; init; }
    public bool IsActive { get; init; }
    /// <summary>
    /// DefaultPercentage is the numeric value and PercentLabel is a separate display string.
    /// Nothing here derives one from the other, so whoever builds the item sets both.
    /// </summary>
    public decimal DefaultPercentage { get; init; }
}

public sealed class MobileCapitalTimelineItem
{
    public long Id { get; init; }
    public required string Title { get; init; }
    public required string Meta { get; init; }
    public required string AmountLabel { get; init; }
    public string Color { get; init; } = "#6D5DF6";
}

public sealed class MobileDashboardFooterItem
{
    public required string Title { get; init; }
    public required string MetaLabel { get; init; }
    public required string AmountLabel { get; init; }
    public string Route { get; init; } = "";
}

public sealed class MobileStatusChipItem
{
    public required string Label { get; init; }
    public required string Value { get; init; }
    /// <summary>
    /// Tone and AccentColor have independent defaults. Setting only Tone to something other than
    /// "good" still leaves the default accent color.
    /// </summary>
    public string Tone { get; init; } = "good";
    public string AccentColor { get; init; } = "#65BA9A";
}

public sealed class MobileAlertItem
{
    public required string Title { get; init; }
    public required string Message { get; init; }
    public string Severity { get; init; } = "info";
    /// <summary>
    /// Glyph defaults to "i", which pairs with the "info" severity default. Setting a different
    /// Severity keeps this glyph unless Glyph is set too.
    /// </summary>
    public string Glyph { get; init; } = "i";
    public string Kind { get; init; } = "default";
    public string CategoryLabel { get; init; } = "";
}

public sealed class MobileStatusMetricItem
{
    public required string Label { get; init; }
    public required string Value { get; init; }
}

public sealed class MobileProjectDashboardRow
{
    public required string Name { get; init; }
    public required string QuoteLabel { get; init; }
    public required string CostsLabel { get; init; }
    public required string UtilityLabel { get; init; }
    public required string MarginLabel { get; init; }
}

public sealed class MobileHabitDashboardItem
{
    public required string Name { get; init; }
    public required string Meta { get; init; }
}

public sealed class MobileCeoOpportunityItem
{
    public required string Title { get; init; }
    public required string Detection { get; init; }
    public required string Priority { get; init; }
    public string PriorityColor { get; init; } = "#3B82F6";
}

public sealed class MobileHabitListItem
{
    public long Id { get; init; }
    public required string Name { get; init; }
    public required string CategoryName { get; init; }
    public required string Detail { get; init; }
    public required string Badge { get; init; }
    public string Color { get; init; } = "#6D5DF6";
    public string Description { get; init; } = "";
    public string MetaIcon { get; init; } = "check-circle";
    public bool TodayCompleted { get; init; }
    public int Streak { get; init; }
    /// <summary>
    /// StreakLabel is text formatted separately from Streak. Its default matches a zero streak, but
    /// nothing here recomputes it when Streak is set.
    /// </summary>
    public string StreakLabel { get; init; } = "0 días";
    public bool IsArchived { get; init; }
    public double ProgressPct { get; init; }
    /// <summary>
    /// ProgressFraction divides by 100 and clamps to [0, 1]. For example, 45 gives 0.45, 130 gives
    /// 1 and -10 gives 0.
    /// </summary>
    public double ProgressFraction => Math.Clamp(ProgressPct / 100d, 0d, 1d);
    public string ProgressLabel { get; init; } = "0%";
    public string StatusKey { get; init; } = "pending";
    public bool ShowReminder { get; init; }
    public string ReminderLabel { get; init; } = "";
}

public sealed class MobileJournalListItem
{
    public long Id { get; init; }
    public required string Title { get; init; }
    public required string Preview { get; init; }
    public required string DateLabel { get; init; }
    public string EntryDateIso { get; init; } = "";
    /// <summary>
    /// Mood is nullable, unlike the other text fields here, so consumers must handle null.
    /// </summary>
    public string? Mood { get; init; }
}

public sealed class MobileProjectListItem
{
    public long Id { get; init; }
    public required string Name { get; init; }
    public required string Client { get; init; }
    public required string StatusLabel { get; init; }
    public required string AmountLabel { get; init; }
    public required string Detail { get; init; }
    public int ProgressPercent { get; init; }
    /// <summary>
    /// Visibility flags for the optional card sections. Each defaults to false, so every section
    /// must be switched on explicitly.
    /// </summary>
    public bool ShowClient { get; init; }
    public bool ShowMeta { get; init; }
    public bool ShowDate { get; init; }
    public bool ShowFinancialStatus { get; init; }
    public bool ShowProgress { get; init; }

    /// <summary>
    /// The integer percent becomes a 0–1 fraction. For example, 75 gives 0.75, 150 is clamped to 1
    /// and -5 is clamped to 0.
    /// </summary>
    public double ProgressFraction => Math.Clamp(ProgressPercent / 100d, 0d, 1d);

    // Card fields
    public string CostsLabel { get; init; } = "—";
    public string UtilityLabel { get; init; } = "—";
    /// <summary>
    /// The default is text that is already formatted with a decimal comma. It is shown as-is and is
    /// not computed from any number here.
    /// </summary>
    public string MarginLabel { get; init; } = "0,0%";
    public string ProgressLabel { get; init; } = "0%";
    public string DateLabel { get; init; } = "";
    public string StatusBg { get; init; } = "#E7F6F0";
    public string StatusFg { get; init; } = "#159A91";
    public string StatusIcon { get; init; } = "folder-kanban";
    public string FinancialStatusLabel { get; init; } = "";
    public string FinancialStatusBg { get; init; } = "#F1F5F9";
    public string FinancialStatusFg { get; init; } = "#64748B";

    // Pre-computed composed lines
    public string ClientLine { get; init; } = "";
    public string MetaLine { get; init; } = "";
    public string DateLine { get; init; } = "";
}

public sealed class MobileProjectChartColumn
{
    public required string Label { get; init; }
    /// <summary>
    /// These are the fractions for one chart column's three bars. Unlike the ProgressFraction
    /// properties, they are not clamped here, so the builder must supply values that are already
    /// scaled.
    /// </summary>
    public double IncomeFraction { get; init; }
    public double CostsFraction { get; init; }
    public double UtilityFraction { get; init; }
}

public sealed class MobileJournalTagItem
{
    public long Id { get; init; }
    public required string Name { get; init; }
    public string Color { get; init; } = "#94A3B8";
    /// <summary>
    /// This is a plain settable auto-property, so a tag's selection can be flipped on the existing
    /// instance. It raises no change notification by itself.
    /// </summary>
    public bool IsSelected { get; set; }
}

public sealed class MobileMoodOption
{
    public required string Value { get; init; }
    public required string Label { get; init; }
    public required string Emoji { get; init; }
}

public sealed class MobileProjectPaymentItem
{
    public long Id { get; init; }
    public required string Concept { get; init; }
    public required string TypeLabel { get; init; }
    /// <summary>
    /// TypeKey holds the machine key and TypeLabel holds the display text. "partial" is the key
    /// used when no type is given.
    /// </summary>
    public string TypeKey { get; init; } = "partial";
    public decimal Amount { get; init; }
    public required string AmountLabel { get; init; }
    public required string DateLabel { get; init; }
    /// <summary>
    /// PaidAtIso keeps the date as a string next to the formatted DateLabel. It and the other
    /// optional details are null when absent, not empty.
    /// </summary>
    public string? PaidAtIso { get; init; }
    public string? PaymentMethod { get; init; }
    public string? Reference { get; init; }
    public string? Notes { get; init; }
}

public sealed class MobileDistributionItem
{
    public required string Label { get; init; }
    public required string AmountLabel { get; init; }
    /// <summary>
    /// AccentColor is nullable with no default, unlike the other color properties here, which
    /// default to a hex string.
    /// </summary>
    public string? AccentColor { get; init; }
}

public sealed class MobileExpenseSlice
{
    public required string Label { get; init; }
    public required string AmountLabel { get; init; }
    public required string PercentLabel { get; init; }
    /// <summary>
    /// Percent is the numeric share and PercentLabel is its display form. Percent is not clamped or
    /// checked against the label.
    /// </summary>
    public double Percent { get; init; }
    public string Color { get; init; } = "#65BA9A";
    public string LucideIcon { get; init; } = "circle";
}

public sealed class MobileFilterChip
{
    public required string Key { get; init; }
    public required string Label { get; init; }
    /// <summary>
    /// IsSelected is init-only, so changing which chip is selected means building a new chip list.
    /// </summary>
    public bool IsSelected { get; init; }
}
