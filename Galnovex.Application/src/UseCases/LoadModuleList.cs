using Galnovex.Application.Abstractions;
using Galnovex.Application.Finance;
using Galnovex.Application.ReadModels;
using Galnovex.Domain.Finance;

namespace Galnovex.Application.UseCases;

/// <summary>Módulos de lista puros (sin SQLite).</summary>
public sealed class LoadModuleList
{
    /// <summary>
    /// One store serves every list module; the moduleId picks which list comes back.
    /// </summary>
    private readonly IModuleListStore _store;
    /// <summary>Construye el use case con el store.</summary>
    public LoadModuleList(IModuleListStore store) => _store = store;
    /// <summary>Carga ingresos, ajustes, recurrentes, estimaciones, hitos, subscripciones o movimientos.</summary>
    public Task<ModuleListReadModel> ExecuteAsync(string moduleId, CancellationToken cancellationToken = default)
        => _store.LoadAsync(moduleId, cancellationToken);

    /// <summary>Gastos con zona fija + variable por período (default: desde hoy, 7 semanas).</summary>
    public Task<ModuleListReadModel> ExecuteExpensesAsync(ExpenseListPeriodRequest? period = null, CancellationToken cancellationToken = default)
        => _store.LoadExpensesModuleAsync(period, cancellationToken);

    /// <summary>The stored income an edit (or duplicate) form starts from; null when it does not exist.</summary>
    public Task<IncomeWriteData?> ExecuteIncomeFormAsync(long incomeId, CancellationToken cancellationToken = default)
        => _store.LoadIncomeFormAsync(incomeId, cancellationToken);

    /// <summary>The stored expense an edit form starts from; null when it does not exist.</summary>
    public Task<ExpenseWriteData?> ExecuteExpenseFormAsync(long expenseId, CancellationToken cancellationToken = default)
        => _store.LoadExpenseFormAsync(expenseId, cancellationToken);

    /// <summary>The stored capital fund an edit form starts from; null when it does not exist.</summary>
    public Task<CapitalFundWriteData?> ExecuteCapitalFundFormAsync(long fundId, CancellationToken cancellationToken = default)
        => _store.LoadCapitalFundFormAsync(fundId, cancellationToken);

    /// <summary>Notas con mes, sección, búsqueda y filtros.</summary>
    public Task<ModuleListReadModel> ExecuteJournalAsync(
        string? monthYm = null,
        string? section = null,
        string? search = null,
        string? filterMood = null,
        string? filterTag = null,
        CancellationToken cancellationToken = default)
        => _store.LoadJournalModuleAsync(
            monthYm,
            string.IsNullOrWhiteSpace(section) ? "all" : section,
            search ?? "",
            filterMood ?? "",
            filterTag ?? "",
            cancellationToken);
}
