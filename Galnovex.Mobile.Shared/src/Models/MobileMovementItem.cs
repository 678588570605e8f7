/*
 * Display-ready movement row: preformatted labels, vault styling and flags. Computed properties
 * decide which kind badge the row shows and which actions it offers. Those decisions depend on
 * EntityKind, EntityId and EstadoKey.
 */
namespace Galnovex.Mobile.Shared.Models;

public sealed class MobileMovementItem
{
    public required string Id { get; init; }

    public long EntityId { get; init; }

    public string EntityKind { get; init; } = "";

    public required string Kind { get; init; }

    public required string Title { get; init; }

    public required string Subtitle { get; init; }

    public required string AmountLabel { get; init; }

    public decimal AmountValue { get; init; }

    public required string DateLabel { get; init; }

    public long SortKey { get; init; }

    public bool IsIncome { get; init; }

    public bool IsTransfer { get; init; }

    /// <summary>Nombre de la bóveda cuando el movimiento pertenece a una categoría.</summary>
    public string VaultName { get; init; } = "";

    /// <summary>Color de la bóveda para enlaces y badges.</summary>
    public string VaultColor { get; init; } = "#159A91";
    public string VaultIcon { get; init; } = "shield";

    public long VaultId { get; init; }

    public string MovementTypeLabel { get; init; } = "";

    /// <summary>
    /// At most one of the three kind indicators is true. A transfer shows the vault badge. Income
    /// that is not a transfer shows the income badge. The plain label appears only on other rows
    /// that have no status label.
    /// </summary>
    public bool ShowPlainKindLabel => !IsIncome && !IsTransfer && string.IsNullOrWhiteSpace(StatusLabel);

    public bool ShowIncomeKindBadge => IsIncome && !IsTransfer;

    public bool ShowVaultKindBadge => IsTransfer;

    public string Glyph { get; init; } = "•";

    public string Icon { get; init; } = "";

    public string SourceId { get; init; } = "";

    public string CategoryKey { get; init; } = "";

    public string EstadoKey { get; init; } = "";

    public string StatusLabel { get; init; } = "";

    public bool IsRecurring { get; init; }

    /// <summary>
    /// Edit and delete need the kind "income" or "expense" and a positive id. For example, kind
    /// "expense" with EntityId 0 gives false.
    /// </summary>
    public bool CanEdit => EntityKind is "income" or "expense" && EntityId > 0;

    public bool CanDelete => CanEdit;

    /// <summary>
    /// Only income rows with a positive id can be duplicated.
    /// </summary>
    public bool CanDuplicate => EntityKind == "income" && EntityId > 0;

    /// <summary>
    /// The "is ... or ..." pattern binds tighter than &amp;&amp;. An expense with id 5 is true for
    /// "due_soon" and false for "paid".
    /// </summary>
    public bool CanMarkPaid => EntityKind == "expense" && EntityId > 0 && EstadoKey is "pending" or "scheduled" or "due_soon";
}
