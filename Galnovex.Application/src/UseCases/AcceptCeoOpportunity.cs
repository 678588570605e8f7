using Galnovex.Application.Abstractions;

namespace Galnovex.Application.UseCases;

/// <summary>Records that the user accepted a CEO opportunity, so the board stops offering it.</summary>
public sealed class AcceptCeoOpportunity
{
    private readonly ICeoAdvisorStore _store;

    public AcceptCeoOpportunity(ICeoAdvisorStore store) => _store = store;

    public Task ExecuteAsync(string code, string fingerprint, long userId = 1, CancellationToken ct = default)
        => _store.RememberFeedbackAsync(userId, code, fingerprint, "accepted", ct);
}
