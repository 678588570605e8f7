/*
 * Resolves its view model from the app's service provider, turns a "vaultId" navigation query
 * value into a load request, and waits for any pending save when the page goes away. A nested
 * factory builds round color swatches bound to each item, and each tap sends that item to the
 * page-level SelectColorCommand.
 */
using Microsoft.Extensions.DependencyInjection;
using Galnovex.Mobile.ViewModels;
using Galnovex.Mobile.Views;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;

namespace Galnovex.Mobile.Views;

[QueryProperty(nameof(VaultIdText), "vaultId")]
public partial class MobileVaultFormPage : ContentPage
{
    public MobileVaultFormPage()
    {
        InitializeComponent();
        // GetRequiredService throws if the view model is not registered.
        BindingContext = MauiProgram.Services.GetRequiredService<MobileVaultFormViewModel>();
    }

    private MobileVaultFormViewModel ViewModel => (MobileVaultFormViewModel)BindingContext;

    public string? VaultIdText
    {
        // A null value becomes an empty string before unescaping, and the load task is discarded,
        // so the setter returns before loading finishes.
        set => _ = ViewModel.LoadVaultIdAsync(Uri.UnescapeDataString(value ?? string.Empty));
    }

    /// <summary>
    /// Because the method is async void, navigation does not wait for this flush to complete.
    /// </summary>
    protected override async void OnDisappearing()
    {
        base.OnDisappearing();
        await ViewModel.FlushPendingSaveAsync();
    }

    private sealed class SwatchTemplateFactory
    {
        private readonly MobileVaultFormPage _page;

        public SwatchTemplateFactory(MobileVaultFormPage page)
        {
            _page = page;
        }

        internal object LoadDataTemplate()
        {
            var swatch = new Border();

            swatch.SetBinding(Border.StrokeProperty, new Binding("StrokeHex", converter: FindConverter("HexToColor")));
            swatch.StrokeThickness = 2d;
            swatch.SetBinding(VisualElement.BackgroundColorProperty, new Binding("Color", converter: FindConverter("HexToColor")));
            swatch.WidthRequest = 36d;
            swatch.HeightRequest = 36d;
            swatch.HorizontalOptions = LayoutOptions.Center;
            // A radius of 18 is half the 36 width and height, which makes the swatch a circle.
            swatch.StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(18d, 18d, 18d, 18d) };

            var tap = new TapGestureRecognizer();
            // The binding source is the element named "Root", so the command comes from the page's
            // view model rather than the swatch item.
            tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.SelectColorCommand", source: _page.FindByName("Root")));
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            swatch.GestureRecognizers.Add(tap);

            return swatch;
        }

        /// <summary>
        /// Page resources are checked before application resources; a missing key or a
        /// non-converter value yields null.
        /// </summary>
        private IValueConverter? FindConverter(string key)
        {
            if (_page.Resources.TryGetValue(key, out var value))
            {
                return value as IValueConverter;
            }

            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
            {
                return value as IValueConverter;
            }

            return null;
        }
    }
}
