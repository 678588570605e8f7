/*
 * Binds the page to a vaults view model resolved from the app's service container and refreshes it
 * on each appearance while its item list is empty. Two tap handlers forward to the view model's
 * create and movements commands, running each only when CanExecute allows.
 */
using Galnovex.Mobile.Helpers;
using Galnovex.Mobile.ViewModels;
using Microsoft.Maui.Controls;

namespace Galnovex.Mobile.Views;

public partial class MobileMoneyVaultsPage : ContentPage
{
    public MobileMoneyVaultsPage()
    {
        InitializeComponent();
        BindingContext = App.Services.GetRequiredService<MobileMoneyVaultsViewModel>();
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await ApplyGalnovexAppearanceAsync();

        // Refreshing only an empty list means a page that already holds vaults keeps them when
        // shown again.
        if (BindingContext is MobileMoneyVaultsViewModel { Items.Count: 0, RefreshCommand: { } refreshCommand } && refreshCommand.CanExecute(null))
            refreshCommand.Execute(null);
    }

    private async void OnVaultCreateClicked(object? sender, TappedEventArgs e)
    {
        if (BindingContext is not MobileMoneyVaultsViewModel { CreateVaultCommand: { } command })
            return;

        // Checking CanExecute first makes a tap on a disabled command do nothing.
        if (command.CanExecute(null))
            command.Execute(null);

        await Task.CompletedTask;
    }

    private async void OnVaultMovementClicked(object? sender, TappedEventArgs e)
    {
        if (BindingContext is not MobileMoneyVaultsViewModel { OpenMovementsCommand: { } command })
            return;

        if (command.CanExecute(null))
            command.Execute(null);

        await Task.CompletedTask;
    }
}
