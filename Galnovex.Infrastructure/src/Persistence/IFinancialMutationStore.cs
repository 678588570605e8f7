/*
 * Declares the asynchronous write contract for a user's finance and planning records: incomes and
 * their sources, capital funds, utilities, expenses, debts, vaults, assets, the expense catalog,
 * goals, habits, journal entries and projects. Creation methods take the owning user's id plus a
 * write-data object and return a long. Later changes address a record by its own id alone, so the
 * owner is not passed again. Every method accepts an optional cancellation token that defaults to
 * none.
 */
using Galnovex.Domain.Finance;

namespace Galnovex.Infrastructure.Persistence;

public interface IFinancialMutationStore
{
    /// <summary>
    /// Registering and removing an income's utility both take only the income id, and neither
    /// returns an id for the utility.
    /// </summary>
    Task RegisterIncomeUtilityAsync(long incomeId, CancellationToken cancellationToken = default);

    Task RemoveIncomeUtilityAsync(long incomeId, CancellationToken cancellationToken = default);
    /// <summary>Alinia reservas ATIVAS de cofres com os percentuais informados (preserva aportes vinculados a objetivos).</summary>
    Task SyncIncomeVaultReservationsAsync(long incomeId, IReadOnlyDictionary<long, decimal> percentages, CancellationToken cancellationToken = default);

    /// <summary>
    /// The income is created under userId, while UpdateIncomeAsync and DeleteIncomeAsync below
    /// identify it only by income id.
    /// </summary>
    Task<long> RegisterIncomeAsync(long userId, IncomeWriteData data, CancellationToken cancellationToken = default);

    Task UpdateIncomeAsync(long incomeId, IncomeWriteData data, CancellationToken cancellationToken = default);

    Task DeleteIncomeAsync(long incomeId, CancellationToken cancellationToken = default);

    Task<long> RegisterIncomeSourceAsync(long userId, IncomeSourceWriteData data, CancellationToken cancellationToken = default);

    Task UpdateIncomeSourceAsync(long incomeSourceId, IncomeSourceWriteData data, CancellationToken cancellationToken = default);

    Task DeleteIncomeSourceAsync(long incomeSourceId, CancellationToken cancellationToken = default);

    Task<long> RegisterCapitalFundAsync(long userId, CapitalFundWriteData data, CancellationToken cancellationToken = default);

    Task UpdateCapitalFundAsync(long fundId, CapitalFundWriteData data, CancellationToken cancellationToken = default);

    Task DeleteCapitalFundAsync(long fundId, CancellationToken cancellationToken = default);

