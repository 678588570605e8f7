namespace Galnovex.Application.ReadModels;

/// <summary>CEO advisor board: health, summary, recommendations, detected opportunities and coaching blocks.</summary>
public sealed class CeoAdvisorBoardReadModel
{
    public bool DatabaseFound { get; init; } = true;
    public bool NeedsOnboarding { get; init; }
    public CeoOnboardingPanel? Onboarding { get; init; }
    public string AnalyzedAtDisplay { get; init; } = "";
    public CeoHealthCard? Health { get; init; }
    public CeoSummaryMetrics Summary { get; init; } = new();
    public IReadOnlyList<CeoRecommendationRow> Recommendations { get; init; } = [];
    public IReadOnlyList<CeoOpportunityCardRow> Opportunities { get; init; } = [];
    public CeoOpportunityBoard OpportunityBoard { get; init; } = new();
    public IReadOnlyList<CeoInsightRow> Insights { get; init; } = [];
    public IReadOnlyList<string> Warnings { get; init; } = [];
    public IReadOnlyList<string> Achievements { get; init; } = [];
    public IReadOnlyList<CeoHabitRow> Habits { get; init; } = [];
    public CeoTipOfDay? TipOfDay { get; init; }
    public IReadOnlyList<CeoGoalProgressRow> Goals { get; init; } = [];
    public IReadOnlyList<string> ActionPlan { get; init; } = [];
    public string FooterQuote { get; init; } = "";
}

/// <summary>Shown instead of the analysis while there is too little data.</summary>
public sealed class CeoOnboardingPanel
{
    public string Title { get; init; } = "";
    public string Description { get; init; } = "";
    public IReadOnlyList<CeoOnboardingAction> Actions { get; init; } = [];
}

/// <summary>First step suggested during onboarding.</summary>
public sealed class CeoOnboardingAction
{
    public string Label { get; init; } = "";
    public string Route { get; init; } = "";
    public string IconGlyph { get; init; } = "";
}

/// <summary>Financial health score (0–100) with its label, tone and explanation.</summary>
public sealed class CeoHealthCard
{
    public int Score { get; init; }
    public string Label { get; init; } = "";
    public string Tone { get; init; } = "";
    public string Explanation { get; init; } = "";
}

/// <summary>Month figures behind the analysis, raw and formatted.</summary>
public sealed class CeoSummaryMetrics
{
    public decimal CashFlow { get; init; }
    public decimal NetWorth { get; init; }
    public decimal SavingsRate { get; init; }
    public decimal DebtRatio { get; init; }
    public string CashFlowDisplay { get; init; } = "";
    public string NetWorthDisplay { get; init; } = "";
    public string SavingsRateDisplay { get; init; } = "";
}

/// <summary>Advice card; Impact runs from 1 (low) to 5 (high).</summary>
public sealed class CeoRecommendationRow
{
    public string IconGlyph { get; init; } = "";
    public string Tone { get; init; } = "";
    public string Title { get; init; } = "";
    public string Description { get; init; } = "";
    public int Impact { get; init; }
    public string Difficulty { get; init; } = "";
    public string Time { get; init; } = "";
    public string Route { get; init; } = "";
    public string? Cta { get; init; }
}

/// <summary>Opportunity detected in the user's data, with its estimated savings.</summary>
public sealed class CeoOpportunityCardRow
{
    public string Code { get; init; } = "";
    public string Fingerprint { get; init; } = "";
    public string Title { get; init; } = "";
    public string Detection { get; init; } = "";
    public string Rationale { get; init; } = "";
    public string Benefit { get; init; } = "";
    public string Tone { get; init; } = "";
    public string PriorityEmoji { get; init; } = "";
    public string PriorityLabel { get; init; } = "";
    public string CategoryLabel { get; init; } = "";
    public decimal? MonthlySaving { get; init; }
    public decimal? AnnualSaving { get; init; }
    public decimal? WealthImpact { get; init; }
    public string? MonthlySavingDisplay { get; init; }
    public string? AnnualSavingDisplay { get; init; }
    public string? WealthImpactDisplay { get; init; }
    public double? PaybackMonths { get; init; }
    public string? Route { get; init; }
    public bool CanApply { get; init; }
    public string Cta { get; init; } = "";
}

/// <summary>Totals of the detected opportunities.</summary>
public sealed class CeoOpportunityBoard
{
    public int Count { get; init; }
    public decimal TotalMonthlySaving { get; init; }
    public string TotalMonthlySavingDisplay { get; init; } = "";
}

/// <summary>Short observation with an icon and tone.</summary>
public sealed class CeoInsightRow
{
    public string IconGlyph { get; init; } = "";
    public string Tone { get; init; } = "";
    public string Text { get; init; } = "";
}

/// <summary>Habit score from 0 to 100.</summary>
public sealed class CeoHabitRow
{
    public string Label { get; init; } = "";
    public int Value { get; init; }
}

/// <summary>Quote of the day.</summary>
public sealed class CeoTipOfDay
{
    public string Quote { get; init; } = "";
    public string Author { get; init; } = "";
}

/// <summary>Active goal and its progress in percent.</summary>
public sealed class CeoGoalProgressRow
{
    public string Title { get; init; } = "";
    public double Progress { get; init; }
}

/// <summary>Opportunity line as shown in the CEO brief and the diagnosis board.</summary>
public sealed class CeoOpportunityRow
{
    public string Title { get; init; } = "";
    public string Detection { get; init; } = "";
    public string Priority { get; init; } = "";
    public string? MonthlySavingDisplay { get; init; }
    public string? Route { get; init; }
}

/// <summary>CEO brief: onboarding texts or up to eight opportunities with their total monthly saving.</summary>
public sealed class CeoBriefResult
{
    public bool NeedsOnboarding { get; init; }
    public string? OnboardingTitle { get; init; }
    public string Lede { get; init; } = "";
    public IReadOnlyList<CeoOnboardingAction> OnboardingActions { get; init; } = [];
    public IReadOnlyList<CeoOpportunityRow> Opportunities { get; init; } = [];
    public decimal TotalMonthlySaving { get; init; }
    public string TotalMonthlySavingDisplay { get; init; } = "";
}
