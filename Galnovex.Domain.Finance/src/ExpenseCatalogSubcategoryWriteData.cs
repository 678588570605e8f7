/*
 * Immutable record of the name, description and status for writing an expense catalog subcategory.
 */
namespace Galnovex.Domain.Finance;

public sealed record ExpenseCatalogSubcategoryWriteData(
    string Name,
    string Description,
    string Status);
