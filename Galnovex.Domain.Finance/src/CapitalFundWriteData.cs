namespace Galnovex.Domain.Finance;

/// <summary>
/// Data Transfer Object for write operations on capital funds.
/// Used to create and update capital funds in the repository.
/// </summary>
public sealed record CapitalFundWriteData(
    string Name,
    string Description,
    string Icon,
    string Color,
    string Status,
    string Priority,
    decimal DefaultPercentage,
    long? FinancialPurposeId,
    long? PrimaryGoalId,
    int SortOrder,
    string Notes,
    bool AllowsAutomaticAssignments);
