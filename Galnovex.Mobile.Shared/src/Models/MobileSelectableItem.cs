/*
 * Named item with a selection flag; IsSelected is generated and raises property change
 * notification.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace Galnovex.Mobile.Shared.Models;

public sealed partial class MobileSelectableItem : ObservableObject
{
    public long Id { get; init; }

    public required string Name { get; init; }

    [ObservableProperty]
    private bool _isSelected;
}
