/*
 * Selectable visual option made of a key, a name, an icon and two colours. The border and fill
 * follow the selection state. Setting IsSelected also notifies StrokeHex and FillHex, so a bound
 * view switches from a grey border and white fill to the option's Color and Tint.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace Galnovex.Mobile.Shared.Models;

public sealed partial class MobileVisualChoice : ObservableObject
{
    public required string Key { get; init; }

    public required string Name { get; init; }

    public string? Hint { get; init; }

    public required string Icon { get; init; }

    public required string Color { get; init; }

    public required string Tint { get; init; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(StrokeHex))]
    [NotifyPropertyChangedFor(nameof(FillHex))]
    private bool _isSelected;

    public string StrokeHex => IsSelected ? Color : "#E8EDF4";

    public string FillHex => IsSelected ? Tint : "#FFFFFF";
}
