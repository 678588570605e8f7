/*
 * Puts one facade in front of two stores: reads build a financial snapshot from the aggregate
 * store, and writes go to the mutation store. Every write method wraps its store call in a lambda
 * handed to EngineWriteGate.RunAsync. The store is called only when the gate invokes that
 * delegate, and the delegate's result type comes back to the caller. SnapshotAsync,
 * SnapshotIdentity and DistributableForAsync never call the gate. DistributeToFundsAsync reads a
 * snapshot inside the gated delegate and passes its available capital into the write. When the
 * aggregate store has nothing for a user, SnapshotAggregatesExtensions.Empty supplies a zeroed
 * aggregate, so snapshot assembly always receives a value.
 */
using Galnovex.Domain.Finance;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Galnovex.Infrastructure.Persistence
{
    /// <summary>
    /// Engine de write para o agregado financeiro.
    /// <para>
    /// Toda mutação passa pelo <c>EngineWriteGate</c> (single-writer) e é delegada ao
    /// <see cref="IFinancialMutationStore"/>; as leituras montam o snapshot com o domínio puro
    /// a partir do <see cref="ISnapshotAggregateStore"/>.
    /// </para>
    /// </summary>
    public sealed class FinancialEngine : IFinancialEngine
    {
        /// <summary>
        /// Source of the stored aggregate that SnapshotAsync loads; no method writes through it.
        /// </summary>
        private readonly ISnapshotAggregateStore _aggregates;
        /// <summary>
        /// Target of every write in this class. DistributableForAsync also reads it once, to get a
        /// utility's raw pending amount.
        /// </summary>
        private readonly IFinancialMutationStore _mutations;

        /// <summary>
        /// The two stores are the engine's only state. Nothing is cached, so each call sees
        /// whatever the stores hold at that moment.
        /// </summary>
        public FinancialEngine(ISnapshotAggregateStore aggregates, IFinancialMutationStore mutations)
        {
            _aggregates = aggregates;
            _mutations = mutations;
        }

        /// <summary>
        /// Lê o agregado e monta o snapshot com o domínio puro.
        /// Read-only — nenhuma mutação (não entra no EngineWriteGate).
        /// </summary>
        public async Task<FinancialSnapshot> SnapshotAsync(long userId, CancellationToken cancellationToken = default)
        {
            // A null load means nothing is stored for the user. The fallback means Assemble is
            // never handed null, and a user with no stored data still gets a snapshot built from
            // zeroed values.
            var agg = await _aggregates.LoadAsync(userId, cancellationToken).ConfigureAwait(false)
                ?? SnapshotAggregatesExtensions.Empty(userId);
            // After the load, this method makes no further store call; assembly works only on the
            // aggregate already in memory.
            return SnapshotAssembler.Assemble(agg);
        }

        /// <summary>
        /// Synchronous and store-free: the four amounts go, in the same order, to the domain
        /// calculation, so callers can check the identity for values they already hold. The full
        /// namespace is needed because, inside this class, the bare name SnapshotIdentity resolves
        /// to this method rather than to the domain type.
        /// </summary>
        public SnapshotIdentityResult SnapshotIdentity(
            decimal grossLiquidity, decimal assignedCapital, decimal reservedInVaults,
            decimal committedObligations)
        {
            // Somente leitura. Domínio puro.
            return Galnovex.Domain.Finance.SnapshotIdentity.Compute(grossLiquidity, assignedCapital, reservedInVaults, committedObligations);
        }

        /// <summary>
        /// This is the pattern for every write below. The lambda defers the store call until the
        /// gate runs it. The cancellation token is captured by the lambda and reaches only the
        /// store, since RunAsync itself takes no token.
        /// </summary>
        public Task RegisterIncomeUtilityAsync(long incomeId, CancellationToken cancellationToken = default)
        {
            return EngineWriteGate.RunAsync(() => _mutations.RegisterIncomeUtilityAsync(incomeId, cancellationToken));
        }

        public Task RemoveIncomeUtilityAsync(long incomeId, CancellationToken cancellationToken = default)
        {
            return EngineWriteGate.RunAsync(() => _mutations.RemoveIncomeUtilityAsync(incomeId, cancellationToken));
        }

        /// <summary>
        /// The percentages map is passed through as given; this layer neither copies nor checks it,
        /// so the store receives exactly the caller's entries.
        /// </summary>
        public Task SyncIncomeVaultReservationsAsync(
            long incomeId, IReadOnlyDictionary<long, decimal> percentages, CancellationToken cancellationToken = default)
        {
            return EngineWriteGate.RunAsync(() => _mutations.SyncIncomeVaultReservationsAsync(incomeId, percentages, cancellationToken));
        }

        /// <summary>
        /// Returns the long that the store produces for the new income, carried back through the
        /// gate's generic result.
        /// </summary>
        public Task<long> RegisterIncomeAsync(long userId, IncomeWriteData data, CancellationToken cancellationToken = default)
        {
            return EngineWriteGate.RunAsync(() => _mutations.RegisterIncomeAsync(userId, data, cancellationToken));
        }

        public Task UpdateIncomeAsync(long incomeId, IncomeWriteData data, CancellationToken cancellationToken = default)
        {
            return EngineWriteGate.RunAsync(() => _mutations.UpdateIncomeAsync(incomeId, data, cancellationToken));
        }

        public Task DeleteIncomeAsync(long incomeId, CancellationToken cancellationToken = default)
        {
            return EngineWriteGate.RunAsync(() => _mutations.DeleteIncomeAsync(incomeId, cancellationToken));
        }

        public Task<long> RegisterIncomeSourceAsync(long userId, IncomeSourceWriteData data, CancellationToken cancellationToken = default)
        {
            return EngineWriteGate.RunAsync(() => _mutations.RegisterIncomeSourceAsync(userId, data, cancellationToken));
        }

        public Task UpdateIncomeSourceAsync(long incomeSourceId, IncomeSourceWriteData data, CancellationToken cancellationToken = default)
        {
            return EngineWriteGate.RunAsync(() => _mutations.UpdateIncomeSourceAsync(incomeSourceId, data, cancellationToken));
        }

        public Task DeleteIncomeSourceAsync(long incomeSourceId, CancellationToken cancellationToken = default)
        {
            return EngineWriteGate.RunAsync(() => _mutations.DeleteIncomeSourceAsync(incomeSourceId, cancellationToken));
        }

        public Task<long> RegisterCapitalFundAsync(long userId, CapitalFundWriteData data, CancellationToken cancellationToken = default)
        {
            return EngineWriteGate.RunAsync(() => _mutations.RegisterCapitalFundAsync(userId, data, cancellationToken));
        }

        public Task UpdateCapitalFundAsync(long fundId, CapitalFundWriteData data, CancellationToken cancellationToken = default)
        {
            return EngineWriteGate.RunAsync(() => _mutations.UpdateCapitalFundAsync(fundId, data, cancellationToken));
        }

        public Task DeleteCapitalFundAsync(long fundId, CancellationToken cancellationToken = default)
        {
            return EngineWriteGate.RunAsync(() => _mutations.DeleteCapitalFundAsync(fundId, cancellationToken));
        }

        public Task RestoreCapitalFundAsync(long fundId, CancellationToken cancellationToken = default)
        {
            return EngineWriteGate.RunAsync(() => _mutations.RestoreCapitalFundAsync(fundId, cancellationToken));
        }

        /// <summary>
        /// A read path that never enters the gate. The snapshot is taken first, then the raw
        /// pending amount is fetched from the mutation store, and the two are combined without
        /// writing anything.
        /// </summary>
        public async Task<DistributableAmount> DistributableForAsync(
            long userId, long utilityId, CancellationToken cancellationToken = default)
        {
            // Only AvailableCapital is used from the snapshot, but the whole aggregate is still
            // loaded and assembled to obtain it.
            var available = (await SnapshotAsync(userId, cancellationToken).ConfigureAwait(false)).AvailableCapital;
            var raw = await _mutations.GetUtilityRawPendingAsync(userId, utilityId, cancellationToken).ConfigureAwait(false);
            // The domain calculation receives the raw pending amount and the available capital, in
            // that order, and produces the distributable result.
            return DistributableFor.Compute(raw, available);
        }

        /// <summary>
        /// The one write here that depends on derived state. It needs the available capital at the
        /// moment of writing, so the snapshot read sits inside the gated delegate rather than
        /// before the RunAsync call.
        /// </summary>
        public Task<long> DistributeToFundsAsync(
            long userId, long utilityId, IReadOnlyList<FundAllocation> allocations,
            string? notes = null, CancellationToken cancellationToken = default)
        {
            // Unlike the other writes, the gate is given an async lambda, so the snapshot read and
            // the store write form a single delegate.
            return EngineWriteGate.RunAsync(async () =>
            {
                // SnapshotAsync does not use the gate, so calling it from inside the gated
                // delegate does not re-enter RunAsync. The snapshot is read in the same delegate
                // that performs the write.
                var snap = await SnapshotAsync(userId, cancellationToken).ConfigureAwait(false);
                // The store receives available capital as an argument instead of deriving it, and
                // returns the long result of the distribution; notes may be null.
                return await _mutations.DistributeToFundsAsync(
                    userId, utilityId, allocations, notes, snap.AvailableCapital, cancellationToken).ConfigureAwait(false);
            });
        }

        public Task<long> RegisterExpenseAsync(long userId, ExpenseWriteData data, CancellationToken cancellationToken = default)
        {
            return EngineWriteGate.RunAsync(() => _mutations.RegisterExpenseAsync(userId, data, cancellationToken));
        }

        public Task UpdateExpenseAsync(long expenseId, ExpenseWriteData data, CancellationToken cancellationToken = default)
        {
            return EngineWriteGate.RunAsync(() => _mutations.UpdateExpenseAsync(expenseId, data, cancellationToken));
        }

        public Task DeleteExpenseAsync(long expenseId, CancellationToken cancellationToken = default)
        {
            return EngineWriteGate.RunAsync(() => _mutations.DeleteExpenseAsync(expenseId, cancellationToken));
        }

        public Task<long> RegisterDebtAsync(long userId, DebtWriteData data, CancellationToken cancellationToken = default)
        {
            return EngineWriteGate.RunAsync(() => _mutations.RegisterDebtAsync(userId, data, cancellationToken));
        }

        public Task UpdateDebtAsync(long debtId, DebtWriteData data, CancellationToken cancellationToken = default)
        {
            return EngineWriteGate.RunAsync(() => _mutations.UpdateDebtAsync(debtId, data, cancellationToken));
        }

        /// <summary>
        /// Both userId and debtId are forwarded, and the store's DebtPaymentResult comes back
        /// through the gate unchanged.
        /// </summary>
        public Task<DebtPaymentResult> RegisterDebtPaymentAsync(
            long userId, long debtId, DebtPaymentWriteData data, CancellationToken cancellationToken = default)
        {
            return EngineWriteGate.RunAsync(() =>
                _mutations.RegisterDebtPaymentAsync(userId, debtId, data, cancellationToken));
        }

        /// <summary>
        /// A null paidAt is passed to the store as it is; this layer picks no timestamp.
        /// </summary>
        public Task MarkExpensePaidAsync(long expenseId, DateTimeOffset? paidAt = null,
            CancellationToken cancellationToken = default)
        {
            return EngineWriteGate.RunAsync(() => _mutations.MarkExpensePaidAsync(expenseId, paidAt, cancellationToken));
        }

        /// <summary>
        /// No check on kind or amount happens here, so the store receives exactly the values the
        /// caller passed, including a null description.
        /// </summary>
        public Task RecordVaultMovementAsync(
            long vaultId, VaultMovementKind kind, decimal amount, string? description = null,
            CancellationToken cancellationToken = default)
        {
            return EngineWriteGate.RunAsync(() =>
                _mutations.RecordVaultMovementAsync(vaultId, kind, amount, description, cancellationToken));
        }

        /// <summary>
        /// From here through RealignCapitalFundsAsync, each user-wide maintenance write takes only
        /// a user id and is one gated delegate. Calling several in a row makes separate RunAsync
        /// calls, not one combined unit.
        /// </summary>
        public Task AlignVaultReservesAsync(long userId, CancellationToken cancellationToken = default)
        {
            return EngineWriteGate.RunAsync(() => _mutations.AlignVaultReservesAsync(userId, cancellationToken));
        }

        public Task RebuildVaultReservesAsync(long userId, CancellationToken cancellationToken = default)
        {
            return EngineWriteGate.RunAsync(() => _mutations.RebuildVaultReservesAsync(userId, cancellationToken));
        }

        public Task ReconcilePendingUtilitiesAsync(long userId, CancellationToken cancellationToken = default)
        {
            return EngineWriteGate.RunAsync(() => _mutations.ReconcilePendingUtilitiesAsync(userId, cancellationToken));
        }

        public Task RecalculateAsync(long userId, CancellationToken cancellationToken = default)
        {
            return EngineWriteGate.RunAsync(() => _mutations.RecalculateAsync(userId, cancellationToken));
        }

        public Task RebuildBalancesAsync(long userId, CancellationToken cancellationToken = default)
        {
            return EngineWriteGate.RunAsync(() => _mutations.RebuildBalancesAsync(userId, cancellationToken));
        }

        public Task RealignCapitalFundsAsync(long userId, CancellationToken cancellationToken = default)
        {
            return EngineWriteGate.RunAsync(() => _mutations.RealignCapitalFundsAsync(userId, cancellationToken));
        }

        // --- Ativos + Tipos de Ativos ---

        public Task<long> RegisterAssetAsync(long userId, AssetWriteData data, CancellationToken cancellationToken = default)
        {
            // Asset and asset-type writes follow the same deferred-lambda pattern; any returned
            // long comes from the store.
            return EngineWriteGate.RunAsync(() => _mutations.RegisterAssetAsync(userId, data, cancellationToken));
        }

        public Task UpdateAssetAsync(long assetId, AssetWriteData data, CancellationToken cancellationToken = default)
        {
            return EngineWriteGate.RunAsync(() => _mutations.UpdateAssetAsync(assetId, data, cancellationToken));
        }

        /// <summary>
        /// newValue and the optional note go straight to the store, with no comparison against the
        /// current value in this layer.
        /// </summary>
        public Task UpdateAssetValueAsync(long assetId, decimal newValue, string? note = null, CancellationToken cancellationToken = default)
        {
            return EngineWriteGate.RunAsync(() => _mutations.UpdateAssetValueAsync(assetId, newValue, note, cancellationToken));
        }

        public Task ToggleAssetArchiveAsync(long assetId, CancellationToken cancellationToken = default)
        {
            // No target state is passed, so the new archive state is left to the store, based on
            // what it currently holds for the asset.
            return EngineWriteGate.RunAsync(() => _mutations.ToggleAssetArchiveAsync(assetId, cancellationToken));
        }

        public Task DeleteAssetAsync(long assetId, CancellationToken cancellationToken = default)
        {
            return EngineWriteGate.RunAsync(() => _mutations.DeleteAssetAsync(assetId, cancellationToken));
        }

        public Task<long> RegisterAssetTypeAsync(long userId, AssetTypeWriteData data, CancellationToken cancellationToken = default)
        {
            return EngineWriteGate.RunAsync(() => _mutations.RegisterAssetTypeAsync(userId, data, cancellationToken));
        }

        public Task UpdateAssetTypeAsync(long assetTypeId, AssetTypeWriteData data, CancellationToken cancellationToken = default)
        {
            return EngineWriteGate.RunAsync(() => _mutations.UpdateAssetTypeAsync(assetTypeId, data, cancellationToken));
        }

        public Task ToggleAssetTypeArchiveAsync(long assetTypeId, CancellationToken cancellationToken = default)
        {
            return EngineWriteGate.RunAsync(() => _mutations.ToggleAssetTypeArchiveAsync(assetTypeId, cancellationToken));
        }

        public Task DeleteAssetTypeAsync(long assetTypeId, CancellationToken cancellationToken = default)
        {
            return EngineWriteGate.RunAsync(() => _mutations.DeleteAssetTypeAsync(assetTypeId, cancellationToken));
        }

        // --- Catálogos ---

        public Task<long> RegisterExpenseCatalogCategoryAsync(long userId, ExpenseCatalogCategoryWriteData data, CancellationToken cancellationToken = default)
        {
            return EngineWriteGate.RunAsync(() => _mutations.RegisterExpenseCatalogCategoryAsync(userId, data, cancellationToken));
        }

        public Task UpdateExpenseCatalogCategoryAsync(long categoryId, ExpenseCatalogCategoryWriteData data, CancellationToken cancellationToken = default)
        {
            return EngineWriteGate.RunAsync(() => _mutations.UpdateExpenseCatalogCategoryAsync(categoryId, data, cancellationToken));
        }

        /// <summary>
        /// status is a free string forwarded unchanged; this layer neither parses nor validates it.
        /// </summary>
        public Task SetExpenseCatalogCategoryStatusAsync(long categoryId, string status, CancellationToken cancellationToken = default)
        {
            return EngineWriteGate.RunAsync(() => _mutations.SetExpenseCatalogCategoryStatusAsync(categoryId, status, cancellationToken));
        }

        public Task DeleteExpenseCatalogCategoryAsync(long categoryId, CancellationToken cancellationToken = default)
        {
            return EngineWriteGate.RunAsync(() => _mutations.DeleteExpenseCatalogCategoryAsync(categoryId, cancellationToken));
        }

        public Task MoveExpenseCatalogCategoryAsync(long categoryId, string direction, CancellationToken cancellationToken = default)
        {
            // direction is a plain string forwarded unchanged; this layer does not interpret it.
            return EngineWriteGate.RunAsync(() => _mutations.MoveExpenseCatalogCategoryAsync(categoryId, direction, cancellationToken));
        }

        public Task<long> DuplicateExpenseCatalogCategoryAsync(long categoryId, CancellationToken cancellationToken = default)
        {
            // Returns the long produced by the store's duplicate call.
            return EngineWriteGate.RunAsync(() => _mutations.DuplicateExpenseCatalogCategoryAsync(categoryId, cancellationToken));
        }

        public Task<long> RegisterExpenseCatalogSubcategoryAsync(long userId, long categoryId, ExpenseCatalogSubcategoryWriteData data, CancellationToken cancellationToken = default)
        {
            // Both the user id and the parent category id are forwarded along with the data.
            return EngineWriteGate.RunAsync(() => _mutations.RegisterExpenseCatalogSubcategoryAsync(userId, categoryId, data, cancellationToken));
        }

        public Task UpdateExpenseCatalogSubcategoryAsync(long subcategoryId, ExpenseCatalogSubcategoryWriteData data, CancellationToken cancellationToken = default)
        {
            return EngineWriteGate.RunAsync(() => _mutations.UpdateExpenseCatalogSubcategoryAsync(subcategoryId, data, cancellationToken));
        }

        public Task SetExpenseCatalogSubcategoryStatusAsync(long subcategoryId, string status, CancellationToken cancellationToken = default)
        {
            return EngineWriteGate.RunAsync(() => _mutations.SetExpenseCatalogSubcategoryStatusAsync(subcategoryId, status, cancellationToken));
        }

        public Task DeleteExpenseCatalogSubcategoryAsync(long subcategoryId, CancellationToken cancellationToken = default)
        {
            return EngineWriteGate.RunAsync(() => _mutations.DeleteExpenseCatalogSubcategoryAsync(subcategoryId, cancellationToken));
        }

        public Task MoveExpenseCatalogSubcategoryAsync(long subcategoryId, string direction, CancellationToken cancellationToken = default)
        {
            return EngineWriteGate.RunAsync(() => _mutations.MoveExpenseCatalogSubcategoryAsync(subcategoryId, direction, cancellationToken));
        }

        // --- Metas ---

        public Task<long> RegisterGoalAsync(long userId, GoalWriteData data, CancellationToken cancellationToken = default)
        {
            return EngineWriteGate.RunAsync(() => _mutations.RegisterGoalAsync(userId, data, cancellationToken));
        }

        public Task UpdateGoalAsync(long goalId, GoalWriteData data, CancellationToken cancellationToken = default)
        {
            return EngineWriteGate.RunAsync(() => _mutations.UpdateGoalAsync(goalId, data, cancellationToken));
        }

        public Task SetGoalStatusAsync(long goalId, string status, CancellationToken cancellationToken = default)
        {
            // The goal status is a free string, forwarded as it is, like the catalog status
            // setters.
            return EngineWriteGate.RunAsync(() => _mutations.SetGoalStatusAsync(goalId, status, cancellationToken));
        }

        public Task DeleteGoalAsync(long goalId, CancellationToken cancellationToken = default)
        {
            return EngineWriteGate.RunAsync(() => _mutations.DeleteGoalAsync(goalId, cancellationToken));
        }

        // --- Projetos & Pagamentos ---

        public Task<long> RegisterProjectAsync(long userId, ProjectWriteData data, CancellationToken cancellationToken = default)
        {
            return EngineWriteGate.RunAsync(() => _mutations.RegisterProjectAsync(userId, data, cancellationToken));
        }

        public Task UpdateProjectAsync(long projectId, ProjectWriteData data, CancellationToken cancellationToken = default)
        {
            return EngineWriteGate.RunAsync(() => _mutations.UpdateProjectAsync(projectId, data, cancellationToken));
        }

        public Task DeleteProjectAsync(long projectId, CancellationToken cancellationToken = default)
        {
            return EngineWriteGate.RunAsync(() => _mutations.DeleteProjectAsync(projectId, cancellationToken));
        }

        public Task<long> RegisterProjectPaymentAsync(long userId, ProjectPaymentWriteData data, CancellationToken cancellationToken = default)
        {
            return EngineWriteGate.RunAsync(() => _mutations.RegisterProjectPaymentAsync(userId, data, cancellationToken));
        }

        public Task UpdateProjectPaymentAsync(long paymentId, ProjectPaymentWriteData data, CancellationToken cancellationToken = default)
        {
            return EngineWriteGate.RunAsync(() => _mutations.UpdateProjectPaymentAsync(paymentId, data, cancellationToken));
        }

        // --- Hábitos + Categorias + Check-ins ---

        public Task<long> RegisterHabitCategoryAsync(long userId, string name, CancellationToken cancellationToken = default)
        {
            // Only the name string is forwarded; the returned long comes from the store.
            return EngineWriteGate.RunAsync(() => _mutations.RegisterHabitCategoryAsync(userId, name, cancellationToken));
        }

        public Task<long> RegisterHabitAsync(long userId, HabitWriteData data, CancellationToken cancellationToken = default)
        {
            return EngineWriteGate.RunAsync(() => _mutations.RegisterHabitAsync(userId, data, cancellationToken));
        }

        public Task UpdateHabitAsync(long habitId, HabitWriteData data, CancellationToken cancellationToken = default)
        {
            return EngineWriteGate.RunAsync(() => _mutations.UpdateHabitAsync(habitId, data, cancellationToken));
        }

        public Task SetHabitArchivedAsync(long habitId, bool archived, CancellationToken cancellationToken = default)
        {
            // Takes an explicit archived flag, unlike the asset toggles, so repeated calls with
            // the same value ask the store for the same state.
            return EngineWriteGate.RunAsync(() => _mutations.SetHabitArchivedAsync(habitId, archived, cancellationToken));
        }

        public Task DeleteHabitAsync(long habitId, CancellationToken cancellationToken = default)
        {
            return EngineWriteGate.RunAsync(() => _mutations.DeleteHabitAsync(habitId, cancellationToken));
        }

        public Task<bool> ToggleHabitTodayAsync(long habitId, CancellationToken cancellationToken = default)
        {
            // The store's bool is returned unchanged; this layer attaches no meaning to it.
            return EngineWriteGate.RunAsync(() => _mutations.ToggleHabitTodayAsync(habitId, cancellationToken));
        }

        // --- Journal + Journal Tags ---

        public Task<long> UpsertJournalEntryAsync(long userId, JournalWriteData data, CancellationToken cancellationToken = default)
        {
            // Returns the long the store produces; this layer does not distinguish an insert from
            // an update.
            return EngineWriteGate.RunAsync(() => _mutations.UpsertJournalEntryAsync(userId, data, cancellationToken));
        }

        public Task DeleteJournalEntryAsync(long journalEntryId, CancellationToken cancellationToken = default)
        {
            return EngineWriteGate.RunAsync(() => _mutations.DeleteJournalEntryAsync(journalEntryId, cancellationToken));
        }

        public Task<long> RegisterJournalTagAsync(long userId, string name, string? color = null, CancellationToken cancellationToken = default)
        {
            // color may be null and is forwarded as it is.
            return EngineWriteGate.RunAsync(() => _mutations.RegisterJournalTagAsync(userId, name, color, cancellationToken));
        }
    }

    /// <summary>
    /// Holds the fallback aggregate factory that SnapshotAsync uses when LoadAsync returns null.
    /// </summary>
    public static class SnapshotAggregatesExtensions
    {
        // Agregado vazio (todos os valores zerados), usado quando o store
        // ainda não tem nada gravado para o usuário.
        public static SnapshotAggregates Empty(long userId) => new(
            Guid.Empty,
            0m,
            0m,
            0m,
            0m,
            0m,
            0m,
            0m,
            0m,
            0m,
            0m,
            0,
            0,
            0m
        );
    }
}
