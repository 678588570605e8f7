using Galnovex.Application.Finance;
using Galnovex.Application.ReadModels;

namespace Galnovex.Application.Abstractions;

/// <summary>Reads module lists, the debt payment form and a project workspace.</summary>
public interface IModuleListStore
{
    Task<ModuleListReadModel> LoadAsync(string moduleId, CancellationToken ct = default);
    Task<ModuleListReadModel> LoadExpensesModuleAsync(ExpenseListPeriodRequest? period = null, CancellationToken ct = default);
    Task<DebtPaymentFormReadModel?> LoadDebtPaymentFormAsync(long debtId, CancellationToken ct = default);
    Task<ProjectWorkspaceReadModel?> LoadProjectWorkspaceAsync(long projectId, CancellationToken ct = default);
    Task<ModuleListReadModel> LoadJournalModuleAsync(
        string? monthYm = null,
        string section = "all",
        string search = "",
        string filterMood = "",
        string filterTag = "",
        CancellationToken ct = default);
}
