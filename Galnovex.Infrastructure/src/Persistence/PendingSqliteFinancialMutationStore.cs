/*
 * Implements the financial mutation store contract with members that never write anything: each
 * call ends by throwing an InvalidOperationException built by Pending, which names the called
 * member. Every write member first calls EngineWriteGate.EnsureInside and only then throws, so if
 * the gate check throws, its exception is what the caller sees. The one read,
 * GetUtilityRawPendingAsync, skips the gate and throws at once. No member reads its arguments, and
 * the class holds no fields, so calls share no state and any order of calls gives the same
 * outcome.
 */
using Galnovex.Application.Abstractions;
using Galnovex.Domain.Finance;

namespace Galnovex.Infrastructure.Persistence;

/// <summary>
/// Because every member throws, code that resolves this type as its IFinancialMutationStore gets a
/// store whose calls all fail at call time rather than silently completing.
/// </summary>
public sealed class PendingSqliteFinancialMutationStore : IFinancialMutationStore
{
    /// <summary>
    /// Builds rather than throws the exception, so each body can write throw Pending(...); since
    /// every path then ends in a throw, no return value is needed. The name comes from nameof, so
    /// the text follows renames: for RegisterIncomeAsync the message begins Engine write
    /// 'RegisterIncomeAsync' is gated.
    /// </summary>
    private static Exception Pending(string command) =>
        new InvalidOperationException(
            $"Engine write '{command}' is gated but SQLite write bridge is not enabled yet. " +
            "See Golden 002–004 / FinancialEngine.md.");

    /// <summary>
    /// Register and remove take only an income id, which is never checked, so a zero or negative id
    /// ends in the same exception as a valid one.
    /// </summary>
    public Task RegisterIncomeUtilityAsync(long incomeId, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        // These methods are not marked async, so the exception is thrown synchronously at the call
        // rather than stored in the returned Task; a caller that keeps the Task without awaiting
        // it still fails on the call line.
        throw Pending(nameof(RegisterIncomeUtilityAsync));
    }

    public Task RemoveIncomeUtilityAsync(long incomeId, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        throw Pending(nameof(RemoveIncomeUtilityAsync));
    }

    /// <summary>
    /// The percentages dictionary is never read, so an empty map, a null reference or percentages
    /// summing past one hundred all reach the same exception.
    /// </summary>
    public Task SyncIncomeVaultReservationsAsync(long incomeId, IReadOnlyDictionary<long, decimal> percentages, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        throw Pending(nameof(SyncIncomeVaultReservationsAsync));
    }

    /// <summary>
    /// The declared Task&lt;long&gt; is never completed with an id, so a caller that needs the
    /// returned id cannot continue past this call.
    /// </summary>
    public Task<long> RegisterIncomeAsync(long userId, IncomeWriteData data, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        throw Pending(nameof(RegisterIncomeAsync));
    }

    public Task UpdateIncomeAsync(long incomeId, IncomeWriteData data, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        throw Pending(nameof(UpdateIncomeAsync));
    }

    public Task DeleteIncomeAsync(long incomeId, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        throw Pending(nameof(DeleteIncomeAsync));
    }

    public Task<long> RegisterIncomeSourceAsync(long userId, IncomeSourceWriteData data, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        throw Pending(nameof(RegisterIncomeSourceAsync));
    }

    public Task UpdateIncomeSourceAsync(long incomeSourceId, IncomeSourceWriteData data, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        throw Pending(nameof(UpdateIncomeSourceAsync));
    }

    public Task DeleteIncomeSourceAsync(long incomeSourceId, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        throw Pending(nameof(DeleteIncomeSourceAsync));
    }

    /// <summary>
    /// Unlike every other member, this read has no gate call, so it throws the pending exception
    /// wherever it is called from, and it uses an expression body because no step comes before the
    /// throw.
    /// </summary>
    public Task<decimal> GetUtilityRawPendingAsync(long userId, long utilityId, CancellationToken cancellationToken = default)
        => throw Pending(nameof(GetUtilityRawPendingAsync));

