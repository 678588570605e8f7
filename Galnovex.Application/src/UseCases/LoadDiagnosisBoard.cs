/*
 * Runs the CEO analysis first, then passes its opportunities into the diagnosis store, so each
 * load performs both steps in sequence.
 */
using Galnovex.Application.Abstractions;
using Galnovex.Application.ReadModels;

namespace Galnovex.Application.UseCases;

/// <summary>Diagnosis board, with the CEO advisor's opportunities feeding its recommendations.</summary>
public sealed class LoadDiagnosisBoard
{
    private readonly IDiagnosisBoardStore _store;
    private readonly AnalyzeCeo _ceo;

    public LoadDiagnosisBoard(IDiagnosisBoardStore store, AnalyzeCeo ceo)
    {
        _store = store;
        _ceo = ceo;
    }

    public async Task<DiagnosisBoardReadModel> ExecuteAsync(long userId = 1, CancellationToken ct = default)
    {
        // Called without userId; it must finish before the store load, which needs its
        // opportunities.
        var brief = await _ceo.ExecuteAsync(ct).ConfigureAwait(false);
        return await _store.LoadAsync(userId, brief.Opportunities, ct).ConfigureAwait(false);
    }
}
