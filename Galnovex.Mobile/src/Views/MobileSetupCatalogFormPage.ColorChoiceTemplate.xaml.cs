/*
 * Builds in code the item view for one color choice: a round swatch whose fill and outline come
 * from the item's hex strings, and which sends the item itself to the page's color-selection
 * command when tapped.
 */
using Microsoft.Maui.Controls.Shapes;

namespace Galnovex.Mobile.Views;

public partial class MobileSetupCatalogFormPage : ContentPage
{
    private sealed partial class ColorChoiceTemplate
    {
        internal object LoadDataTemplate()
        {
            // The application resources must hold a "HexToColor" entry that is an IValueConverter.
            var hexToColor = (IValueConverter)Microsoft.Maui.Controls.Application.Current!.Resources["HexToColor"];

            var swatch = new Border();
            swatch.SetBinding(Border.StrokeProperty, new Binding("StrokeHex", converter: hexToColor));
            swatch.StrokeThickness = 2;
            swatch.SetBinding(VisualElement.BackgroundColorProperty, new Binding("Color", converter: hexToColor));
            swatch.WidthRequest = 36;
            swatch.HeightRequest = 36;
            swatch.HorizontalOptions = LayoutOptions.Center;
            // A radius of 18 is half of the 36-unit size, so the swatch is drawn as a circle.
            swatch.StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(18) };

            var tap = new TapGestureRecognizer();
            // The swatch's binding context is the color item, so the command is reached by going
            // up to the page and reading its BindingContext.
            tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(
                "BindingContext.SelectColorCommand",
                source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestor, typeof(MobileSetupCatalogFormPage))));
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            swatch.GestureRecognizers.Add(tap);

            return swatch;
        }
    }
}
