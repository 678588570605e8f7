namespace Galnovex.Application.Abstractions;

/// <summary>Counts of what the user recorded during the trial.</summary>
public interface ITrialProgressStore
{
    Task<TrialProgressSnapshot> LoadAsync(long userId, CancellationToken ct = default);
}