    /// <summary>
    /// None of allocations, notes or availableCapital is inspected: an empty allocation list, a
    /// null note or zero capital all end in the same exception, and nothing is distributed before
    /// it.
    /// </summary>
    public Task<long> DistributeToFundsAsync(long userId, long utilityId, IReadOnlyList<FundAllocation> allocations, string? notes, decimal availableCapital, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        throw Pending(nameof(DistributeToFundsAsync));
    }

    /// <summary>
    /// Expense register, update and delete each check the gate before throwing; ExpenseWriteData is
    /// never validated here, so no validation error can come from this store.
    /// </summary>
    public Task<long> RegisterExpenseAsync(long userId, ExpenseWriteData data, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        throw Pending(nameof(RegisterExpenseAsync));
    }

    public Task UpdateExpenseAsync(long expenseId, ExpenseWriteData data, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        throw Pending(nameof(UpdateExpenseAsync));
    }

    public Task DeleteExpenseAsync(long expenseId, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        throw Pending(nameof(DeleteExpenseAsync));
    }

    public Task<long> RegisterDebtAsync(long userId, DebtWriteData data, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        throw Pending(nameof(RegisterDebtAsync));
    }

    public Task UpdateDebtAsync(long debtId, DebtWriteData data, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        throw Pending(nameof(UpdateDebtAsync));
    }

    /// <summary>
    /// No DebtPaymentResult is ever built, and neither userId nor debtId is read, so every payment
    /// call ends in the pending exception.
    /// </summary>
    public Task<DebtPaymentResult> RegisterDebtPaymentAsync(long userId, long debtId, DebtPaymentWriteData data, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        throw Pending(nameof(RegisterDebtPaymentAsync));
    }

    public Task MarkExpensePaidAsync(long expenseId, DateTimeOffset? paidAt, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        throw Pending(nameof(MarkExpensePaidAsync));
    }

    /// <summary>
    /// Neither the movement kind nor the amount is checked, so a negative or zero amount and an
    /// empty description all give the pending exception.
    /// </summary>
    public Task RecordVaultMovementAsync(long vaultId, VaultMovementKind kind, decimal amount, string description, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        throw Pending(nameof(RecordVaultMovementAsync));
    }

    /// <summary>
    /// The per-user maintenance calls from here through RealignCapitalFundsAsync take only a
    /// userId; running them in any order, or repeating one, yields the same exception each time
    /// because nothing is stored between calls.
    /// </summary>
    public Task AlignVaultReservesAsync(long userId, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        throw Pending(nameof(AlignVaultReservesAsync));
    }

    public Task RebuildVaultReservesAsync(long userId, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        throw Pending(nameof(RebuildVaultReservesAsync));
    }

    public Task ReconcilePendingUtilitiesAsync(long userId, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        throw Pending(nameof(ReconcilePendingUtilitiesAsync));
    }

    public Task RecalculateAsync(long userId, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        throw Pending(nameof(RecalculateAsync));
    }

    public Task RebuildBalancesAsync(long userId, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        throw Pending(nameof(RebuildBalancesAsync));
    }

    public Task RealignCapitalFundsAsync(long userId, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        throw Pending(nameof(RealignCapitalFundsAsync));
    }

    /// <summary>
    /// Capital fund register, update, delete and restore share the gate-then-throw body; restoring
    /// an id that was never deleted is treated like any other id.
    /// </summary>
    public Task<long> RegisterCapitalFundAsync(long userId, CapitalFundWriteData data, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        throw Pending(nameof(RegisterCapitalFundAsync));
    }

    public Task UpdateCapitalFundAsync(long fundId, CapitalFundWriteData data, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        throw Pending(nameof(UpdateCapitalFundAsync));
    }

    public Task DeleteCapitalFundAsync(long fundId, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        throw Pending(nameof(DeleteCapitalFundAsync));
    }

    public Task RestoreCapitalFundAsync(long fundId, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        throw Pending(nameof(RestoreCapitalFundAsync));
    }

