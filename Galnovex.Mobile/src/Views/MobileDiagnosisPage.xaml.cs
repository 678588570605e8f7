/*
 * Code-behind that hands page appearance and two tap events to a MobileDiagnosisViewModel read
 * from BindingContext; each handler does nothing when the context is null or another type.
 */
using Galnovex.Mobile.Shared.ViewModels;

namespace Galnovex.Mobile.Views;

public partial class MobileDiagnosisPage : ContentPage
{
    public MobileDiagnosisPage()
    {
        InitializeComponent();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        if (BindingContext is MobileDiagnosisViewModel vm)
        {
            // Started without awaiting, so OnAppearing returns before initialization finishes; it
            // runs again on every appearance.
            _ = vm.InitializeAsync();
        }
    }

    /// <summary>
    /// Async void matches the tap event signature; the export handler below follows the same
    /// pattern.
    /// </summary>
    private async void OnRecalculateClicked(object? sender, TappedEventArgs e)
    {
        if (BindingContext is MobileDiagnosisViewModel vm)
        {
            await vm.RecalculateAnalysisAsync();
        }
    }

    private async void OnExportClicked(object? sender, TappedEventArgs e)
    {
        if (BindingContext is MobileDiagnosisViewModel vm)
        {
            await vm.ExportActionAsync();
        }
    }
}
