/*
 * Immutable view data for one project's workspace. The builder sets everything through init-only
 * properties, and the object cannot change once built. Status, financial status and priority each
 * come as a key, a label and StatusBg/StatusFg-style strings; the status pair also carries an
 * icon. Each money figure is kept twice: as a raw number for arithmetic and as a ready-made label
 * for display. Related records hang off the root as lists of small row classes that are built the
 * same way. Unset strings default to empty and unset lists to an empty collection, so readers see
 * empties rather than null unless a builder passes null.
 */
namespace Galnovex.Application.ReadModels;

/// <summary>One project's workspace: status, money figures with their labels, cost breakdown and related records.</summary>
public sealed class ProjectWorkspaceReadModel
{
    public long Id { get; init; }
    public string Name { get; init; } = "";
    public string Client { get; init; } = "";
    public string Responsible { get; init; } = "";
    /// <summary>
    /// These defaults apply only when the builder leaves the key unset. Nothing here checks a key
    /// against a known set.
    /// </summary>
    public string StatusKey { get; init; } = "in_progress";
    public string StatusLabel { get; init; } = "";
    public string StatusBg { get; init; } = "";
    public string StatusFg { get; init; } = "";
    public string StatusIcon { get; init; } = "";
    public string FinancialStatusKey { get; init; } = "none";
    public string FinancialStatusLabel { get; init; } = "";
    public string FinancialStatusBg { get; init; } = "";
    public string FinancialStatusFg { get; init; } = "";
    public string FinancialStatusIcon { get; init; } = "";
    public string PriorityKey { get; init; } = "medium";
    public string PriorityLabel { get; init; } = "";
    public string PriorityBg { get; init; } = "";
    public string PriorityFg { get; init; } = "";
    /// <summary>
    /// This currency code is used when none is given. No amount or label in this class is converted
    /// or formatted with it here.
    /// </summary>
    public string Currency { get; init; } = "COP";
    public string Notes { get; init; } = "";
    /// <summary>
    /// This is a plain int with no clamping, so values outside 0–100 pass through unchanged.
    /// </summary>
    public int ProgressPercent { get; init; }
    public string StartDateLabel { get; init; } = "";
    public string EndDateLabel { get; init; } = "";
    /// <summary>
    /// The ISO date strings are optional and may be null, while their label counterparts are never
    /// null and default to empty.
    /// </summary>
    public string? StartDateIso { get; init; }
    public string? EndDateIso { get; init; }
    /// <summary>
    /// The raw amounts are decimal, but the two percentages below are double. Code that compares
    /// them must convert one side explicitly.
    /// </summary>
    public decimal QuoteAmount { get; init; }
    public decimal ContractedAmount { get; init; }
    public decimal PaidAmount { get; init; }
    public decimal PendingAmount { get; init; }
    public decimal ExpensesAmount { get; init; }
    public decimal UtilityAmount { get; init; }
    public double MarginPercent { get; init; }
    public double CollectionPercent { get; init; }
    public bool HasAdvancePayment { get; init; }
    /// <summary>
    /// Each label is text set independently of its amount. Nothing here recomputes a label when an
    /// amount changes.
    /// </summary>
    public string QuoteLabel { get; init; } = "";
    public string ContractedLabel { get; init; } = "";
    public string PaidLabel { get; init; } = "";
    public string PendingLabel { get; init; } = "";
    public string ExpensesLabel { get; init; } = "";
    public string UtilityLabel { get; init; } = "";
    public string MarginLabel { get; init; } = "";
    /// <summary>
    /// This flag is set separately from CostBreakdownRows. A view may show or hide the breakdown
    /// even when the list is empty or filled.
    /// </summary>
    public bool HasCostBreakdown { get; init; }
    /// <summary>
    /// Each entry is a pair of display strings, a label and its already formatted value.
    /// </summary>
    public IReadOnlyList<(string Label, string Value)> CostBreakdownRows { get; init; } = [];
    public IReadOnlyList<ProjectQuoteRow> Quotes { get; init; } = [];
    public IReadOnlyList<ProjectExpenseRow> Expenses { get; init; } = [];
    public IReadOnlyList<ProjectPaymentRow> Payments { get; init; } = [];
    public IReadOnlyList<ProjectSupplierLinkRow> SupplierLinks { get; init; } = [];
    public IReadOnlyList<ProjectDocumentRow> Documents { get; init; } = [];
    public IReadOnlyList<ProjectTimelineRow> Timeline { get; init; } = [];
    public IReadOnlyList<ProjectNoteRow> WorkspaceNotes { get; init; } = [];
}