    /// <summary>
    /// Asset register and update never read AssetWriteData, so no asset id is produced and the
    /// Task&lt;long&gt; never completes with one.
    /// </summary>
    public Task<long> RegisterAssetAsync(long userId, AssetWriteData data, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        throw Pending(nameof(RegisterAssetAsync));
    }

    public Task UpdateAssetAsync(long assetId, AssetWriteData data, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        throw Pending(nameof(UpdateAssetAsync));
    }

    /// <summary>
    /// The new value and note are not compared with a stored value or validated, so zero, negative
    /// or unchanged values all end in the exception.
    /// </summary>
    public Task UpdateAssetValueAsync(long assetId, decimal newValue, string note, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        throw Pending(nameof(UpdateAssetValueAsync));
    }

    public Task ToggleAssetArchiveAsync(long assetId, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        throw Pending(nameof(ToggleAssetArchiveAsync));
    }

    public Task DeleteAssetAsync(long assetId, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        throw Pending(nameof(DeleteAssetAsync));
    }

    public Task<long> RegisterAssetTypeAsync(long userId, AssetTypeWriteData data, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        throw Pending(nameof(RegisterAssetTypeAsync));
    }

    public Task UpdateAssetTypeAsync(long assetTypeId, AssetTypeWriteData data, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        throw Pending(nameof(UpdateAssetTypeAsync));
    }

    public Task ToggleAssetTypeArchiveAsync(long assetTypeId, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        throw Pending(nameof(ToggleAssetTypeArchiveAsync));
    }

    public Task DeleteAssetTypeAsync(long assetTypeId, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        throw Pending(nameof(DeleteAssetTypeAsync));
    }

    /// <summary>
    /// Catalog category writes take a category id or user id only; none is looked up, so a missing
    /// category gets the pending error rather than a not-found case.
    /// </summary>
    public Task<long> RegisterExpenseCatalogCategoryAsync(long userId, ExpenseCatalogCategoryWriteData data, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        throw Pending(nameof(RegisterExpenseCatalogCategoryAsync));
    }

    public Task UpdateExpenseCatalogCategoryAsync(long categoryId, ExpenseCatalogCategoryWriteData data, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        throw Pending(nameof(UpdateExpenseCatalogCategoryAsync));
    }

    /// <summary>
    /// The status string is never read, so an empty or unknown status raises no separate error
    /// ahead of the gate and throw.
    /// </summary>
    public Task SetExpenseCatalogCategoryStatusAsync(long categoryId, string status, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        throw Pending(nameof(SetExpenseCatalogCategoryStatusAsync));
    }

    public Task DeleteExpenseCatalogCategoryAsync(long categoryId, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        throw Pending(nameof(DeleteExpenseCatalogCategoryAsync));
    }

    public Task MoveExpenseCatalogCategoryAsync(long categoryId, string direction, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        throw Pending(nameof(MoveExpenseCatalogCategoryAsync));
    }

    /// <summary>
    /// Duplicating creates no copy here, and the Task&lt;long&gt; never carries an id.
    /// </summary>
    public Task<long> DuplicateExpenseCatalogCategoryAsync(long categoryId, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        throw Pending(nameof(DuplicateExpenseCatalogCategoryAsync));
    }

    /// <summary>
    /// Subcategory registration takes both userId and categoryId, but neither is read, so the
    /// pairing of the two has no effect on the outcome.
    /// </summary>
    public Task<long> RegisterExpenseCatalogSubcategoryAsync(
        long userId,
        long categoryId,
        ExpenseCatalogSubcategoryWriteData data,
        CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        throw Pending(nameof(RegisterExpenseCatalogSubcategoryAsync));
    }

    public Task UpdateExpenseCatalogSubcategoryAsync(
        long subcategoryId,
        ExpenseCatalogSubcategoryWriteData data,
        CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        throw Pending(nameof(UpdateExpenseCatalogSubcategoryAsync));
    }

    public Task SetExpenseCatalogSubcategoryStatusAsync(long subcategoryId, string status, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        throw Pending(nameof(SetExpenseCatalogSubcategoryStatusAsync));
    }

