/*
 * Builds the More tab's menu once, when the view model is constructed, by grouping the registry's
 * More menu entries into titled sections of tappable items.
 */
using Galnovex.Mobile.Shared.Models;
using Galnovex.Mobile.Shared.Navigation;

namespace Galnovex.Mobile.Shared.ViewModels;

/// <summary>The More tab: the registry's More menu, grouped by section.</summary>
public sealed class MobileMoreViewModel : MobileViewModelBase
{
    /// <summary>
    /// This initializer runs once per instance, so the menu never refreshes. GroupBy orders
    /// sections by where each first appears, and items keep their menu order. Every section shares
    /// one accent colour, a null subtitle becomes empty, and a missing icon falls back to the
    /// route's icon.
    /// </summary>
    public IReadOnlyList<MobileMoreSection> Sections { get; } = MobileModuleRegistry.MoreMenu()
        .GroupBy(m => m.Section)
        .Select(g => new MobileMoreSection
        {
            Title = g.Key,
            LucideIcon = MobileModuleRegistry.SectionLucideIcon(g.Key),
            AccentHex = "#65BA9A",
            Items = g.Select(m => new MobileMoreMenuItem
            {
                Title = m.Title,
                Subtitle = m.Subtitle ?? "",
                LucideIcon = m.LucideIcon ?? MobileModuleRegistry.LucideFor(m.DesktopRoute),
                Route = m.DesktopRoute,
                IsAvailable = MobileModuleRegistry.IsAvailable(m.DesktopRoute),
            }).ToList(),
        })
        .ToList();
}
