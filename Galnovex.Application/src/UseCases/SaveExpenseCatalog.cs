/*
 * Gives the expense catalog screens one entry point for category and subcategory writes, each
 * forwarded to the financial engine with no checks of its own. Both save methods pick the
 * operation from the id: a positive id updates that row and returns the same id, while null, zero
 * or a negative id creates a new row and returns the engine's id. The user id reaches the engine
 * only on creation, and its default of 1 applies when a caller omits it.
 */
using Galnovex.Domain.Finance;

namespace Galnovex.Application.UseCases;

/// <summary>Expense categories and their subcategories: save, status, order, duplicate, delete.</summary>
public sealed class SaveExpenseCatalog
{
    private readonly IFinancialEngine _engine;

    public SaveExpenseCatalog(IFinancialEngine engine) => _engine = engine;

    /// <summary>Creates the category, or updates it when an id is given. Returns its id.</summary>
    public async Task<long> SaveCategoryAsync(long? categoryId, ExpenseCatalogCategoryWriteData data, long userId = 1, CancellationToken ct = default)
    {
        // For example, an id of 5 updates category 5 and returns 5, while null or 0 registers a
        // new category under userId and returns its new id.
        if (categoryId is > 0)
        {
            await _engine.UpdateExpenseCatalogCategoryAsync(categoryId.Value, data, ct).ConfigureAwait(false);
            return categoryId.Value;
        }

        return await _engine.RegisterExpenseCatalogCategoryAsync(userId, data, ct).ConfigureAwait(false);
    }

    public Task SetCategoryStatusAsync(long categoryId, string status, CancellationToken ct = default)
        => _engine.SetExpenseCatalogCategoryStatusAsync(categoryId, status, ct);

    /// <summary><paramref name="direction"/> is "up" or "down".</summary>
    public Task MoveCategoryAsync(long categoryId, string direction, CancellationToken ct = default)
        => _engine.MoveExpenseCatalogCategoryAsync(categoryId, direction, ct);

    /// <summary>Returns the id of the copy.</summary>
    public Task<long> DuplicateCategoryAsync(long categoryId, CancellationToken ct = default)
        => _engine.DuplicateExpenseCatalogCategoryAsync(categoryId, ct);

    public Task DeleteCategoryAsync(long categoryId, CancellationToken ct = default)
        => _engine.DeleteExpenseCatalogCategoryAsync(categoryId, ct);

    /// <summary>Creates a subcategory under <paramref name="categoryId"/>, or updates it when an id is given. Returns its id.</summary>
    public async Task<long> SaveSubcategoryAsync(long? subcategoryId, long categoryId, ExpenseCatalogSubcategoryWriteData data, long userId = 1, CancellationToken ct = default)
    {
        // The update call is not given categoryId, so that argument only matters when creating,
        // and sending a different category with an existing subcategory id does not reach the
        // engine.
        if (subcategoryId is > 0)
        {
            await _engine.UpdateExpenseCatalogSubcategoryAsync(subcategoryId.Value, data, ct).ConfigureAwait(false);
            return subcategoryId.Value;
        }

        return await _engine.RegisterExpenseCatalogSubcategoryAsync(userId, categoryId, data, ct).ConfigureAwait(false);
    }

    public Task SetSubcategoryStatusAsync(long subcategoryId, string status, CancellationToken ct = default)
        => _engine.SetExpenseCatalogSubcategoryStatusAsync(subcategoryId, status, ct);

    /// <summary>
    /// The direction text is passed on unchanged, as for categories, so the engine receives exactly
    /// what the caller sent.
    /// </summary>
    public Task MoveSubcategoryAsync(long subcategoryId, string direction, CancellationToken ct = default)
        => _engine.MoveExpenseCatalogSubcategoryAsync(subcategoryId, direction, ct);

    public Task DeleteSubcategoryAsync(long subcategoryId, CancellationToken ct = default)
        => _engine.DeleteExpenseCatalogSubcategoryAsync(subcategoryId, ct);
}
