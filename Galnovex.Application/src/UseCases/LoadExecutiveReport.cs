using Galnovex.Application.Abstractions;
using Galnovex.Application.ReadModels;

namespace Galnovex.Application.UseCases;

/// <summary>Executive report for a period ("month", …; unknown keys fall back to "month" in the store).</summary>
public sealed class LoadExecutiveReport
{
    private readonly IExecutiveReportStore _store;

    public LoadExecutiveReport(IExecutiveReportStore store) => _store = store;

    public Task<ExecutiveReportReadModel> ExecuteAsync(
        string period = "month",
        DateOnly? from = null,
        DateOnly? to = null,
        bool compare = false,
        CancellationToken ct = default)
        => _store.LoadAsync(period, from, to, compare, ct);
}
