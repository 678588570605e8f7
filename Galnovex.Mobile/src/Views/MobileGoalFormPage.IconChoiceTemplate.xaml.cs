/*
 * Builds in code the tile for one icon choice: a rounded border whose stroke and background come
 * from the item's StrokeHex and Tint through a hex-to-colour converter, holding an icon bound to
 * the item's Icon. Tapping the tile sends the item to SelectIconCommand. Resources are found
 * through LookupResource, which checks the page before the application.
 */
using Galnovex.Mobile.Controls;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;

namespace Galnovex.Mobile.Views;

[QueryProperty(nameof(GoalIdText), "goalId")]
public partial class MobileGoalFormPage : ContentPage
{
    private object LoadIconOptionTemplate()
    {
        // If the key is found nowhere, the cast yields null and the colour bindings run without
        // conversion.
        var hexToColor = (IValueConverter)LookupResource("HexToColor");

        var tapRecognizer = new TapGestureRecognizer();
        // The source is Root, so the path resolves against Root's BindingContext and not the
        // tile's own context, which is the item.
        tapRecognizer.SetBinding(TapGestureRecognizer.CommandProperty,
            new Binding("BindingContext.SelectIconCommand", source: Root));
        // "." passes the whole bound item as the parameter.
        tapRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));

        var icon = new MobileLucideIcon();
        icon.SetBinding(MobileLucideIcon.IconProperty, new Binding("Icon"));
        icon.SetValue(MobileLucideIcon.SizeProperty, 20.0);
        icon.SetValue(MobileLucideIcon.ColorProperty, LookupResource("GalnovexBrand"));
        icon.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Center);
        icon.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);

        var border = new Border();
        border.SetBinding(Border.StrokeProperty, new Binding("StrokeHex", converter: hexToColor));
        border.SetValue(Border.StrokeThicknessProperty, 1.5);
        border.SetBinding(VisualElement.BackgroundColorProperty, new Binding("Tint", converter: hexToColor));
        border.SetValue(Border.PaddingProperty, new Microsoft.Maui.Thickness(10.0));
        border.SetValue(VisualElement.HeightRequestProperty, 52.0);
        border.SetValue(Border.StrokeShapeProperty, new RoundRectangle
        {
            CornerRadius = new Microsoft.Maui.CornerRadius(12.0, 12.0, 12.0, 12.0)
        });
        border.GestureRecognizers.Add(tapRecognizer);
        border.SetValue(Border.ContentProperty, icon);
        return border;
    }

    private object LookupResource(string key)
    {
        if (Resources.TryGetValue(key, out var value))
        {
            return value;
        }

        // Application.Current is null-checked so a missing application falls through to null.
        if (Microsoft.Maui.Controls.Application.Current != null && Microsoft.Maui.Controls.Application.Current.Resources.TryGetValue(key, out value))
        {
            return value;
        }

        return null;
    }
}
