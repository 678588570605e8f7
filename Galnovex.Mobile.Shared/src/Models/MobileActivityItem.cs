/*
 * Init-only display model whose text is all preformatted labels (title, subtitle, amount, type,
 * optional date); icon name and colours fall back to fixed defaults when not set.
 */
namespace Galnovex.Mobile.Shared.Models;

public sealed class MobileActivityItem
{
    public required string Kind { get; init; }
    public string DateLabel { get; init; } = "";
    public required string Title { get; init; }
    public required string Subtitle { get; init; }
    public required string AmountLabel { get; init; }
    public required string TypeLabel { get; init; }
    public string IconName { get; init; } = "circle";
    public string AccentColor { get; init; } = "#20B486";
    public string ChipBackground { get; init; } = "#E7F6F0";
    public bool IsIncome { get; init; }
}
