/*
 * Three thin use cases share one IOnboardingWizardStore: loading a user's wizard board, saving the
 * step reached, and marking the wizard finished. Each forwards the user id and cancellation token
 * to the store unchanged.
 */
using Galnovex.Application.Abstractions;
using Galnovex.Application.ReadModels;

namespace Galnovex.Application.UseCases;

public sealed class LoadOnboardingWizard
{
    private readonly IOnboardingWizardStore _store;

    public LoadOnboardingWizard(IOnboardingWizardStore store) => _store = store;

    public Task<OnboardingWizardBoard> ExecuteAsync(long userId, CancellationToken ct = default)
        => _store.LoadBoardAsync(userId, ct);
}

public sealed class PersistOnboardingWizardStep
{
    private readonly IOnboardingWizardStore _store;

    public PersistOnboardingWizardStep(IOnboardingWizardStore store) => _store = store;

    /// <summary>
    /// The step number is passed through with no range check at this level.
    /// </summary>
    public Task ExecuteAsync(long userId, int step, CancellationToken ct = default)
        => _store.PersistStepAsync(userId, step, ct);
}

public sealed class FinishOnboardingWizard
{
    private readonly IOnboardingWizardStore _store;

    public FinishOnboardingWizard(IOnboardingWizardStore store) => _store = store;

    public Task ExecuteAsync(long userId, CancellationToken ct = default)
        => _store.FinishAsync(userId, ct);
}