    /// <summary>
    /// RestoreCapitalFundAsync takes the same fund id that DeleteCapitalFundAsync accepts, so a
    /// deleted fund's id stays usable by this contract.
    /// </summary>
    Task RestoreCapitalFundAsync(long fundId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Needs both the user id and the utility id and yields a decimal amount for that single
    /// utility.
    /// </summary>
    Task<decimal> GetUtilityRawPendingAsync(long userId, long utilityId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Acts on the same user and utility pair as GetUtilityRawPendingAsync and returns a long. The
    /// caller passes in the available capital, together with the allocation list and free-text
    /// notes.
    /// </summary>
    Task<long> DistributeToFundsAsync(long userId, long utilityId, IReadOnlyList<FundAllocation> allocations, string notes, decimal availableCapital, CancellationToken cancellationToken = default);

    Task<long> RegisterExpenseAsync(long userId, ExpenseWriteData data, CancellationToken cancellationToken = default);

    Task UpdateExpenseAsync(long expenseId, ExpenseWriteData data, CancellationToken cancellationToken = default);

    Task DeleteExpenseAsync(long expenseId, CancellationToken cancellationToken = default);

    Task<long> RegisterDebtAsync(long userId, DebtWriteData data, CancellationToken cancellationToken = default);

    Task UpdateDebtAsync(long debtId, DebtWriteData data, CancellationToken cancellationToken = default);

    /// <summary>
    /// Unlike the other register methods, this one takes both the user and the debt id and returns
    /// a DebtPaymentResult rather than a bare long.
    /// </summary>
    Task<DebtPaymentResult> RegisterDebtPaymentAsync(long userId, long debtId, DebtPaymentWriteData data, CancellationToken cancellationToken = default);

    /// <summary>
    /// paidAt is nullable, and the signature leaves the meaning of a null to the implementation.
    /// </summary>
    Task MarkExpensePaidAsync(long expenseId, DateTimeOffset? paidAt, CancellationToken cancellationToken = default);
    /// <summary>
    /// The movement kind is constrained by the VaultMovementKind enum and the amount is a decimal;
    /// no id is returned.
    /// </summary>
    Task RecordVaultMovementAsync(long vaultId, VaultMovementKind kind, decimal amount, string description, CancellationToken cancellationToken = default);
    /// <summary>
    /// These user-wide operations take only a user id and return nothing, so a caller sees their
    /// effect only by reading the data again afterwards.
    /// </summary>
    Task AlignVaultReservesAsync(long userId, CancellationToken cancellationToken = default);
    Task RebuildVaultReservesAsync(long userId, CancellationToken cancellationToken = default);
    Task ReconcilePendingUtilitiesAsync(long userId, CancellationToken cancellationToken = default);
    Task RecalculateAsync(long userId, CancellationToken cancellationToken = default);
    Task RebuildBalancesAsync(long userId, CancellationToken cancellationToken = default);
    Task RealignCapitalFundsAsync(long userId, CancellationToken cancellationToken = default);

    // ---- Patrimônio (v0.3.0) ----
    Task<long> RegisterAssetAsync(long userId, AssetWriteData data, CancellationToken cancellationToken = default);

    /// <summary>
    /// A full update replaces the asset's write data. Value changes have their own entry point
    /// below, which pairs the new value with a note.
    /// </summary>
    Task UpdateAssetAsync(long assetId, AssetWriteData data, CancellationToken cancellationToken = default);

    Task UpdateAssetValueAsync(long assetId, decimal newValue, string note, CancellationToken cancellationToken = default);

    /// <summary>
    /// Toggle methods take no target state, so the outcome depends on the record's current state;
    /// SetHabitArchivedAsync instead takes an explicit flag.
    /// </summary>
    Task ToggleAssetArchiveAsync(long assetId, CancellationToken cancellationToken = default);

    Task DeleteAssetAsync(long assetId, CancellationToken cancellationToken = default);

    Task<long> RegisterAssetTypeAsync(long userId, AssetTypeWriteData data, CancellationToken cancellationToken = default);

    Task UpdateAssetTypeAsync(long assetTypeId, AssetTypeWriteData data, CancellationToken cancellationToken = default);

    Task ToggleAssetTypeArchiveAsync(long assetTypeId, CancellationToken cancellationToken = default);

    Task DeleteAssetTypeAsync(long assetTypeId, CancellationToken cancellationToken = default);

    // ---- Expense Catalog v1.5.0 ----
    Task<long> RegisterExpenseCatalogCategoryAsync(long userId, ExpenseCatalogCategoryWriteData data, CancellationToken cancellationToken = default);
    Task UpdateExpenseCatalogCategoryAsync(long categoryId, ExpenseCatalogCategoryWriteData data, CancellationToken cancellationToken = default);
    /// <summary>
    /// The status is a plain string, so no enum limits the accepted values at this level; the same
    /// holds for the goal and subcategory status setters.
    /// </summary>
    Task SetExpenseCatalogCategoryStatusAsync(long categoryId, string status, CancellationToken cancellationToken = default);
    Task DeleteExpenseCatalogCategoryAsync(long categoryId, CancellationToken cancellationToken = default);
    /// <summary>
    /// The direction is a plain string, and the signature does not fix which values are accepted.
    /// </summary>
    Task MoveExpenseCatalogCategoryAsync(long categoryId, string direction, CancellationToken cancellationToken = default);
    /// <summary>
    /// Returns a long for the copy, and takes only the source category's id.
    /// </summary>
    Task<long> DuplicateExpenseCatalogCategoryAsync(long categoryId, CancellationToken cancellationToken = default);
    /// <summary>
    /// A subcategory is created under both the user and a parent category id.
    /// </summary>
    Task<long> RegisterExpenseCatalogSubcategoryAsync(long userId, long categoryId, ExpenseCatalogSubcategoryWriteData data, CancellationToken cancellationToken = default);
    Task UpdateExpenseCatalogSubcategoryAsync(long subcategoryId, ExpenseCatalogSubcategoryWriteData data, CancellationToken cancellationToken = default);
    Task SetExpenseCatalogSubcategoryStatusAsync(long subcategoryId, string status, CancellationToken cancellationToken = default);
    Task DeleteExpenseCatalogSubcategoryAsync(long subcategoryId, CancellationToken cancellationToken = default);
    Task MoveExpenseCatalogSubcategoryAsync(long subcategoryId, string direction, CancellationToken cancellationToken = default);

    // ---- Metas / Habits / Journal (v1.4.0) ----
    Task<long> RegisterGoalAsync(long userId, GoalWriteData data, CancellationToken cancellationToken = default);
    Task UpdateGoalAsync(long goalId, GoalWriteData data, CancellationToken cancellationToken = default);
    Task SetGoalStatusAsync(long goalId, string status, CancellationToken cancellationToken = default);
    Task DeleteGoalAsync(long goalId, CancellationToken cancellationToken = default);

    Task<long> RegisterHabitAsync(long userId, HabitWriteData data, CancellationToken cancellationToken = default);
    Task UpdateHabitAsync(long habitId, HabitWriteData data, CancellationToken cancellationToken = default);
    /// <summary>
    /// The explicit archived flag makes repeated calls with the same value give the same requested
    /// state, unlike a toggle.
    /// </summary>
    Task SetHabitArchivedAsync(long habitId, bool archived, CancellationToken cancellationToken = default);
    Task DeleteHabitAsync(long habitId, CancellationToken cancellationToken = default);
    /// <summary>
    /// This is the only habit method returning a bool, and the signature alone does not say what
    /// true means.
    /// </summary>
    Task<bool> ToggleHabitTodayAsync(long habitId, CancellationToken cancellationToken = default);

    /// <summary>
    /// A single upsert returns a long whether it inserts or updates, and no separate journal update
    /// method exists here.
    /// </summary>
    Task<long> UpsertJournalEntryAsync(long userId, JournalWriteData data, CancellationToken cancellationToken = default);
    Task DeleteJournalEntryAsync(long journalEntryId, CancellationToken cancellationToken = default);

    /// <summary>Cria (ou devolve o id existente de) uma tag global do diário pelo nome (case-insensitive, idempotente).</summary>
    Task<long> RegisterJournalTagAsync(long userId, string name, string? color = null, CancellationToken cancellationToken = default);

    /// <summary>Cria (ou devolve o id existente de) uma categoria de hábitos pelo nome (case-insensitive, idempotente).</summary>
    Task<long> RegisterHabitCategoryAsync(long userId, string name, CancellationToken cancellationToken = default);

    // ---- Projects (v1.5.0) ----
    Task<long> RegisterProjectAsync(long userId, ProjectWriteData data, CancellationToken cancellationToken = default);
    /// <summary>
    /// Project updates and deletes are keyed by the project id alone.
    /// </summary>
    Task UpdateProjectAsync(long projectId, ProjectWriteData data, CancellationToken cancellationToken = default);
    Task DeleteProjectAsync(long projectId, CancellationToken cancellationToken = default);

    /// <summary>
    /// No project id is passed separately, so any link between the payment and a project must
    /// travel inside ProjectPaymentWriteData.
    /// </summary>
    Task<long> RegisterProjectPaymentAsync(long userId, ProjectPaymentWriteData data, CancellationToken cancellationToken = default);
    Task UpdateProjectPaymentAsync(long paymentId, ProjectPaymentWriteData data, CancellationToken cancellationToken = default);
}
