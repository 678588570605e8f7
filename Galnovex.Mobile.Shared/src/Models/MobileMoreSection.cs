/*
 * Titled More-menu group with an icon, an accent colour and its menu entries.
 */
namespace Galnovex.Mobile.Shared.Models;

public sealed class MobileMoreSection
{
    public required string Title { get; init; }

    public required string LucideIcon { get; init; }

    public required string AccentHex { get; init; }

    public required IReadOnlyList<MobileMoreMenuItem> Items { get; init; }
}
