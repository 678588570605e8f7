/*
 * Vault summary card whose values are preformatted strings. The defaults are "Reserva", "$0" and
 * "0%". ProgressFraction holds the numeric progress, and Color and Icon have fixed fallbacks.
 */
namespace Galnovex.Mobile.Shared.Models;

public sealed class MobileVaultOverviewItem
{
    public long Id { get; init; }

    public string Name { get; init; } = "";

    public string CategoryLabel { get; init; } = "Reserva";

    public string ReservedLabel { get; init; } = "$0";

    public string TargetLabel { get; init; } = "";

    public string ProgressLabel { get; init; } = "0%";

    public double ProgressFraction { get; init; }

    public string Color { get; init; } = "#6D5DF6";

    public string Icon { get; init; } = "shield";

    public string SavingsHint { get; init; } = "";
}
