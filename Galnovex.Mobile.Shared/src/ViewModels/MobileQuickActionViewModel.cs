/*
 * Builds the Register tab's tiles once, as a single section that turns each registry quick action
 * into an option, using an empty subtitle or the route's Lucide icon when the action lacks its
 * own.
 */
using Galnovex.Application.Localization;
using Galnovex.Mobile.Shared.Navigation;

namespace Galnovex.Mobile.Shared.ViewModels;

/// <summary>One tile of the Register tab; Route is a desktop route, or "__voice-quick-entry".</summary>
public sealed class MobileQuickActionOption
{
    public required string Title { get; init; }
    public string Subtitle { get; init; } = "";
    public required string LucideIcon { get; init; }
    /// <summary>
    /// Sections never sets this, so every Register tile gets this accent.
    /// </summary>
    public string AccentHex { get; init; } = "#159A91";
    public required string Route { get; init; }
}

/// <summary>A titled group of Register tiles.</summary>
public sealed class MobileQuickActionSection
{
    public required string Title { get; init; }
    public required IReadOnlyList<MobileQuickActionOption> Items { get; init; }
}

/// <summary>The Register tab: the registry's quick actions.</summary>
public sealed class MobileQuickActionViewModel : MobileViewModelBase
{
    /// <summary>
    /// The initializer runs once per view model, so titles and tiles keep the locale text read at
    /// construction.
    /// </summary>
    public IReadOnlyList<MobileQuickActionSection> Sections { get; } =
    [
        new MobileQuickActionSection
        {
            Title = GalnovexLocale.T("mobile.register.actions", "ACCIONES"),
            Items = MobileModuleRegistry.QuickActions().Select(m => new MobileQuickActionOption
            {
                Title = m.Title,
                Subtitle = m.Subtitle ?? "",
                LucideIcon = m.LucideIcon ?? MobileModuleRegistry.LucideFor(m.DesktopRoute),
                Route = m.DesktopRoute,
            }).ToList(),
        },
    ];
}
