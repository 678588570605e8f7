/*
 * Highlights one of two tabs on the account page from a "tab" navigation query value, recoloring
 * both tabs' backgrounds, borders and label text so that only one looks selected.
 */
using Galnovex.Mobile.ViewModels;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace Galnovex.Mobile.Views;

[QueryProperty(nameof(TabText), "tab")]
public partial class MobileAccountPage : ContentPage
{
    static readonly Color InactiveBorder = Color.FromArgb("#6e7885");
    static readonly Color ActiveBackground = Color.FromArgb("#2f0f75");
    static readonly Color ActiveText = Color.FromArgb("#ffffff");
    static readonly Color InactiveBackground = Colors.Transparent;
    static readonly Color InactiveText = Color.FromArgb("#5f5f62");

    /// <summary>
    /// Write-only, so the page never reads the tab back; each incoming "tab" query value restyles
    /// the tabs immediately through SwitchTab.
    /// </summary>
    public string TabText
    {
        set => SwitchTab(value);
    }

    void SwitchTab(string value)
    {
        // The match is exact and case-sensitive, so any other value, including null, selects the
        // Inventory tab.
        if (value == "Resources")
        {
            ResourcesTab.BackgroundColor = ActiveBackground;
            ResourcesLabel.TextColor = ActiveText;
            // The active stroke uses the background color, so the selected tab shows no separate
            // border.
            ResourcesTab.Stroke = ActiveBackground;

            InventoryTab.BackgroundColor = InactiveBackground;
            InventoryLabel.TextColor = InactiveText;
            InventoryTab.Stroke = InactiveBorder;
        }
        else
        {
            InventoryTab.BackgroundColor = ActiveBackground;
            InventoryLabel.TextColor = ActiveText;
            InventoryTab.Stroke = ActiveBackground;

            ResourcesTab.BackgroundColor = InactiveBackground;
            ResourcesLabel.TextColor = InactiveText;
            ResourcesTab.Stroke = InactiveBorder;
        }
    }

    private sealed partial class AccountBlockTemplate
    {
        public AccountBlockTemplate()
        {
        }
    }
}
