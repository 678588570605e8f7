/*
 * Shows the mirror map page: the injected view model becomes the binding context, localized
 * strings fill the title, labels and search placeholder, and tapping a navigable item opens its
 * desktop route.
 */
using Galnovex.Application.Localization.UiStrings;
using Galnovex.Mobile.Navigation;
using Galnovex.Mobile.Shared.Localization;
using Galnovex.Mobile.Shared.Models;
using Galnovex.Mobile.Shared.ViewModels;

namespace Galnovex.Mobile.Views;

public partial class MobileMirrorMapPage : ContentPage
{
    public MobileMirrorMapPage(MobileMirrorMapViewModel viewModel)
    {
        InitializeComponent();
        // Placed after InitializeComponent because the callback writes to named XAML elements,
        // which are created there.
        MauiUiLocalizer.Bind(this, ApplyLocalizedStrings);
        BindingContext = viewModel;
    }

    private void ApplyLocalizedStrings()
    {
        MauiUiLocalizer.SetTitle(this, MobileModuleUiStrings.MirrorMapTitle);
        MauiUiLocalizer.SetText(MirrorEyebrowLabel, MobileModuleUiStrings.MirrorMapEyebrow);
        MauiUiLocalizer.SetText(MirrorTitleLabel, MobileModuleUiStrings.MirrorMapTitle);
        MauiUiLocalizer.SetText(MirrorSubtitleLabel, MobileModuleUiStrings.MirrorMapSubtitle);
        MauiUiLocalizer.SetPlaceholder(SearchHost, MobileModuleUiStrings.SearchModulePlaceholder);
    }

    async void OnItemTapped(object? sender, TappedEventArgs e)
    {
        // Taps without a MobileMirrorMapItem parameter, or on items whose CanNavigate is false,
        // are ignored.
        if (e.Parameter is not MobileMirrorMapItem item || !item.CanNavigate)
        {
            return;
        }

        await MobileNavigator.GoToDesktopRouteAsync(item.DesktopRoute).ConfigureAwait(true);
    }
}
