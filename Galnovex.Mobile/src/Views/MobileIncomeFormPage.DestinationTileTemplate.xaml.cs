/*
 * Builds, entirely in code, a rounded bordered tile that stacks an item's icon, name and hint
 * vertically, with a tap that sends the item to a command on the enclosing page's binding context.
 * Each visual binding reads a property of whatever object becomes the tile's binding context, and
 * the hex-colour bindings share one converter taken from application resources. Each call returns
 * a new view tree.
 */
using Galnovex.Mobile.Controls;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;

namespace Galnovex.Mobile.Views;

public partial class MobileIncomeFormPage
{
    private sealed partial class DestinationTileTemplate
    {
        internal object LoadDataTemplate()
        {
            // The converter is looked up once and reused for the icon colour, the stroke and the
            // background bindings.
            var hexToColor = (IValueConverter)Resource("HexToColor");

            var icon = new MobileLucideIcon();
            icon.SetBinding(MobileLucideIcon.IconProperty, new Binding("Icon"));
            icon.SetValue(MobileLucideIcon.SizeProperty, 18d);
            icon.SetBinding(MobileLucideIcon.ColorProperty, new Binding("Color", converter: hexToColor));
            icon.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Center);

            var nameLabel = new Label
            {
                FontSize = 12d,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center
            };
            nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
            // The colour is read once when the tile is built, so a later change to this resource
            // does not reach tiles that already exist.
            nameLabel.SetValue(Label.TextColorProperty, Resource("Ink"));

            var hintLabel = new Label
            {
                FontSize = 10d,
                HorizontalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.WordWrap
            };
            hintLabel.SetBinding(Label.TextProperty, new Binding("Hint"));
            hintLabel.SetValue(Label.TextColorProperty, Resource("InkMuted"));

            var layout = new VerticalStackLayout
            {
                Spacing = 6d,
                HorizontalOptions = LayoutOptions.Center
            };
            layout.Children.Add(icon);
            layout.Children.Add(nameLabel);
            layout.Children.Add(hintLabel);

            var tap = new TapGestureRecognizer();
            // FindAncestor walks up to the page, then the path reads the command from the page's
            // BindingContext rather than from the item.
            tap.SetBinding(
                TapGestureRecognizer.CommandProperty,
                new Binding(
                    "BindingContext.SelectDestinationCommand",
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestor, typeof(MobileIncomeFormPage))));
            // The path "." passes the tile's own item as the command parameter.
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));

            var border = new Border
            {
                StrokeThickness = 1.5,
                Padding = new Thickness(10d, 12d),
                StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(14d, 14d, 14d, 14d) }
            };
            border.SetBinding(Border.StrokeProperty, new Binding("StrokeHex", converter: hexToColor));
            border.SetBinding(VisualElement.BackgroundColorProperty, new Binding("Tint", converter: hexToColor));
            border.GestureRecognizers.Add(tap);
            border.Content = layout;

            return border;
        }

        /// <summary>
        /// This throws if there is no current application or if the key is missing from its
        /// resource dictionary.
        /// </summary>
        static object Resource(string key) => Microsoft.Maui.Controls.Application.Current!.Resources[key];
    }
}
