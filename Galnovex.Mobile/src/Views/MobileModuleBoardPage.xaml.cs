/*
 * Handles the catalog create click by opening the setup catalog form for the view model's module
 * key, passing null as the second argument.
 */
using System;
using Galnovex.Mobile.Navigation;
using Galnovex.Mobile.Shared.ViewModels;
using Microsoft.Maui.Controls;

namespace Galnovex.Mobile.Views;

public partial class MobileModuleBoardPage : ContentPage
{
    private async void OnCatalogCreateClicked(object? sender, EventArgs e)
    {
        // ConfigureAwait(true) resumes on the captured UI context, so any code added after this
        // await can still touch page controls.
        await MobileNavigator
            .GoToSetupCatalogFormAsync(_viewModel.ModuleKey, null)
            .ConfigureAwait(true);
    }
}
