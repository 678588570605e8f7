/*
 * Holds a project card for display and a status bucket for grouping counts. Both are init-only
 * data with no logic. Status, financial status and priority each come as key, label and color or
 * icon fields that builders set together.
 */
namespace Galnovex.Application.ReadModels;

public sealed class ProjectCardRow
{
    public long Id { get; init; }
    public string Name { get; init; } = "";
    public string Client { get; init; } = "";
    public string Responsible { get; init; } = "";
    /// <summary>
    /// The defaults describe one consistent in-progress state with its label and colors. Changing
    /// the key without its label and colors leaves them mismatched.
    /// </summary>
    public string StatusKey { get; init; } = "in_progress";
    public string StatusLabel { get; init; } = "En ejecución";
    public string StatusBg { get; init; } = "#EDE9FE";
    public string StatusFg { get; init; } = "#5B21B6";
    public string StatusIcon { get; init; } = "play-circle";
    public string FinancialStatusKey { get; init; } = "none";
    public string FinancialStatusLabel { get; init; } = "Sin pago";
    public string FinancialStatusBg { get; init; } = "#F1F5F9";
    public string FinancialStatusFg { get; init; } = "#64748B";
    public string FinancialStatusIcon { get; init; } = "circle";
    public string PriorityKey { get; init; } = "medium";
    public string PriorityLabel { get; init; } = "Media";
    public double CollectionPercent { get; init; }
    public decimal PaidAmount { get; init; }
    public decimal QuoteAmount { get; init; }
    public decimal ContractedAmount { get; init; }
    public string Currency { get; init; } = "COP";
    public string ContractedLabel { get; init; } = "—";
    public decimal ExpensesAmount { get; init; }
    public decimal UtilityAmount { get; init; }
    public string UtilityLabel { get; init; } = "—";
    /// <summary>
    /// The default uses a comma as decimal separator. This text is preformatted, not derived from
    /// MarginPercent.
    /// </summary>
    public string MarginLabel { get; init; } = "0,0%";
    public int ProgressPercent { get; init; }
    public double MarginPercent { get; init; }
    public string EndDateLabel { get; init; } = "Sin fecha";
    /// <summary>
    /// Dates are nullable strings, with null meaning no date, and are kept apart from the display
    /// text in EndDateLabel.
    /// </summary>
    public string? EndDateIso { get; init; }
    public string? StartDateIso { get; init; }
    public string? CreatedAtIso { get; init; }
    public bool IsOverdue { get; init; }
}

public sealed class ProjectStatusBucket
{
    public string Value { get; init; } = "";
    public string Label { get; init; } = "";
    public string Color { get; init; } = "#EF4444";
    public int Count { get; init; }
    public double Percent { get; init; }
}
