/*
 * Builds, in code, the view for one choice in an icon picker: a rounded card whose border and
 * background colors come from the item's hex values through a shared converter, holding a centered
 * icon. Tapping the card runs a command taken from the root element's binding context, with the
 * tapped item as its parameter. Resources are looked up on the root element first, then on the
 * application.
 */
using Galnovex.Mobile.Controls;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;

namespace Galnovex.Mobile.Views;

public partial class MobileFundFormPage : ContentPage
{
    private sealed class IconChoiceTemplate
    {
        private readonly VisualElement root;

        internal IconChoiceTemplate(VisualElement root)
        {
            this.root = root;
        }

        internal object LoadDataTemplate()
        {
            var hexToColor = FindResource("HexToColor") as IValueConverter;
            var stroke = new Binding("StrokeHex", converter: hexToColor);
            var tint = new Binding("Tint", converter: hexToColor);
            var card = new Border
            {
                StrokeThickness = 1.5,
                Padding = new Thickness(10),
                HeightRequest = 52,
                StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(12) }
            };

            card.SetBinding(Border.StrokeProperty, stroke);
            card.SetBinding(VisualElement.BackgroundColorProperty, tint);

            var tap = new TapGestureRecognizer();
            // The card's own binding context is the item, so the command is reached through root's
            // BindingContext instead.
            tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(
                "BindingContext.SelectIconCommand",
                source: root));
            // "." binds the item itself, so the command receives whichever choice was tapped.
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            card.GestureRecognizers.Add(tap);

            var icon = new MobileLucideIcon
            {
                Size = 20,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            icon.SetBinding(MobileLucideIcon.IconProperty, new Binding("Icon"));
            // The brand color is read once when the template is built, not bound, so later
            // resource changes don't reach existing icons.
            icon.SetValue(MobileLucideIcon.ColorProperty, FindResource("GalnovexBrand"));
            card.Content = icon;

            return card;
        }

        private object? FindResource(string key)
        {
            if (root.Resources.TryGetValue(key, out var value))
            {
                return value;
            }

            // If there is no current application, the comparison is false and the lookup falls
            // through to null.
            if (Microsoft.Maui.Controls.Application.Current?.Resources.TryGetValue(key, out value) == true)
            {
                return value;
            }

            return null;
        }
    }
}
