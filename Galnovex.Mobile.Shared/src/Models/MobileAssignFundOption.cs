/*
 * Bindable option holding a percentage in two synced forms, a decimal and editable text; the
 * generated change hooks convert each into the other, and the toolkit's equality check in the
 * setters ends the round trip.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace Galnovex.Mobile.Shared.Models;

public sealed partial class MobileAssignFundOption : ObservableObject
{
    public long Id { get; init; }
    public required string Name { get; init; }
    public decimal DefaultPercentage { get; init; }
    public string Color { get; init; } = "#6D5DF6";
    public string PriorityLabel { get; init; } = "";

    [ObservableProperty]
    private bool _isSelected;

    [ObservableProperty]
    private decimal _percentage;

    [ObservableProperty]
    private string _percentageText = "";

    [ObservableProperty]
    private string _amountLabel = "$0";

    partial void OnPercentageChanged(decimal value) =>
        PercentageText = value.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>
    /// Comma or dot works as the decimal mark; the value is rounded to two places and clamped to
    /// 0–100, e.g. "150" yields 100 and rewrites the text to "100". Unparseable text leaves
    /// Percentage unchanged, and nothing here deselects.
    /// </summary>
    partial void OnPercentageTextChanged(string value)
    {
        if (decimal.TryParse(value.Replace(',', '.'),
            System.Globalization.NumberStyles.Any,
            System.Globalization.CultureInfo.InvariantCulture,
            out var parsed))
        {
            Percentage = decimal.Clamp(decimal.Round(parsed, 2), 0m, 100m);
            if (Percentage > 0.009m)
            {
                IsSelected = true;
            }
        }
    }
}
