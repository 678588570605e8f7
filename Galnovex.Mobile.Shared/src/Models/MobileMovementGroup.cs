/*
 * Titled group that holds a list of movement items.
 */
namespace Galnovex.Mobile.Shared.Models;

public sealed class MobileMovementGroup
{
    public required string Title { get; init; }

    public required IReadOnlyList<MobileMovementItem> Items { get; init; }
}
