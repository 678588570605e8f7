using Galnovex.Application.ReadModels;

namespace Galnovex.Application.Abstractions;

/// <summary>State of the first-run onboarding wizard per user.</summary>
public interface IOnboardingWizardStore
{
    Task<bool> EnsureLaunchStateAsync(long userId, CancellationToken ct = default);
    Task<bool> IsWizardCompleteAsync(long userId, CancellationToken ct = default);
    Task<OnboardingWizardBoard> LoadBoardAsync(long userId, CancellationToken ct = default);
    Task PersistStepAsync(long userId, int step, CancellationToken ct = default);
    Task FinishAsync(long userId, CancellationToken ct = default);
}
