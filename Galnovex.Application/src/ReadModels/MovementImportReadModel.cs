/*
 * Holds parsed import rows for review and a preview that counts them. Rows have public setters, so
 * both counts are recomputed on every read.
 */
namespace Galnovex.Application.ReadModels;

public sealed class MovementImportDraftRow
{
    public bool Include { get; set; } = true;
    public int Index { get; set; }
    public DateOnly? Date { get; set; }
    public MovementImportKind Kind { get; set; } = MovementImportKind.Unknown;
    public string Description { get; set; } = "";
    public decimal? Amount { get; set; }
    public string Currency { get; set; } = "COP";
    public string? CategoryHint { get; set; }
    public string? SourceHint { get; set; }
    public bool IsDuplicate { get; set; }
    public string? DuplicateReason { get; set; }
    public string? ParseWarning { get; set; }
    /// <summary>
    /// A row is valid only with a date, an amount above zero (null or 0 fails), non-blank text, and
    /// a Kind of Income or Expense. Unknown, the default, fails.
    /// </summary>
    public bool IsValid => Date.HasValue && Amount is > 0m && !string.IsNullOrWhiteSpace(Description) && Kind is MovementImportKind.Income or MovementImportKind.Expense;
}

public sealed class MovementImportPreview
{
    public bool Ok { get; init; }
    public string Message { get; init; } = "";
    public string SourceFileName { get; init; } = "";
    public IReadOnlyList<MovementImportDraftRow> Rows { get; init; } = Array.Empty<MovementImportDraftRow>();
    /// <summary>
    /// Example: a valid included row, a valid duplicate and an invalid row give ValidCount 1 and
    /// DuplicateCount 1. Duplicates count whether or not they are valid.
    /// </summary>
    public int ValidCount => Rows.Count(r => r.IsValid && r.Include && !r.IsDuplicate);
    public int DuplicateCount => Rows.Count(r => r.IsDuplicate);
}
