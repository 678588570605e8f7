using Galnovex.Application.Abstractions;

namespace Galnovex.Application.UseCases;

/// <summary>Records that the user dismissed a CEO opportunity, so the board stops offering it.</summary>
public sealed class DismissCeoOpportunity
{
    private readonly ICeoAdvisorStore _store;

    public DismissCeoOpportunity(ICeoAdvisorStore store) => _store = store;

    public Task ExecuteAsync(string code, string fingerprint, long userId = 1, CancellationToken ct = default)
        => _store.RememberFeedbackAsync(userId, code, fingerprint, "dismissed", ct);
}
