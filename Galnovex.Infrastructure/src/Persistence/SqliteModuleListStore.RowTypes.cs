using Galnovex.Application.Abstractions;
using Galnovex.Application.ReadModels;
using Galnovex.Domain.Finance;

namespace Galnovex.Infrastructure.Persistence;

/// <summary>
/// Lecturas para los módulos principales de la app.
/// </summary>
public sealed partial class SqliteModuleListStore : IModuleListStore
{
    // ------------------------------------------------------------------ Diario
    /// <summary>
    /// Fila cruda de la tabla <c>journal_entries</c>, usada por las agregaciones
    /// del Diario.
    /// </summary>
    private sealed record RawJournalEntry(
        long Id,
        string? EntryDateRaw,
        string? Title,
        string? Content,
        string? Mood,
        string? UpdatedAtRaw,
        string? DidToday,
        string? Learned,
        string? Mistake,
        string? FinancialDecision,
        string? ImproveTomorrow)
    {
        /// <summary>Empty row for the object-initializer reader in the main part.</summary>
        public RawJournalEntry() : this(0, null, null, null, null, null, null, null, null, null, null) { }
        public long? CategoryId { get; init; }
        public string? TagsJson { get; init; }
        public string? CreatedAtRaw { get; init; }
    }

    /// <summary>Agregados de tarjeta de fondo computados en SQL.</summary>
    private sealed class FundCardMetricsAgg
    {
        public decimal Assigned;
        public int AssignmentsCount;
        public int MovementsCount;
        public decimal DebtPayments;
        public decimal FundExpenses;
        public decimal ValueLoss;
        public int GoalsCount;
        public decimal MetaTarget;
        public decimal MetaCurrent;
        public int AssetsCount;
        public decimal InvestedCapital;
        /// <summary>
        /// Text shown on the fund card when no movement is found; it stays as is unless a movement
        /// date replaces it.
        /// </summary>
        public string LastMovementAgo = "Sin movimientos";
        /// <summary>
        /// Both preview lists start empty rather than null, so a fund with no goals or assets can
        /// be rendered without null checks.
        /// </summary>
        public List<FundGoalPreview> GoalPreviews = new();
        public List<FundAssetPreview> AssetPreviews = new();
        /// <summary>
        /// Empty string, not null, is the default when the fund has no purpose or description.
        /// </summary>
        public string PurposeName = "";
        public string Description = "";
    }

}
