namespace Galnovex.Domain.Finance;

/// <summary>
/// Data Transfer Object for write operations on income sources.
/// Used to create and update income sources in the database.
/// </summary>
public sealed record IncomeSourceWriteData(
    string Name,
    string Description,
    string Color,
    string Icon,
    bool IsActive,
    int SortOrder = 0);
