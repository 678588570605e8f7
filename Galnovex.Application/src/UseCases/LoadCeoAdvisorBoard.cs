/*
 * Passes the user id straight to the store's analysis and returns its board as is; nothing is
 * filtered, cached or checked here, and userId defaults to 1.
 */
using Galnovex.Application.Abstractions;
using Galnovex.Application.ReadModels;

namespace Galnovex.Application.UseCases;

/// <summary>Full CEO advisor board: health, opportunities, recommendations.</summary>
public sealed class LoadCeoAdvisorBoard
{
    private readonly ICeoAdvisorStore _store;

    public LoadCeoAdvisorBoard(ICeoAdvisorStore store) => _store = store;

    public Task<CeoAdvisorBoardReadModel> ExecuteAsync(long userId = 1, CancellationToken ct = default)
        => _store.AnalyzeAsync(userId, ct);
}
