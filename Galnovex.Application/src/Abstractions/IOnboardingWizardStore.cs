/*
 * Declares the state and step edits of the first-run wizard, each scoped by user id. Launch state,
 * completion, the board, the persisted step and finishing come first; the remaining members edit
 * profile data, income sources, funds and their percentage split, debts, assets, goals and
 * recurring expenses.
 */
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

    // Step edits of the wizard (the mobile wizard's view model calls them).
    Task SaveProfileAsync(long userId, string name, string email, string company, string countryCode, string currency, CancellationToken ct = default);
    /// <summary>
    /// Takes the same profile fields as SaveProfileAsync.
    /// </summary>
    Task DismissWizardAsync(long userId, string name, string email, string company, string countryCode, string currency, CancellationToken ct = default);
    /// <summary>
    /// Upsert with a nullable editingId: null names no existing source, while a value names the one
    /// to edit; UpsertFundAsync takes the same pair.
    /// </summary>
    Task UpsertIncomeSourceAsync(long userId, long? editingId, string name, CancellationToken ct = default);
    Task RemoveIncomeSourceAsync(long userId, long id, CancellationToken ct = default);
    Task SeedSuggestedSourcesAsync(long userId, CancellationToken ct = default);
    Task UpsertFundAsync(long userId, long? editingId, string name, CancellationToken ct = default);
    Task RemoveFundAsync(long userId, long id, CancellationToken ct = default);
    Task SeedSuggestedFundsAsync(long userId, CancellationToken ct = default);
    /// <summary>Returns an error message when the split is not valid, else null.</summary>
    Task<string?> SaveDistributionAsync(long userId, IReadOnlyDictionary<long, decimal> percents, CancellationToken ct = default);
    /// <summary>
    /// A debt takes its balance, interest, installment count and monthly payment, and no id is
    /// returned, unlike the setup catalog creators.
    /// </summary>
    Task AddDebtAsync(long userId, string name, decimal balance, decimal interest, int installments, decimal monthlyPayment, CancellationToken ct = default);
    Task RemoveDebtAsync(long userId, long id, CancellationToken ct = default);
    Task AddAssetAsync(long userId, string name, decimal value, CancellationToken ct = default);
    Task RemoveAssetAsync(long userId, long id, CancellationToken ct = default);
    /// <summary>
    /// targetDate is a nullable string, not a date, and fundId optionally names a fund.
    /// </summary>
    Task AddGoalAsync(long userId, string title, decimal target, string? targetDate, long? fundId, CancellationToken ct = default);
    Task RemoveGoalAsync(long userId, long id, CancellationToken ct = default);
    Task AddRecurringExpenseAsync(long userId, string name, decimal amount, string frequency, CancellationToken ct = default);
    Task RemoveExpenseAsync(long userId, long id, CancellationToken ct = default);
}
