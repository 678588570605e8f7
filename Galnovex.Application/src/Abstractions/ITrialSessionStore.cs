namespace Galnovex.Application.Abstractions;

/// <summary>The trial session stored on this device.</summary>
public interface ITrialSessionStore
{
    TrialSessionState? TryLoad();
    void Save(TrialSessionState state);
    int? TryGetDismissedJourneyDay();
}
