/*
 * Editable vault share row. DefaultPercentage is fixed at creation. Percentage, its text and the
 * amount preview (initially "—") can be set later. None of these setters raise change
 * notification.
 */
namespace Galnovex.Mobile.Shared.Models;

public sealed class MobileVaultAllocationItem
{
    public long VaultId { get; init; }

    public required string Name { get; init; }

    public decimal DefaultPercentage { get; init; }

    public decimal Percentage { get; set; }

    public string PercentageText { get; set; } = "";

    public string AmountPreviewLabel { get; set; } = "—";
}
