/*
 * Wraps another module list store and localizes what it returns. Module list, expenses and journal
 * loads await the inner store and then pass the model through ModuleUiLocalizer. Form and project
 * workspace loads go straight through to the inner store unchanged. A separate static holder keeps
 * a display currency code for each async flow, with a default code when none is set.
 */
using Galnovex.Application.Abstractions;
using Galnovex.Application.Finance;
using Galnovex.Application.Localization;
using Galnovex.Application.ReadModels;

namespace Galnovex.Infrastructure.Persistence;

/// <summary>Traduce textos de módulos al locale del shell.</summary>
public sealed class LocalizingModuleListStore : IModuleListStore
{
    /// <summary>
    /// Decorated store that does the actual loading; this class never builds a model itself.
    /// </summary>
    private readonly IModuleListStore _inner;

    public LocalizingModuleListStore(IModuleListStore inner)
    {
        _inner = inner;
    }

    public async Task<ModuleListReadModel> LoadAsync(string moduleId, CancellationToken cancellationToken = default)
    {
        var model = await _inner.LoadAsync(moduleId, cancellationToken).ConfigureAwait(false);
        // The caller's moduleId doubles as the localization key, so the same id selects both the
        // data and its translations.
        return ModuleUiLocalizer.Localize(moduleId, model);
    }

    public async Task<ModuleListReadModel> LoadExpensesModuleAsync(ExpenseListPeriodRequest? period = null, CancellationToken cancellationToken = default)
    {
        var model = await _inner.LoadExpensesModuleAsync(period, cancellationToken).ConfigureAwait(false);
        // This loader has no module id parameter, so the localization key is fixed to match the
        // expenses module.
        return ModuleUiLocalizer.Localize("expenses", model);
    }

    /// <summary>
    /// Form and workspace read models are returned as the inner store produced them, with no
    /// localization pass.
    /// </summary>
    public Task<DebtPaymentFormReadModel> LoadDebtPaymentFormAsync(long debtId, CancellationToken cancellationToken = default) =>
        _inner.LoadDebtPaymentFormAsync(debtId, cancellationToken);

    public Task<ProjectWorkspaceReadModel> LoadProjectWorkspaceAsync(long projectId, CancellationToken cancellationToken = default) =>
        _inner.LoadProjectWorkspaceAsync(projectId, cancellationToken);

    public Task<Galnovex.Domain.Finance.IncomeWriteData?> LoadIncomeFormAsync(long incomeId, CancellationToken cancellationToken = default) =>
        _inner.LoadIncomeFormAsync(incomeId, cancellationToken);

    public Task<Galnovex.Domain.Finance.ExpenseWriteData?> LoadExpenseFormAsync(long expenseId, CancellationToken cancellationToken = default) =>
        _inner.LoadExpenseFormAsync(expenseId, cancellationToken);

    public Task<Galnovex.Domain.Finance.CapitalFundWriteData?> LoadCapitalFundFormAsync(long fundId, CancellationToken cancellationToken = default) =>
        _inner.LoadCapitalFundFormAsync(fundId, cancellationToken);

    public async Task<ModuleListReadModel> LoadJournalModuleAsync(
        string? monthYm = null,
        string section = "all",
        string search = "",
        string filterMood = "",
        string filterTag = "",
        CancellationToken cancellationToken = default)
    {
        var model = await _inner.LoadJournalModuleAsync(monthYm, section, search, filterMood, filterTag, cancellationToken).ConfigureAwait(false);
        // Like expenses, the journal uses a fixed localization key rather than a caller-supplied
        // id.
        return ModuleUiLocalizer.Localize("journal", model);
    }
}

/// <summary>
/// Holds the currency code used while building list money values, scoped per async flow, so
/// concurrent loads do not see each other's code.
/// </summary>
internal static class ModuleListMoneyContext
{
    // AsyncLocal: no mezclar moneda entre tareas en paralelo.
    private static readonly AsyncLocal<string?> DisplayCurrency = new();

    /// <summary>
    /// Falls back to "COP" both before Begin is called and after End clears the value.
    /// </summary>
    internal static string Current => DisplayCurrency.Value ?? "COP";

    internal static void Begin(string? currencyCode)
    {
        // Normalizes input: null or blank becomes "COP", and anything else is trimmed and
        // upper-cased, so " usd " is stored as "USD".
        DisplayCurrency.Value = string.IsNullOrWhiteSpace(currencyCode) ? "COP" : currencyCode.Trim().ToUpperInvariant();
    }

    /// <summary>
    /// Clearing to null rather than removing the value makes Current report the default again in
    /// this flow.
    /// </summary>
    internal static void End() => DisplayCurrency.Value = null;
}