/// <summary>Quote issued for the project.</summary>
public sealed class ProjectQuoteRow
{
    public long Id { get; init; }
    public string Number { get; init; } = "";
    public string StatusLabel { get; init; } = "";
    public string TotalLabel { get; init; } = "";
    public string IssuedLabel { get; init; } = "";
    /// <summary>
    /// Nothing in this class limits how many quotes in a list have IsCurrent set.
    /// </summary>
    public bool IsCurrent { get; init; }
}

/// <summary>Expense linked to the project.</summary>
public sealed class ProjectExpenseRow
{
    public long Id { get; init; }
    public string Description { get; init; } = "";
    /// <summary>
    /// Amount is for sums and AmountLabel is for display; both are filled by the builder.
    /// </summary>
    public decimal Amount { get; init; }
    public string AmountLabel { get; init; } = "";
    public string DateLabel { get; init; } = "";
    public string? SpentAtIso { get; init; }
    public string CategoryLabel { get; init; } = "";
    public string CategoryKey { get; init; } = "";
    public string NatureKey { get; init; } = "";
    public string? Notes { get; init; }
}

/// <summary>Client payment; TypeKey is advance, partial, final, retention or discount.</summary>
public sealed class ProjectPaymentRow
{
    public long Id { get; init; }
    public string Concept { get; init; } = "";
    /// <summary>
    /// TypeKey defaults to "partial" when unset, and any string is accepted.
    /// </summary>
    public string TypeKey { get; init; } = "partial";
    public string TypeLabel { get; init; } = "";
    public decimal Amount { get; init; }
    public string AmountLabel { get; init; } = "";
    public string DateLabel { get; init; } = "";
    public string? PaidAtIso { get; init; }
    /// <summary>
    /// IncomeId is optional; null means no income id was set for this payment.
    /// </summary>
    public long? IncomeId { get; init; }
    public string? PaymentMethod { get; init; }
    public string? Reference { get; init; }
    public string? Notes { get; init; }
}

/// <summary>Supplier tied to one of the project's expenses.</summary>
public sealed class ProjectSupplierLinkRow
{
    public long SupplierId { get; init; }
    public string SupplierName { get; init; } = "";
    public string TypeLabel { get; init; } = "";
    /// <summary>
    /// ExpenseId holds the id of the expense this supplier appears on.
    /// </summary>
    public long ExpenseId { get; init; }
    public string Concept { get; init; } = "";
    public string AmountLabel { get; init; } = "";
    public string DateLabel { get; init; } = "";
}

/// <summary>Document attached to the project.</summary>
public sealed class ProjectDocumentRow
{
    public long Id { get; init; }
    public string Name { get; init; } = "";
    public string CategoryLabel { get; init; } = "";
    public string SizeLabel { get; init; } = "";
    public string DateLabel { get; init; } = "";
}

/// <summary>Timeline event or milestone.</summary>
public sealed class ProjectTimelineRow
{
    public long Id { get; init; }
    public string Title { get; init; } = "";
    public string? Description { get; init; }
    public string DateLabel { get; init; } = "";
    /// <summary>
    /// IsMilestone is what separates a milestone from an ordinary event in the same timeline list.
    /// </summary>
    public bool IsMilestone { get; init; }
}

/// <summary>Note written in the project workspace.</summary>
public sealed class ProjectNoteRow
{
    public long Id { get; init; }
    public string Title { get; init; } = "";
    public string Body { get; init; } = "";
    public string DateLabel { get; init; } = "";
}
