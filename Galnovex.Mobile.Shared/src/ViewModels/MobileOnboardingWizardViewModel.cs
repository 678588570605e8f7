/*
 * Every public action runs through the private RunAsync. It resolves the ledger user, does one
 * store or use-case call, then reloads the whole board. Failures never reach callers; their
 * message lands in ErrorMessage. BoardChanged fires after each action, success or not. Actions
 * that advance a step compute it from the Board left by the previous action, so each should be
 * awaited before the next starts.
 */
using System.Globalization;
using Galnovex.Application.Abstractions;
using Galnovex.Application.Localization;
using Galnovex.Application.ReadModels;
using Galnovex.Application.UseCases;

namespace Galnovex.Mobile.Shared.ViewModels;

/// <summary>
/// The twelve-step first-run wizard. The board comes from LoadOnboardingWizard, the step from
/// PersistOnboardingWizardStep, the end from FinishOnboardingWizard; step edits go to the wizard
/// store. Every change reloads the board and raises BoardChanged.
/// </summary>
public sealed class MobileOnboardingWizardViewModel : MobileViewModelBase
{
    private readonly LoadOnboardingWizard _load;
    private readonly PersistOnboardingWizardStep _persistStep;
    private readonly FinishOnboardingWizard _finish;
    private readonly IOnboardingWizardStore _store;
    private readonly ICloudSyncService _cloud;
    private readonly ILedgerUserId _ledgerUserId;

    public MobileOnboardingWizardViewModel(
        LoadOnboardingWizard load,
        PersistOnboardingWizardStep persistStep,
        FinishOnboardingWizard finish,
        IOnboardingWizardStore store,
        ICloudSyncService cloud,
        ILedgerUserId ledgerUserId)
    {
        _load = load;
        _persistStep = persistStep;
        _finish = finish;
        _store = store;
        _cloud = cloud;
        _ledgerUserId = ledgerUserId;
    }

    /// <summary>
    /// Raised from RunAsync's finally block, so it also follows failed actions.
    /// </summary>
    public event Action? BoardChanged;
    public event EventHandler? Finished;

    /// <summary>
    /// An empty board until the first action loads one; RunAsync replaces it whole and keeps the
    /// old one when an action fails.
    /// </summary>
    public OnboardingWizardBoard Board { get; private set; } = new();
    /// <summary>
    /// Only steps 4 through 11 can be skipped one at a time.
    /// </summary>
    public bool CanSkipStep => Board.Step is >= 4 and <= 11;
    public bool CanSkipAll => Board.Step < OnboardingWizardBoard.TotalSteps;
    public bool ShowNavFooter => Board.Step > 1;
    public string ProgressLabel => string.Format(GalnovexLocale.T("onboarding.progress", "Paso {0} de {1}"), Board.Step, OnboardingWizardBoard.TotalSteps);
    public string ProgressPctLabel => Board.ProgressPct + "%";

    /// <summary>
    /// A board-supplied HelpTopicKey wins over the step's default key. The result is null when
    /// neither yields a known topic.
    /// </summary>
    public OnboardingHelpCopy? CurrentHelp =>
        (Board.HelpTopicKey ?? OnboardingWizardCopy.HelpKeyForStep(Board.Step)) is { } key
        && OnboardingWizardCopy.HelpTopics.TryGetValue(key, out var help) ? help : null;

    /// <summary>Reads an amount typed with a dot or a comma; anything else is 0.</summary>
    public static decimal ParseDecimal(string? text) =>
        decimal.TryParse((text ?? "").Trim().Replace(',', '.'), NumberStyles.Number, CultureInfo.InvariantCulture, out var value)
            ? value
            : 0m;

    /// <summary>
    /// No action, so this only resolves the user and loads the board.
    /// </summary>
    public Task InitializeAsync() => RunAsync(_ => Task.CompletedTask);

    /// <summary>
    /// The target is clamped, so 0 goes to step 1 and 99 goes to TotalSteps.
    /// </summary>
    public Task GoToAsync(int step) => RunAsync(userId =>
        _persistStep.ExecuteAsync(userId, Math.Clamp(step, 1, OnboardingWizardBoard.TotalSteps)));

    public Task SaveProfileAndNextAsync(string name, string email, string? company, string country, string currency) =>
        RunAsync(async userId =>
        {
            await _store.SaveProfileAsync(userId, name, email, company ?? "", country, currency);
            // This is one past the step shown on screen. Unlike GoToAsync, it is not clamped here.
            await _persistStep.ExecuteAsync(userId, Board.Step + 1);
        });

