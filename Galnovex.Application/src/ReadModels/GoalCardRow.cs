/*
 * Declares an init-only row for one goal, holding raw amounts alongside separate string labels and
 * fund and date fields.
 */
namespace Galnovex.Application.ReadModels;

public sealed class GoalCardRow
{
    public long Id { get; init; }
    public string Title { get; init; } = "";
    public string Description { get; init; } = "";
    public string Color { get; init; } = "#6D5DF6";
    public string Icon { get; init; } = "target";
    public string StatusKey { get; init; } = "active";
    public string StatusLabel { get; init; } = "Activa";
    public bool IsArchived { get; init; }
    public bool IsCompleted { get; init; }
    public string Currency { get; init; } = "COP";
    public decimal CurrentAmount { get; init; }
    public decimal TargetAmount { get; init; }
    public string CurrentLabel { get; init; } = "";
    public string TargetLabel { get; init; } = "";
    /// <summary>
    /// ProgressLabel defaults to "0,0%", written with a comma decimal separator, while
    /// ProgressPercent is a double that defaults to 0 and is not derived from CurrentAmount and
    /// TargetAmount here.
    /// </summary>
    public string ProgressLabel { get; init; } = "0,0%";
    public double ProgressPercent { get; init; }
    public long? CapitalFundId { get; init; }
    public string FundName { get; init; } = "Sin fondo asociado";
    public decimal FundSharePercentage { get; init; }
    public string FundShareLabel { get; init; } = "";
    /// <summary>
    /// TargetDateIso is null when no date is set, while TargetDateLabel keeps its own non-null
    /// fallback text.
    /// </summary>
    public string? TargetDateIso { get; init; }
    public string TargetDateLabel { get; init; } = "Sin fecha objetivo";
}
