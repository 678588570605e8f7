using Galnovex.Application.Abstractions;
using Galnovex.Application.ReadModels;

namespace Galnovex.Application.UseCases;

/// <summary>Data shown on the debt payment form; null when the debt does not exist.</summary>
public sealed class LoadDebtPaymentForm
{
    private readonly IModuleListStore _store;

    public LoadDebtPaymentForm(IModuleListStore store) => _store = store;

    public Task<DebtPaymentFormReadModel?> ExecuteAsync(long debtId, CancellationToken ct = default)
        => _store.LoadDebtPaymentFormAsync(debtId, ct);
}
