
namespace Galnovex.Domain.Finance;

/// <summary>
/// Motor financeiro: snapshot consolidado e regras puras.
/// Aceita IDs já autenticados pela camada web.
/// </summary>
public interface IFinancialEngine
{
    /// <summary>
    /// Builds the consolidated snapshot for a user whose ID the web layer has already
    /// authenticated; the engine does no ownership check of its own on that ID.
    /// </summary>
    Task<FinancialSnapshot> SnapshotAsync(long userId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Partição contábil: liquidez bruta e ativos acessíveis continuam visíveis;
    /// alocação de fundos e as três fatias patrimoniais são calculadas separadamente.
    /// </summary>
    SnapshotIdentityResult SnapshotIdentity(
        decimal grossLiquidity,
        decimal assignedCapital,
        decimal reservedInVaults,
        decimal committedObligations);

    // Receita / renda.

    Task RegisterIncomeUtilityAsync(long incomeId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Removes the utility linked to an income, the counterpart of RegisterIncomeUtilityAsync.
    /// </summary>
    Task RemoveIncomeUtilityAsync(long incomeId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Percentages are keyed by vault ID. The dictionary is read-only, so the caller keeps
    /// ownership of it and the engine only reads it.
    /// </summary>
    Task SyncIncomeVaultReservationsAsync(
        long incomeId,
        IReadOnlyDictionary<long, decimal> percentages,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns the ID of the new income row. Every Register method in this contract returns the new
    /// record's ID the same way.
    /// </summary>
    Task<long> RegisterIncomeAsync(long userId, IncomeWriteData data, CancellationToken cancellationToken = default);

    /// <summary>
    /// Update and Delete methods take only the record's own ID, not a user ID, so the caller must
    /// have resolved ownership beforehand.
    /// </summary>
    Task UpdateIncomeAsync(long incomeId, IncomeWriteData data, CancellationToken cancellationToken = default);

    Task DeleteIncomeAsync(long incomeId, CancellationToken cancellationToken = default);

    Task<long> RegisterIncomeSourceAsync(long userId, IncomeSourceWriteData data, CancellationToken cancellationToken = default);

    Task UpdateIncomeSourceAsync(long incomeSourceId, IncomeSourceWriteData data, CancellationToken cancellationToken = default);

    Task DeleteIncomeSourceAsync(long incomeSourceId, CancellationToken cancellationToken = default);

    Task<long> RegisterCapitalFundAsync(long userId, CapitalFundWriteData data, CancellationToken cancellationToken = default);

    Task UpdateCapitalFundAsync(long fundId, CapitalFundWriteData data, CancellationToken cancellationToken = default);

    Task DeleteCapitalFundAsync(long fundId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Brings back a capital fund after DeleteCapitalFundAsync, so deleting a fund is not final.
    /// </summary>
    Task RestoreCapitalFundAsync(long fundId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Computes how much of the given utility is still free to distribute to funds. Call it before
    /// DistributeToFundsAsync so allocations stay within that amount.
    /// </summary>
    Task<DistributableAmount> DistributableForAsync(long userId, long utilityId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Aloca disponível positivo sem alterar obrigações, caixas ou ativos.
    /// </summary>
    Task<long> DistributeToFundsAsync(
        long userId,
        long utilityId,
        IReadOnlyList<FundAllocation> allocations,
        string? notes = null,
        CancellationToken cancellationToken = default);

    // Saída / despesa.

    Task<long> RegisterExpenseAsync(long userId, ExpenseWriteData data, CancellationToken cancellationToken = default);

    Task UpdateExpenseAsync(long expenseId, ExpenseWriteData data, CancellationToken cancellationToken = default);

    Task DeleteExpenseAsync(long expenseId, CancellationToken cancellationToken = default);

    // Dívida.

    Task<long> RegisterDebtAsync(long userId, DebtWriteData data, CancellationToken cancellationToken = default);

    Task UpdateDebtAsync(long debtId, DebtWriteData data, CancellationToken cancellationToken = default);

    /// <summary>
    /// A debt payment returns a result object rather than an ID, unlike the other Register methods,
    /// because it reports what the payment changed.
    /// </summary>
    Task<DebtPaymentResult> RegisterDebtPaymentAsync(
        long userId,
        long debtId,
        DebtPaymentWriteData data,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// When paidAt is omitted, the engine chooses the payment moment itself.
    /// </summary>
    Task MarkExpensePaidAsync(long expenseId, DateTimeOffset? paidAt = default, CancellationToken cancellationToken = default);

    /// <summary>Cofre como registro; movimentação não junta sua reserva ao disponível livre.</summary>
    Task RecordVaultMovementAsync(
        long vaultId,
        VaultMovementKind kind,
        decimal amount,
        string? description = null,
        CancellationToken cancellationToken = default);

    /// <summary>Encaixa reservas antigas na porcentagem atual de cada cofre; nunca toca o disponível livre.</summary>
    Task AlignVaultReservesAsync(long userId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Recalcula todas as reservas de cofre a partir da renda real (proporcional a quanto
    /// o usuário recebeu vs. declarou). Usar ao corrigir o valor privado de uma renda.
    /// </summary>
    Task RebuildVaultReservesAsync(long userId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Preenche renda já recebida com pendência aberta de cofre que sobreviveu
    /// a uma falha parcial — repondo sua reserva de uma vez, sem duplicar nem recobrar depois.
    /// </summary>
    Task ReconcilePendingUtilitiesAsync(long userId, CancellationToken cancellationToken = default);

    /// <summary>Recalcula saldos de cofre e preenche pendências ainda materialmente ausentes.</summary>
    Task RecalculateAsync(long userId, CancellationToken cancellationToken = default);

    /// <summary>Reservas, saldos e utilidades importadas/legadas.</summary>
    Task RebuildBalancesAsync(long userId, CancellationToken cancellationToken = default);

    /// <summary>Recalcula funds_balance (liquidez sem reservas do cofre) e available_balance (poder isolado).</summary>
    Task RealignCapitalFundsAsync(long userId, CancellationToken cancellationToken = default);

    // Ativo.

    Task<long> RegisterAssetAsync(long userId, AssetWriteData data, CancellationToken cancellationToken = default);

    /// <summary>
    /// Edits the asset's own data. Changes to its value go through UpdateAssetValueAsync, which
    /// also accepts an optional note.
    /// </summary>
    Task UpdateAssetAsync(long assetId, AssetWriteData data, CancellationToken cancellationToken = default);

    Task UpdateAssetValueAsync(long assetId, decimal newValue, string? note = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// This is a toggle, so calling it twice returns the asset to its original archive state.
    /// </summary>
    Task ToggleAssetArchiveAsync(long assetId, CancellationToken cancellationToken = default);

    Task DeleteAssetAsync(long assetId, CancellationToken cancellationToken = default);

    // Tipos de ativo (categorias).

    Task<long> RegisterAssetTypeAsync(long userId, AssetTypeWriteData data, CancellationToken cancellationToken = default);

    Task UpdateAssetTypeAsync(long assetTypeId, AssetTypeWriteData data, CancellationToken cancellationToken = default);

    Task ToggleAssetTypeArchiveAsync(long assetTypeId, CancellationToken cancellationToken = default);

    Task DeleteAssetTypeAsync(long assetTypeId, CancellationToken cancellationToken = default);

    // Categorias do catálogo de despesas e suas subcategorias.

    Task<long> RegisterExpenseCatalogCategoryAsync(long userId, ExpenseCatalogCategoryWriteData data, CancellationToken cancellationToken = default);

    Task UpdateExpenseCatalogCategoryAsync(long categoryId, ExpenseCatalogCategoryWriteData data, CancellationToken cancellationToken = default);

    /// <summary>
    /// Status is a free string, so callers must pass only the values the engine accepts.
    /// </summary>
    Task SetExpenseCatalogCategoryStatusAsync(long categoryId, string status, CancellationToken cancellationToken = default);

    Task DeleteExpenseCatalogCategoryAsync(long categoryId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Direction is a free string that gives the reorder direction within the catalog.
    /// </summary>
    Task MoveExpenseCatalogCategoryAsync(long categoryId, string direction, CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns the ID of the copy.
    /// </summary>
    Task<long> DuplicateExpenseCatalogCategoryAsync(long categoryId, CancellationToken cancellationToken = default);

    Task<long> RegisterExpenseCatalogSubcategoryAsync(
        long userId,
        long categoryId,
        ExpenseCatalogSubcategoryWriteData data,
        CancellationToken cancellationToken = default);

    Task UpdateExpenseCatalogSubcategoryAsync(long subcategoryId, ExpenseCatalogSubcategoryWriteData data, CancellationToken cancellationToken = default);

    Task SetExpenseCatalogSubcategoryStatusAsync(long subcategoryId, string status, CancellationToken cancellationToken = default);

    Task DeleteExpenseCatalogSubcategoryAsync(long subcategoryId, CancellationToken cancellationToken = default);

    Task MoveExpenseCatalogSubcategoryAsync(long subcategoryId, string direction, CancellationToken cancellationToken = default);

    // Meta.

    Task<long> RegisterGoalAsync(long userId, GoalWriteData data, CancellationToken cancellationToken = default);

    Task UpdateGoalAsync(long goalId, GoalWriteData data, CancellationToken cancellationToken = default);

    Task SetGoalStatusAsync(long goalId, string status, CancellationToken cancellationToken = default);

    Task DeleteGoalAsync(long goalId, CancellationToken cancellationToken = default);

    // Hábito.

    Task<long> RegisterHabitAsync(long userId, HabitWriteData data, CancellationToken cancellationToken = default);

    Task UpdateHabitAsync(long habitId, HabitWriteData data, CancellationToken cancellationToken = default);

    Task SetHabitArchivedAsync(long habitId, bool archived, CancellationToken cancellationToken = default);

    Task DeleteHabitAsync(long habitId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns the completion state for today after the toggle.
    /// </summary>
    Task<bool> ToggleHabitTodayAsync(long habitId, CancellationToken cancellationToken = default);

    /// <summary>
    /// This is an upsert: it creates an entry or updates an existing one, and returns that entry's
    /// ID in both cases.
    /// </summary>
    Task<long> UpsertJournalEntryAsync(long userId, JournalWriteData data, CancellationToken cancellationToken = default);

    Task DeleteJournalEntryAsync(long journalEntryId, CancellationToken cancellationToken = default);

    // Catálogo de tags/categorias de hábito do diário.

    Task<long> RegisterJournalTagAsync(long userId, string name, string? color = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// Adds a habit category to the journal catalog by name alone.
    /// </summary>
    Task<long> RegisterHabitCategoryAsync(long userId, string name, CancellationToken cancellationToken = default);

    // Projetos e pagamentos

    Task<long> RegisterProjectAsync(long userId, ProjectWriteData data, CancellationToken cancellationToken = default);

    Task UpdateProjectAsync(long projectId, ProjectWriteData data, CancellationToken cancellationToken = default);

    Task DeleteProjectAsync(long projectId, CancellationToken cancellationToken = default);

    Task<long> RegisterProjectPaymentAsync(long userId, ProjectPaymentWriteData data, CancellationToken cancellationToken = default);

    Task UpdateProjectPaymentAsync(long paymentId, ProjectPaymentWriteData data, CancellationToken cancellationToken = default);
}
