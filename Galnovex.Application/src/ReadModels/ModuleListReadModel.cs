/*
 * An immutable, init-only bundle of display-ready values for module list screens. It covers KPI
 * cards, donuts, trend charts, finance detail tables, capital funds, wealth, habits, journal and
 * projects. Each property starts from a placeholder: a dash, an empty string, a preset label,
 * zero, null or an empty collection. That lets one instance be built with only the sections a
 * given screen fills and still be read safely everywhere else. Callers set values through object
 * initializers or derive variants with `with` expressions; nothing here computes or validates
 * them.
 */
namespace Galnovex.Application.ReadModels;

/// <summary>
/// Record equality compares every property, and the list and dictionary properties compare by
/// reference, so two instances built from separate but identical lists are not equal.
/// </summary>
public sealed record ModuleListReadModel
{
    public string Title { get; init; } = "";
    public string Subtitle { get; init; } = "";
    public string Eyebrow { get; init; } = "Módulo";
    public string DisplayCurrency { get; init; } = "COP";
    /// <summary>
    /// Unset KPI values show an em dash rather than an empty string, so a card still renders a
    /// visible placeholder.
    /// </summary>
    public string Kpi1 { get; init; } = "\u2014";
    public string Kpi2 { get; init; } = "\u2014";
    public string Kpi3 { get; init; } = "\u2014";
    public string Kpi4 { get; init; } = "\u2014";
    public string Kpi5 { get; init; } = "\u2014";
    public string Kpi6 { get; init; } = "\u2014";
    /// <summary>
    /// Only the first three cards have default captions; cards four to six have empty labels unless
    /// the builder supplies them.
    /// </summary>
    public string Kpi1Label { get; init; } = "Principal";
    public string Kpi2Label { get; init; } = "Secundario";
    public string Kpi3Label { get; init; } = "Estado";
    public string Kpi4Label { get; init; } = "";
    public string Kpi5Label { get; init; } = "";
    public string Kpi6Label { get; init; } = "";
    public string Kpi1Hint { get; init; } = "";
    public string Kpi2Hint { get; init; } = "";
    public string Kpi3Hint { get; init; } = "";
    public string Kpi4Hint { get; init; } = "";
    public string Kpi5Hint { get; init; } = "";
    public string Kpi6Hint { get; init; } = "";
    /// <summary>
    /// Signs, deltas and sparks stop at the fifth card, so the sixth card carries only a value,
    /// label and hint; each sign defaults to 0.
    /// </summary>
    public int Kpi1DeltaSign { get; init; }
    public int Kpi2DeltaSign { get; init; }
    public int Kpi3DeltaSign { get; init; }
    public int Kpi4DeltaSign { get; init; }
    public int Kpi5DeltaSign { get; init; }
    /// <summary>
    /// Null means no change figure is available, which is distinct from a computed change of zero.
    /// </summary>
    public float? Kpi1Delta { get; init; }
    public float? Kpi2Delta { get; init; }
    public float? Kpi3Delta { get; init; }
    public float? Kpi4Delta { get; init; }
    public float? Kpi5Delta { get; init; }
    /// <summary>Optional mini trend series per KPI card; empty hides the spark.</summary>
    public IReadOnlyList<double> Kpi1Spark { get; init; } = [];
    public IReadOnlyList<double> Kpi2Spark { get; init; } = [];
    public IReadOnlyList<double> Kpi3Spark { get; init; } = [];
    public IReadOnlyList<double> Kpi4Spark { get; init; } = [];
    public IReadOnlyList<double> Kpi5Spark { get; init; } = [];
    public string DonutTitle { get; init; } = "Distribución";
    /// <summary>Short label above the secondary donut (empty hides it).</summary>
    public string SecondaryDonutTitle { get; init; } = "";
    /// <summary>
    /// Paired with SecondaryDonutTitle above; an empty list means no slices even when the title is
    /// set.
    /// </summary>
    public IReadOnlyList<DonutSlice> SecondaryDonut { get; init; } = [];
    public string InsightsTitle { get; init; } = "Insights";
    public IReadOnlyList<string> Insights { get; init; } = [];
    public IReadOnlyList<DonutSlice> Donut { get; init; } = [];
    public IReadOnlyList<ModuleAction> Actions { get; init; } = [];
    public IReadOnlyList<ModuleListRow> Rows { get; init; } = [];
    public IReadOnlyList<IncomeDetailRow> IncomeRows { get; init; } = [];
    public IReadOnlyList<DebtDetailRow> DebtRows { get; init; } = [];
    /// <summary>
    /// ExpenseRows and RecurringRows share the ExpenseDetailRow shape but are filled independently.
    /// </summary>
    public IReadOnlyList<ExpenseDetailRow> ExpenseRows { get; init; } = [];
    /// <summary>Month-scoped transaction list caption.</summary>
    public string ExpenseHistoryLabel { get; init; } = "Movimientos del mes";
    public IReadOnlyList<ExpenseDetailRow> RecurringRows { get; init; } = [];
    /// <summary>
    /// Value/label pairs for filter selects; both lists default to empty, leaving the filters with
    /// no choices.
    /// </summary>
    public IReadOnlyList<(string Value, string Label)> FilterSources { get; init; } = [];
    public IReadOnlyList<(string Value, string Label)> FilterCategories { get; init; } = [];
    public IReadOnlyList<(string Help, string Title, string Balance)> StatusCards { get; init; } = [];
    /// <summary>
    /// Same dash placeholder as the KPI values, written as a literal character instead of an
    /// escape.
    /// </summary>
    public string QuickToday { get; init; } = "—";
    public string QuickWeek { get; init; } = "—";
    public string QuickMonth { get; init; } = "—";
    public string QuickYear { get; init; } = "—";
    /// <summary>Chart labels for the <b>last 30 days</b>.</summary>
    public IReadOnlyList<string> TrendLabels { get; init; } = [];
    /// <summary>Chart values for the <b>last 30 days</b>.</summary>
    public IReadOnlyList<double> TrendValues { get; init; } = [];
    /// <summary>Chart labels for the <b>last 90 days</b>.</summary>
    public IReadOnlyList<string> TrendLabels90 { get; init; } = [];
    /// <summary>
    /// Paired with TrendLabels90 by position; the record does not check that both sequences have
    /// the same count, and the same holds for the 180- and 365-day pairs.
    /// </summary>
    public IReadOnlyList<double> TrendValues90 { get; init; } = [];
    /// <summary>Chart labels for the <b>last 180 days</b>.</summary>
    public IReadOnlyList<string> TrendLabels180 { get; init; } = [];
    public IReadOnlyList<double> TrendValues180 { get; init; } = [];
    /// <summary>Chart labels for the <b>last 365 days</b>.</summary>
    public IReadOnlyList<string> TrendLabels365 { get; init; } = [];
    public IReadOnlyList<double> TrendValues365 { get; init; } = [];
    /// <summary>MIN / MAX / BEST DAY / AVG labels rendered under the balance chart.</summary>
    public string TrendStatMin { get; init; } = "—";
    public string TrendStatMax { get; init; } = "—";
    public string TrendStatBest { get; init; } = "—";
    public string TrendStatAvg { get; init; } = "—";
    public IReadOnlyList<(string Label, string Value, string Balance)> Quicks { get; init; } = [];
    public IReadOnlyList<(string Icon, string Text, string Tone)> Intelligence { get; init; } = [];
    public IReadOnlyList<IncomeSourceDetailRow> IncomeSourceRows { get; init; } = [];
    /// <summary>
    /// Null when no month-over-month percentage was computed.
    /// </summary>
    public float? MonthTrendPercent { get; init; }
    public int InstallmentsPaid { get; init; }
    public int InstallmentsLeft { get; init; }
    public string WealthNet { get; init; } = "—";
    public string WealthAssets { get; init; } = "—";
    public string WealthLiabilities { get; init; } = "—";
    /// <summary>
    /// Plain doubles default to 0, so an unset ratio or goal progress reads as zero rather than
    /// missing.
    /// </summary>
    public double DebtRatio { get; init; }
    public double WealthGoalProgress { get; init; }
    public string CreditInterestPaid { get; init; } = "—";
    public string CreditCapitalAmortized { get; init; } = "—";
    public string CreditInterestRemaining { get; init; } = "—";
    public string CreditEndDate { get; init; } = "—";
    public string CreditTotalCost { get; init; } = "—";
    /// <summary>
    /// The one boolean that defaults to true: an instance built without setting it reports the
    /// engine as consistent.
    /// </summary>
    public bool IsEngineConsistent { get; init; } = true;
    public bool ShowUtilityWarning { get; init; }
    public string UtilityWarningDetail { get; init; } = "";
    /// <summary>
    /// Capital and utility amounts are kept as raw decimals beside the formatted string labels,
    /// defaulting to 0.
    /// </summary>
    public decimal AvailableCapitalAmount { get; init; }
    public decimal GrossLiquidityAmount { get; init; }
    public decimal FundsExcessOverLiquidity { get; init; }
    public bool FundsNeedsReset { get; init; }
    public string FundsResetMessage { get; init; } = "";
    public decimal PendingUtilityAmount { get; init; }
    public decimal RawPendingUtilityAmount { get; init; }
    /// <summary>
    /// Null when no pending utility id was provided; PendingUtilityCount stays 0 in that default
    /// case.
    /// </summary>
    public long? FirstPendingUtilityId { get; init; }
    public int PendingUtilityCount { get; init; }
    public string MonthSummaryLabel { get; init; } = "";
    public string MonthGeneratedLabel { get; init; } = "—";
    public string MonthDistributedLabel { get; init; } = "—";
    public string MonthPendingLabel { get; init; } = "—";
    public string MonthAllocationsLabel { get; init; } = "—";
    public string MonthEfficiencyLabel { get; init; } = "—";
    public string DayInsight { get; init; } = "";
    public string SuggestedTotalLabel { get; init; } = "100% Sugerido";
    public decimal TemplateDistributionTotal { get; init; }
    /// <summary>
    /// When left unset this holds the enum member whose underlying value is 0.
    /// </summary>
    public Galnovex.Domain.Finance.DistributionTotalStatus TemplateDistributionStatus { get; init; }
    public string TemplateDistributionHeadline { get; init; } = "";
    public string TemplateDistributionDetail { get; init; } = "";
    public IReadOnlyList<CapitalUtilityRow> CapitalUtilities { get; init; } = [];
    public IReadOnlyList<CapitalFundTemplateRow> CapitalFundTemplates { get; init; } = [];
    public IReadOnlyList<CapitalHistoryRow> CapitalHistory { get; init; } = [];
    public IReadOnlyList<CapitalMovementRow> CapitalMovementRows { get; init; } = [];
    public IReadOnlyList<CapitalFundCardRow> CapitalFundCards { get; init; } = [];
    public IReadOnlyList<CapitalTimelineItem> CapitalTimeline { get; init; } = [];
    /// <summary>
    /// Defaults to the "portfolio" view name when the builder chooses none.
    /// </summary>
    public string PatrimonioView { get; init; } = "portfolio";
    public string DonutCenterLabel { get; init; } = "Total activos";
    public string DonutCenterValue { get; init; } = "—";
    public IReadOnlyList<AssetPortfolioCardRow> AssetCards { get; init; } = [];
    /// <summary>Label / value / tone rows for the wealth summary card.</summary>
    public IReadOnlyList<(string Label, string Value, string Tone)> WealthSummaryRows { get; init; } = [];
    public IReadOnlyList<(string Label, string Value)> WealthStats { get; init; } = [];
    /// <summary>
    /// Each entry keeps the period's value as a decimal with its delta already formatted as text.
    /// </summary>
    public IReadOnlyList<(string Period, decimal Value, string DeltaText)> WealthEvolution { get; init; } = [];
    public IReadOnlyList<AssetTypeCardRow> AssetTypeCards { get; init; } = [];
    public IReadOnlyList<ExpenseCategoryCardRow> ExpenseCategoryCards { get; init; } = [];
    public IReadOnlyList<GoalCardRow> GoalCards { get; init; } = [];
    public IReadOnlyList<(long FundAssetId, string Label)> GoalFundOptions { get; init; } = [];
    public IReadOnlyList<HabitCardRow> HabitCards { get; init; } = [];
    /// <summary>
    /// Nullable summary rows stay null unless set, unlike the list properties, which default to
    /// empty.
    /// </summary>
    public HabitJournalSummaryRow? HabitSummary { get; init; }
    public HabitStatsRow? HabitStats { get; init; }
    public IReadOnlyList<HabitAchievementRow> HabitAchievements { get; init; } = [];
    /// <summary>(id, color key, label, icon token) for the habit category select.</summary>
    public IReadOnlyList<(long CategoryId, string ColorKey, string Label, string Icon)> HabitCategories { get; init; } = [];
    /// <summary>(tag id, color, label) for the journal tags.</summary>
    public IReadOnlyList<(long TagId, string Color, string Label)> JournalTags { get; init; } = [];
    public JournalEntryDraftRow? JournalToday { get; init; }
    public IReadOnlyList<JournalRecentEntryRow> JournalRecentEntries { get; init; } = [];
    public IReadOnlyList<(long Id, string Label)> HabitGoalOptions { get; init; } = [];
    public string HabitDailyTip { get; init; } = "";
    public string HabitDailyQuote { get; init; } = "";
    /// <summary>
    /// A fresh empty Dictionary per instance. It uses the default ordinal string comparer, so keys
    /// are case-sensitive, and reading a missing key through the indexer throws; TryGetValue avoids
    /// that.
    /// </summary>
    public IReadOnlyDictionary<string, IReadOnlyList<(long Id, string Label)>> JournalLinkOptions { get; init; } =
        new Dictionary<string, IReadOnlyList<(long Id, string Label)>>();
    public IReadOnlyList<JournalModuleEntryRow> JournalModuleEntries { get; init; } = [];
    public IReadOnlyList<JournalModuleTagRow> JournalModuleTags { get; init; } = [];
    public IReadOnlyList<JournalCalendarDayRow> JournalCalendarDays { get; init; } = [];
    /// <summary>Canonical yyyy-MM for the journal calendar cursor.</summary>
    public string JournalMonthYm { get; init; } = "";
    /// <summary>
    /// Display text for the month whose canonical key is JournalMonthYm; the two are set
    /// separately.
    /// </summary>
    public string JournalMonthLabel { get; init; } = "";
    public JournalMonthlyStatsRow? JournalMonthlyStats { get; init; }
    public IReadOnlyList<JournalMoodSliceRow> JournalMoodChart { get; init; } = [];
    public IReadOnlyList<JournalModuleTagRow> JournalTopTags { get; init; } = [];
    public JournalGamificationRow? JournalGamification { get; init; }
    public JournalSectionCountsRow? JournalSectionCounts { get; init; }
    /// <summary>
    /// Null when no favorite tag is set.
    /// </summary>
    public long? JournalFavoriteTagId { get; init; }
    public string JournalDailyQuote { get; init; } = "";
    public IReadOnlyList<ProjectCardRow> ProjectCards { get; init; } = [];
    public IReadOnlyList<(string Value, string Label)> ProjectStatusOptions { get; init; } = [];
    public IReadOnlyList<(string Value, string Label)> ProjectPriorityOptions { get; init; } = [];
    public IReadOnlyList<(string Value, string Label)> ProjectFinancialStatusOptions { get; init; } = [];
    public IReadOnlyList<ProjectStatusBucket> ProjectStatusDistribution { get; init; } = [];
    public IReadOnlyList<ProjectStatusBucket> ProjectFinancialStatusDistribution { get; init; } = [];
    /// <summary>
    /// Income, cost and utility series line up with these labels by index.
    /// </summary>
    public IReadOnlyList<string> ProjectChartLabels { get; init; } = [];
    public IReadOnlyList<double> ProjectChartIncome { get; init; } = [];
    public IReadOnlyList<double> ProjectChartCosts { get; init; } = [];
    public IReadOnlyList<double> ProjectChartUtility { get; init; } = [];
    /// <summary>
    /// Stored as a double and defaults to 0 when no projects are counted.
    /// </summary>
    public double ProjectActivePercent { get; init; }
    public IReadOnlyList<string> ProjectAlerts { get; init; } = [];
    public ProjectCardRow? ProjectFeatured { get; init; }
    public IReadOnlyList<ProjectCardRow> ProjectUpcoming { get; init; } = [];
    /// <summary>Which financial list a write should refresh ("incomes"…), with the cache key of its scope.</summary>
    public string FinancialHotReloadKind { get; init; } = "";
    /// <summary>
    /// Goes with FinancialHotReloadKind; both default to empty strings.
    /// </summary>
    public string FinancialListScopeCacheKey { get; init; } = "";
    public HabitBoardBlock? HabitBoard { get; init; }
    /// <summary>
    /// Journal entries reuse the generic ModuleListRow shape used by Rows.
    /// </summary>
    public IReadOnlyList<ModuleListRow> JournalEntries { get; init; } = [];
    public IReadOnlyList<JournalSectionFilterToken> JournalSectionFilter { get; init; } = [];
    public IReadOnlyList<JournalMoodFilterToken> JournalMoodFilter { get; init; } = [];
    public IReadOnlyList<JournalModuleTagRow> JournalTagCloud { get; init; } = [];
    /// <summary>
    /// A value tuple, so when unset both Current and Best are 0 rather than null.
    /// </summary>
    public (int Current, int Best) JournalStreaks { get; init; }
    /// <summary>
    /// Kept separately from JournalCalendarDays although both hold JournalCalendarDayRow items;
    /// filling one does not fill the other.
    /// </summary>
    public IReadOnlyList<JournalCalendarDayRow> JournalCalendar { get; init; } = [];
}
