using Galnovex.Application.ReadModels;

namespace Galnovex.Application.Abstractions;

/// <summary>Builds the CEO advisor board from the user's finances.</summary>
public interface ICeoAdvisorStore
{
    Task<CeoAdvisorBoardReadModel> AnalyzeAsync(long userId = 1, CancellationToken ct = default);
    Task RememberFeedbackAsync(long userId, string code, string fingerprint, string action, CancellationToken ct = default);
}