    public Task DeleteExpenseCatalogSubcategoryAsync(long subcategoryId, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        throw Pending(nameof(DeleteExpenseCatalogSubcategoryAsync));
    }

    public Task MoveExpenseCatalogSubcategoryAsync(long subcategoryId, string direction, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        throw Pending(nameof(MoveExpenseCatalogSubcategoryAsync));
    }

    /// <summary>
    /// Goal writes, including SetGoalStatusAsync, check only the gate; no accepted set of status
    /// values is enforced here.
    /// </summary>
    public Task<long> RegisterGoalAsync(long userId, GoalWriteData data, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        throw Pending(nameof(RegisterGoalAsync));
    }

    public Task UpdateGoalAsync(long goalId, GoalWriteData data, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        throw Pending(nameof(UpdateGoalAsync));
    }

    public Task SetGoalStatusAsync(long goalId, string status, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        throw Pending(nameof(SetGoalStatusAsync));
    }

    public Task DeleteGoalAsync(long goalId, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        throw Pending(nameof(DeleteGoalAsync));
    }

    /// <summary>
    /// Habit writes ignore HabitWriteData; SetHabitArchivedAsync behaves the same for true and
    /// false.
    /// </summary>
    public Task<long> RegisterHabitAsync(long userId, HabitWriteData data, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        throw Pending(nameof(RegisterHabitAsync));
    }

    public Task UpdateHabitAsync(long habitId, HabitWriteData data, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        throw Pending(nameof(UpdateHabitAsync));
    }

    public Task SetHabitArchivedAsync(long habitId, bool archived, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        throw Pending(nameof(SetHabitArchivedAsync));
    }

    public Task DeleteHabitAsync(long habitId, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        throw Pending(nameof(DeleteHabitAsync));
    }

    /// <summary>
    /// ToggleHabitTodayAsync never completes its Task&lt;bool&gt;, so callers cannot branch on a
    /// true or false outcome.
    /// </summary>
    public Task<bool> ToggleHabitTodayAsync(long habitId, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        throw Pending(nameof(ToggleHabitTodayAsync));
    }

    public Task<long> UpsertJournalEntryAsync(long userId, JournalWriteData data, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        throw Pending(nameof(UpsertJournalEntryAsync));
    }

    /// <summary>
    /// Project and project payment writes follow the same gate-then-throw body, and the payment
    /// data is never matched to a project.
    /// </summary>
    public Task<long> RegisterProjectAsync(long userId, ProjectWriteData data, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        throw Pending(nameof(RegisterProjectAsync));
    }

    public Task UpdateProjectAsync(long projectId, ProjectWriteData data, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        throw Pending(nameof(UpdateProjectAsync));
    }

    public Task DeleteProjectAsync(long projectId, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        throw Pending(nameof(DeleteProjectAsync));
    }

    public Task<long> RegisterProjectPaymentAsync(long userId, ProjectPaymentWriteData data, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        throw Pending(nameof(RegisterProjectPaymentAsync));
    }

    public Task UpdateProjectPaymentAsync(long paymentId, ProjectPaymentWriteData data, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        throw Pending(nameof(UpdateProjectPaymentAsync));
    }

    public Task DeleteJournalEntryAsync(long journalEntryId, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        throw Pending(nameof(DeleteJournalEntryAsync));
    }

    /// <summary>
    /// The null default for color applies only when the call goes through this class type; through
    /// the interface, the interface's own default is used, though either way the call throws.
    /// </summary>
    public Task<long> RegisterJournalTagAsync(long userId, string name, string? color = null, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        throw Pending(nameof(RegisterJournalTagAsync));
    }

    /// <summary>
    /// Habit category registration takes a raw name string; an empty or duplicate name is not
    /// caught before the exception.
    /// </summary>
    public Task<long> RegisterHabitCategoryAsync(long userId, string name, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        throw Pending(nameof(RegisterHabitCategoryAsync));
    }
}