    public Task SaveDistributionAndNextAsync(IReadOnlyDictionary<long, decimal> percents) =>
        RunAsync(async userId =>
        {
            // The store reports a problem as text. Any non-empty string aborts before the step
            // advances and appears as ErrorMessage.
            if (await _store.SaveDistributionAsync(userId, percents) is { Length: > 0 } error)
                throw new InvalidOperationException(error);
            await _persistStep.ExecuteAsync(userId, Board.Step + 1);
        });

    /// <summary>
    /// Seeding and item edits leave the step unchanged; RunAsync only reloads the board afterwards.
    /// </summary>
    public Task SeedFundsAsync() => RunAsync(userId => _store.SeedSuggestedFundsAsync(userId));
    public Task SeedSourcesAsync() => RunAsync(userId => _store.SeedSuggestedSourcesAsync(userId));
    public Task UpsertFundAsync(long? id, string name) => RunAsync(userId => _store.UpsertFundAsync(userId, id, name));
    public Task UpsertSourceAsync(long? id, string name) => RunAsync(userId => _store.UpsertIncomeSourceAsync(userId, id, name));
    public Task RemoveFundAsync(long id) => RunAsync(userId => _store.RemoveFundAsync(userId, id));
    public Task RemoveSourceAsync(long id) => RunAsync(userId => _store.RemoveIncomeSourceAsync(userId, id));
    public Task RemoveAssetAsync(long id) => RunAsync(userId => _store.RemoveAssetAsync(userId, id));
    public Task RemoveDebtAsync(long id) => RunAsync(userId => _store.RemoveDebtAsync(userId, id));
    public Task RemoveExpenseAsync(long id) => RunAsync(userId => _store.RemoveExpenseAsync(userId, id));
    public Task RemoveGoalAsync(long id) => RunAsync(userId => _store.RemoveGoalAsync(userId, id));
    public Task AddAssetAsync(string name, decimal value) => RunAsync(userId => _store.AddAssetAsync(userId, name, value));

    public Task AddDebtAsync(string creditor, decimal balance, decimal interest, int installments, decimal monthly) =>
        RunAsync(userId => _store.AddDebtAsync(userId, creditor, balance, interest, installments, monthly));

    public Task AddExpenseAsync(string name, decimal amount, string frequency) =>
        RunAsync(userId => _store.AddRecurringExpenseAsync(userId, name, amount, frequency));

    public Task AddGoalAsync(string title, decimal target, string? targetDate, long? fundId) =>
        RunAsync(userId => _store.AddGoalAsync(userId, title, target, targetDate, fundId));

    /// <summary>Starts the provider's sign-in (google_drive or onedrive); a refusal shows its message.</summary>
    public Task ConnectCloudAsync(string provider) => RunAsync(async userId =>
    {
        // A refused connection becomes an exception, so its message reaches ErrorMessage the same
        // way as other failures.
        var result = await _cloud.ConnectOAuthAsync(provider, userId);
        if (!result.Success)
            throw new InvalidOperationException(result.Message);
    });

    /// <summary>Saves the profile, marks the wizard postponed and leaves it.</summary>
    public async Task SkipAllAsync(string name, string email, string? company, string country, string currency)
    {
        // RunAsync clears ErrorMessage before it starts, so null here means this run succeeded and
        // Finished may fire.
        await RunAsync(userId => _store.DismissWizardAsync(userId, name, email, company ?? "", country, currency));
        if (ErrorMessage is null)
            Finished?.Invoke(this, EventArgs.Empty);
    }

    public async Task FinishAsync()
    {
        await RunAsync(userId => _finish.ExecuteAsync(userId));
        if (ErrorMessage is null)
            Finished?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Exceptions from resolving the user, the action or the reload are all caught, so no failure
    /// reaches callers.
    /// </summary>
    private async Task RunAsync(Func<long, Task> action)
    {
        IsLoading = true;
        ErrorMessage = null;
        try
        {
            var userId = await _ledgerUserId.ResolveAsync();
            await action(userId);
            // Skipped when the action throws, so a failed edit leaves the previous board in place.
            Board = await _load.ExecuteAsync(userId);
        }
        catch (Exception ex)
        {
            ErrorMessage = ex.Message;
        }
        finally
        {
            IsLoading = false;
            // Runs after IsLoading is reset, so handlers see the final loading and error state.
            BoardChanged?.Invoke();
        }
    }
}
