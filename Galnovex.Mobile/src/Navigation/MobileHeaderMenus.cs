/*
 * Builds the app's three header menus as lists of MobileMenuActionItem, each pairing a label and a
 * Lucide icon name with an async action. Drawer and account entries come from GalnovexNavCatalog,
 * and notification entries come from the home view model's alerts, with fixed entries used when
 * there are none. When a drawer item runs, ids that match a tab switch tabs through
 * MobileNavigator, and every other id opens a desktop route. The logout entry asks for
 * confirmation, runs LogoutUser from MauiProgram.Services and then shows the auth screen through
 * MobileSessionHost.
 */
using Galnovex.Application.Abstractions;
using Galnovex.Application.Navigation;
using Galnovex.Application.UseCases;
using Galnovex.Mobile.Shared.Models;
using Galnovex.Mobile.Shared.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;

namespace Galnovex.Mobile.Navigation;

public static class MobileHeaderMenus
{
    /// <summary>
    /// Each drawer catalog entry becomes one item, and the lambda captures that entry. Its Id is
    /// routed by NavigateDrawerAsync only when the item runs.
    /// </summary>
    public static IReadOnlyList<MobileMenuActionItem> BuildNavigationItems()
    {
        return GalnovexNavCatalog.MobileDrawer
            .Select(e => new MobileMenuActionItem
            {
                Label = e.Title,
                LucideIcon = e.LucideIcon,
                ExecuteAsync = () => NavigateDrawerAsync(e.Id),
            })
            .ToList();
    }

    /// <summary>
    /// Account catalog entries go straight to desktop routes by Id. A logout entry is always
    /// appended last, so the list has one more item than the catalog.
    /// </summary>
    public static IReadOnlyList<MobileMenuActionItem> BuildProfileItems()
    {
        return GalnovexNavCatalog.AccountMenu
            .Select(e => new MobileMenuActionItem
            {
                Label = e.Title,
                LucideIcon = e.LucideIcon,
                ExecuteAsync = () => MobileNavigator.GoToDesktopRouteAsync(e.Id),
            })
            .Append(new MobileMenuActionItem
            {
                Label = "Cerrar sesión",
                LucideIcon = "log-out",
                ExecuteAsync = ConfirmLogoutAsync,
            })
            .ToList();
    }

    /// <summary>
    /// With alerts, the menu shows at most the first four, followed by the diagnosis and CEO
    /// entries, so it never has more than six items. For example, seven alerts give four bell items
    /// plus two. If there are no alerts, or HasAlerts is true but the list is empty, three fixed
    /// entries are returned instead, and these add backups.
    /// </summary>
    public static IReadOnlyList<MobileMenuActionItem> BuildNotificationItems(MobileHomeViewModel viewModel)
    {
        if (viewModel.HasAlerts && viewModel.Alerts.Count > 0)
        {
            return viewModel.Alerts
                .Take(4)
                .Select(a => new MobileMenuActionItem
                {
                    Label = a.Title,
                    LucideIcon = "bell",
                    ExecuteAsync = () => NavigateAlertAsync(a),
                })
                .Concat(
                    [
                        new MobileMenuActionItem
                        {
                            Label = "Ver diagnóstico completo",
                            LucideIcon = "activity",
                            ExecuteAsync = () => MobileNavigator.GoToDesktopRouteAsync("diagnosis"),
                        },
                        new MobileMenuActionItem
                        {
                            Label = "Consultar al CEO",
                            LucideIcon = "sparkles",
                            ExecuteAsync = () => MobileNavigator.GoToDesktopRouteAsync("ceo"),
                        },
                    ])
                .ToList();
        }

        return
        [
            new MobileMenuActionItem
            {
                Label = "Ver diagnóstico financiero",
                LucideIcon = "activity",
                ExecuteAsync = () => MobileNavigator.GoToDesktopRouteAsync("diagnosis"),
            },
            new MobileMenuActionItem
            {
                Label = "Consultar al CEO",
                LucideIcon = "sparkles",
                ExecuteAsync = () => MobileNavigator.GoToDesktopRouteAsync("ceo"),
            },
            new MobileMenuActionItem
            {
                Label = "Backup y sincronización",
                LucideIcon = "shield",
                ExecuteAsync = () => MobileNavigator.GoToDesktopRouteAsync("backups"),
            },
        ];
    }

    /// <summary>
    /// Ids are compared case-insensitively against four tab ids. For example, "Movements" switches
    /// to tab 1 and "more" switches to tab 4, and tab 2 is never chosen here. Any other id,
    /// including unknown ones, opens the desktop route with the same name.
    /// </summary>
    private static Task NavigateDrawerAsync(string id)
    {
        if (string.Equals(id, "more", StringComparison.OrdinalIgnoreCase))
        {
            return SwitchTabAsync(4);
        }

        if (string.Equals(id, "dashboard", StringComparison.OrdinalIgnoreCase))
        {
            return SwitchTabAsync(0);
        }

        if (string.Equals(id, "movements", StringComparison.OrdinalIgnoreCase))
        {
            return SwitchTabAsync(1);
        }

        if (string.Equals(id, "funds", StringComparison.OrdinalIgnoreCase))
        {
            return SwitchTabAsync(3);
        }

        return MobileNavigator.GoToDesktopRouteAsync(id);
    }

    private static Task SwitchTabAsync(int tabId)
    {
        return MobileNavigator.SwitchToTabAsync(tabId);
    }

    /// <summary>
    /// Severity is compared case-sensitively to "error", while the title check ignores case. Either
    /// match opens diagnosis, and every other alert opens the CEO route.
    /// </summary>
    private static Task NavigateAlertAsync(MobileAlertItem alert)
    {
        if (alert.Severity == "error" || alert.Title.Contains("Diagnóstico", StringComparison.OrdinalIgnoreCase))
        {
            return MobileNavigator.GoToDesktopRouteAsync("diagnosis");
        }

        return MobileNavigator.GoToDesktopRouteAsync("ceo");
    }

    /// <summary>
    /// Returns without doing anything when no Shell is current or the user picks Cancel.
    /// ConfigureAwait(true) keeps the continuations on the captured UI context, both for the dialog
    /// result and for the auth screen switch.
    /// </summary>
    private static async Task ConfirmLogoutAsync()
    {
        var page = Shell.Current;
        if (page is null)
        {
            return;
        }

        var confirm = await page.DisplayAlert(
                "Cerrar sesión actual",
                "¿Deseas cerrar la sesión en este dispositivo? Los datos locales permanecen.",
                "Cerrar sesión",
                "Cancelar")
            .ConfigureAwait(true);

        if (!confirm)
        {
            return;
        }

        try
        {
            // Services are resolved from the static provider at call time, so MauiProgram.Services
            // must already be built when logout runs.
            var logout = MauiProgram.Services.GetRequiredService<LogoutUser>();
            await logout.ExecuteAsync().ConfigureAwait(true);
        }
        catch
        {
            // Continúa cerrando UI
        }

        // Reached whether LogoutUser succeeded or threw, so confirming always leads on to the auth
        // screen.
        var mobileSession = MauiProgram.Services.GetRequiredService<MobileSessionHost>();
        await mobileSession.ShowAuthAsync().ConfigureAwait(true);
    }
}
