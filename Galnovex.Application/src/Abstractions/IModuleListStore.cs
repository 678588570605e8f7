/*
 * Declares the read side of the finance modules: a list model by module id, the expenses list by
 * period, the journal list with its filters, and the forms for a debt payment, income, expense or
 * capital fund and a project workspace, each looked up by id.
 */
using Galnovex.Application.Finance;
using Galnovex.Application.ReadModels;
using Galnovex.Domain.Finance;

namespace Galnovex.Application.Abstractions;

/// <summary>Reads module lists, the debt payment, income and expense forms and a project workspace.</summary>
public interface IModuleListStore
{
    Task<ModuleListReadModel> LoadAsync(string moduleId, CancellationToken ct = default);
    Task<ModuleListReadModel> LoadExpensesModuleAsync(ExpenseListPeriodRequest? period = null, CancellationToken ct = default);
    /// <summary>
    /// The form and workspace loaders return nullable models, so callers must handle null.
    /// </summary>
    Task<DebtPaymentFormReadModel?> LoadDebtPaymentFormAsync(long debtId, CancellationToken ct = default);
    Task<ProjectWorkspaceReadModel?> LoadProjectWorkspaceAsync(long projectId, CancellationToken ct = default);
    Task<IncomeWriteData?> LoadIncomeFormAsync(long incomeId, CancellationToken ct = default);
    Task<ExpenseWriteData?> LoadExpenseFormAsync(long expenseId, CancellationToken ct = default);
    Task<CapitalFundWriteData?> LoadCapitalFundFormAsync(long fundId, CancellationToken ct = default);
    /// <summary>
    /// Defaults: no month, section "all", and empty search, mood and tag filters.
    /// </summary>
    Task<ModuleListReadModel> LoadJournalModuleAsync(
        string? monthYm = null,
        string section = "all",
        string search = "",
        string filterMood = "",
        string filterTag = "",
        CancellationToken ct = default);
}
