/*
 * Entry in the More menu, holding display text, an icon name, a route, an availability flag and a
 * default accent colour.
 */
namespace Galnovex.Mobile.Shared.Models;

public sealed class MobileMoreMenuItem
{
    public required string Title { get; init; }

    public string Subtitle { get; init; } = "";

    public required string LucideIcon { get; init; }

    public required string Route { get; init; }

    public bool IsAvailable { get; init; }

    public string AccentHex { get; init; } = "#65BA9A";
}
