namespace Galnovex.Application.ReadModels;

/// <summary>
/// Diagnosis board: integrity checks of the financial data against the engine, the findings among them, summary
/// cards and quick actions. Primary, Findings and AllChecks stay empty when there is nothing to check.
/// </summary>
public sealed class DiagnosisBoardReadModel
{
    public bool DatabaseFound { get; init; }
    public string? ErrorMessage { get; init; }
    public string PeriodLabel { get; init; } = "";
    public string GeneratedAt { get; init; } = "";
    public string UserDisplayName { get; init; } = "";
    public DiagnosisHeadline Headline { get; init; } = new();
    public IReadOnlyList<DiagnosisSummaryCardRow> SummaryCards { get; init; } = [];
    public DiagnosisFindingRow? Primary { get; init; }
    /// <summary>Checks that are not ok, most severe first.</summary>
    public IReadOnlyList<DiagnosisFindingRow> Findings { get; init; } = [];
    public IReadOnlyList<DiagnosisFindingRow> AllChecks { get; init; } = [];
    public IReadOnlyList<DiagnosisQuickAction> QuickActions { get; init; } = [];
    public IReadOnlyList<DiagnosisTechnicalCheckRow> TechnicalChecks { get; init; } = [];
    public IReadOnlyList<DiagnosisCeoOpportunityRow> CeoOpportunities { get; init; } = [];
    public string SystemStatusLabel { get; init; } = "";
}

/// <summary>Title of the board; Tone is "ok", "error", "warning" or "recommendation".</summary>
public sealed class DiagnosisHeadline
{
    public string Tone { get; init; } = "ok";
    public string Title { get; init; } = "";
    public string Subtitle { get; init; } = "";
}

/// <summary>One summary card (cash flow, coverage, net worth…).</summary>
public sealed class DiagnosisSummaryCardRow
{
    public string Title { get; init; } = "";
    public string Level { get; init; } = "ok";
    public string Value { get; init; } = "";
    public string Description { get; init; } = "";
    public string IconGlyph { get; init; } = "";
}

/// <summary>One check as shown to the user; Level is "error", "warning", "recommendation", "info" or "ok".</summary>
public sealed class DiagnosisFindingRow
{
    public string Key { get; init; } = "";
    public string Title { get; init; } = "";
    public string Level { get; init; } = "ok";
    public string LevelLabel { get; init; } = "";
    /// <summary>1 for errors up to 5 for ok checks.</summary>
    public int PriorityRank { get; init; }
    public string Message { get; init; } = "";
    public string ActionHint { get; init; } = "";
    public IReadOnlyList<DiagnosisMetricRow> Metrics { get; init; } = [];
    public IReadOnlyList<DiagnosisRecommendationRow> Recommendations { get; init; } = [];
    public int? CoveragePct { get; init; }
    public decimal? ImpactAmount { get; init; }
    public string? ImpactDisplay { get; init; }
    public string IconGlyph { get; init; } = "";
}

/// <summary>A value of a check (expected, calculated, gap).</summary>
public sealed class DiagnosisMetricRow
{
    public string Label { get; init; } = "";
    public string Value { get; init; } = "";
    public bool Danger { get; init; }
    public string? Hint { get; init; }
}

/// <summary>An action suggested for a finding, with the route that opens it.</summary>
public sealed class DiagnosisRecommendationRow
{
    public string Title { get; init; } = "";
    public string Description { get; init; } = "";
    public string? ImpactLabel { get; init; }
    public string Route { get; init; } = "";
    public string Cta { get; init; } = "";
}

/// <summary>A shortcut shown on the board.</summary>
public sealed class DiagnosisQuickAction
{
    public string Label { get; init; } = "";
    public string Route { get; init; } = "";
    public string IconGlyph { get; init; } = "";
}

/// <summary>A check as the engine and the stored data give it, for the technical view.</summary>
public sealed class DiagnosisTechnicalCheckRow
{
    public string Module { get; init; } = "";
    public string StatusLabel { get; init; } = "";
    public string Kind { get; init; } = "";
    public string ExpectedDisplay { get; init; } = "";
    public string CalculatedDisplay { get; init; } = "";
    public string DifferenceDisplay { get; init; } = "";
    public string Service { get; init; } = "";
    public string File { get; init; } = "";
    public string? TechnicalNote { get; init; }
}

/// <summary>A CEO opportunity listed on the board.</summary>
public sealed class DiagnosisCeoOpportunityRow
{
    public string Title { get; init; } = "";
    public string Detection { get; init; } = "";
}
