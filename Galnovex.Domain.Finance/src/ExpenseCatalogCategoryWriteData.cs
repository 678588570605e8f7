/*
 * Immutable record holding the values for writing an expense catalog category.
 */
namespace Galnovex.Domain.Finance;

public sealed record ExpenseCatalogCategoryWriteData(
    string Name,
    string Description,
    string Icon,
    string Color,
    string Status);
