/*
 * Pickable entry: an id, a name and an optional subtitle.
 */
namespace Galnovex.Mobile.Shared.Models;

public sealed class MobilePickerItem
{
    public long Id { get; init; }

    public required string Name { get; init; }

    public string? Subtitle { get; init; }
}
