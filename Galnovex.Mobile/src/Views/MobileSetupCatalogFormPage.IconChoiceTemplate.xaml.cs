/*
 * Builds in code the tile for one icon choice: a rounded border holding a bound icon, with stroke
 * and background set from the item's hex strings through an application converter, and a tap that
 * sends the item to the page's SelectIconCommand.
 */
global using Microsoft.Maui.Controls;
global using Microsoft.Maui.Controls.Xaml;
using Galnovex.Mobile.Controls;
using Microsoft.Maui;
using Microsoft.Maui.Controls.Shapes;

namespace Galnovex.Mobile.Views;

[QueryProperty(nameof(CatalogKey), "key")]
[QueryProperty(nameof(ItemIdText), "id")]
public partial class MobileSetupCatalogFormPage : ContentPage
{
    private sealed partial class IconChoiceTemplate
    {
        internal object LoadDataTemplate()
        {
            // "as" yields null when the resource is missing or is not a converter.
            var hexToColor = FindResource("HexToColor") as IValueConverter;

            var icon = new MobileLucideIcon();
            icon.SetBinding(MobileLucideIcon.IconProperty, new Binding("Icon"));
            icon.SetValue(MobileLucideIcon.SizeProperty, 20d);
            icon.SetValue(MobileLucideIcon.ColorProperty, FindResource("GalnovexBrand"));
            icon.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Center);
            icon.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);

            var border = new Border
            {
                StrokeThickness = 1.5,
                Padding = new Thickness(10),
                HeightRequest = 52,
                StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(12) }
            };
            border.SetBinding(Border.StrokeProperty, new Binding("StrokeHex", converter: hexToColor));
            border.SetBinding(VisualElement.BackgroundColorProperty, new Binding("Tint", converter: hexToColor));

            var tap = new TapGestureRecognizer();
            // The command sits on the page's binding context rather than on the item, so the
            // binding walks up to the enclosing MobileSetupCatalogFormPage.
            tap.SetBinding(
                TapGestureRecognizer.CommandProperty,
                new Binding(
                    "BindingContext.SelectIconCommand",
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestor, typeof(MobileSetupCatalogFormPage))));
            // "." passes the whole item, telling the command which icon was tapped.
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            border.GestureRecognizers.Add(tap);

            border.Content = icon;
            return border;
        }

        private static object FindResource(string key)
        {
            // Only application resources are searched; a missing key or no current application
            // gives null.
            if (Microsoft.Maui.Controls.Application.Current?.Resources is { } resources && resources.TryGetValue(key, out var value))
                return value;
            return null;
        }
    }
}
