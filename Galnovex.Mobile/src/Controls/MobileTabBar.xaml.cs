/*
 * Shows a bottom bar of five tap targets, where each tap maps to an index from 0 to 4. The tap
 * stores that index in the two-way bindable SelectedIndex and raises TabSelected. Any change to
 * SelectedIndex, whether from a tap or a binding, repaints the four icon-and-label tabs and the
 * center plus button with colors looked up from application resources. Label text is set by
 * ApplyLocalizedStrings, which is registered with MauiUiLocalizer.Bind.
 */
using System;
using Galnovex.Application.Localization.UiStrings;
using Galnovex.Mobile.Shared.Localization;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace Galnovex.Mobile.Controls;

/// <summary>
/// Bottom tab bar for the mobile shell.
/// </summary>
public partial class MobileTabBar : ContentView
{
    /// <summary>
    /// Two-way, so a tap writes the index back to the bound source; the default 0 means Home starts
    /// selected.
    /// </summary>
    public static readonly BindableProperty SelectedIndexProperty =
        BindableProperty.Create(
            nameof(SelectedIndex),
            typeof(int),
            typeof(MobileTabBar),
            defaultValue: 0,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: OnSelectedIndexChanged);

    public event EventHandler<int>? TabSelected;

    public int SelectedIndex
    {
        get => (int)GetValue(SelectedIndexProperty);
        set => SetValue(SelectedIndexProperty, value);
    }

    public MobileTabBar()
    {
        InitializeComponent();

        VerticalOptions = LayoutOptions.End;
        HorizontalOptions = LayoutOptions.Fill;
        HeightRequest = 92;

        MauiUiLocalizer.Bind(this, ApplyLocalizedStrings);

        // Needed for the first paint, because propertyChanged does not fire while SelectedIndex
        // still holds its default value.
        Loaded += (_, _) => ApplySelection();
    }

    private void ApplyLocalizedStrings()
    {
        MauiUiLocalizer.SetText(HomeLabel, MobileShellUiStrings.TabHome);
        MauiUiLocalizer.SetText(MovementsLabel, MobileShellUiStrings.TabMovements);
        MauiUiLocalizer.SetText(FundsLabel, MobileShellUiStrings.TabFunds);
        MauiUiLocalizer.SetText(MoreLabel, MobileShellUiStrings.TabMore);
    }

    private static void OnSelectedIndexChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is MobileTabBar tabBar)
        {
            tabBar.ApplySelection();
        }
    }

    private void OnHomeTapped(object? sender, TappedEventArgs e) => Select(0);

    private void OnMovementsTapped(object? sender, TappedEventArgs e) => Select(1);

    private void OnPlusTapped(object? sender, TappedEventArgs e) => Select(2);

    private void OnFundsTapped(object? sender, TappedEventArgs e) => Select(3);

    private void OnMoreTapped(object? sender, TappedEventArgs e) => Select(4);

    /// <summary>
    /// TabSelected fires on every tap, so tapping the current tab again still notifies listeners
    /// even though SelectedIndex is unchanged.
    /// </summary>
    private void Select(int index)
    {
        if (SelectedIndex != index)
        {
            SelectedIndex = index;
        }

        TabSelected?.Invoke(this, index);
    }

    /// <summary>
    /// Index 2 has no icon or label; it is shown only by the plus button's background. For example,
    /// SelectedIndex 3 highlights Funds and leaves the plus button GreenPrimary, while an index
    /// outside 0–4 highlights nothing.
    /// </summary>
    private void ApplySelection()
    {
        Paint(HomeIcon, HomeLabel, SelectedIndex == 0);
        Paint(MovementsIcon, MovementsLabel, SelectedIndex == 1);
        Paint(FundsIcon, FundsLabel, SelectedIndex == 3);
        Paint(MoreIcon, MoreLabel, SelectedIndex == 4);

        PlusButton.BackgroundColor = SelectedIndex == 2
            ? (Color)Microsoft.Maui.Controls.Application.Current!.Resources["GreenDeep"]
            : (Color)Microsoft.Maui.Controls.Application.Current!.Resources["GreenPrimary"];
    }

    /// <summary>
    /// A selected tab gets full opacity, GreenPrimary and bold text; otherwise it gets opacity
    /// 0.55, Gray500 and regular weight.
    /// </summary>
    private static void Paint(Image icon, Label label, bool selected)
    {
        var green = (Color)Microsoft.Maui.Controls.Application.Current!.Resources["GreenPrimary"];
        var muted = (Color)Microsoft.Maui.Controls.Application.Current!.Resources["Gray500"];

        icon.Opacity = selected ? 1 : 0.55;
        label.TextColor = selected ? green : muted;
        label.FontAttributes = selected ? FontAttributes.Bold : FontAttributes.None;
    }
}
