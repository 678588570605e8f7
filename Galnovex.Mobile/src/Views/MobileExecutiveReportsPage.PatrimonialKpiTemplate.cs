/*
 * Builds in code the card shown for one item in a flex layout: a header row with an icon tile and
 * a caption, then a bold value, then an optional hint. Every text and most colors come from
 * bindings to the item's properties. Hex color strings are turned into colors by a converter
 * looked up by key. FindResource resolves each key from the resource dictionaries of the elements
 * in parentValues, in order, then from the application's resources, and returns null when no
 * dictionary holds the key.
 */
using Galnovex.Mobile.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Layouts;

namespace Galnovex.Mobile.Views;

public partial class MobileExecutiveReportsPage
{
    private sealed partial class PatrimonialKpiTemplate
    {
        internal object LoadDataTemplate()
        {
            // Because `as` is used, a missing key or a resource that is not a converter leaves
            // these null. The bindings below then pass values through unconverted.
            var hexToColor = FindResource("HexToColor") as IValueConverter;
            var stringHasValue = FindResource("StringHasValue") as IValueConverter;

            var card = new Border
            {
                Style = FindResource("MobileCard") as Style,
                Padding = new Thickness(12),
                Margin = new Thickness(0, 0, 0, 8),
                MinimumHeightRequest = 112,
                StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(16) }
            };
            // A relative basis of 0.48 gives each card 48% of the container's main axis, so two
            // cards share a row when the container wraps.
            FlexLayout.SetBasis(card, new FlexBasis(0.48f, true));

            var content = new VerticalStackLayout { Spacing = 5 };

            var header = new HorizontalStackLayout { Spacing = 8 };

            var iconTile = new Border
            {
                WidthRequest = 30,
                HeightRequest = 30,
                StrokeThickness = 0,
                StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(9) },
                VerticalOptions = LayoutOptions.Center
            };
            // IconBackground and the other color properties are expected as hex strings for the
            // converter.
            iconTile.SetBinding(VisualElement.BackgroundColorProperty, new Binding("IconBackground", converter: hexToColor));

            var icon = new MobileLucideIcon
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            icon.SetBinding(MobileLucideIcon.IconProperty, new Binding("Icon"));
            // The size is set directly rather than bound, so every card's icon is 14 units inside
            // its 30 by 30 tile.
            icon.SetValue(MobileLucideIcon.SizeProperty, 14d);
            icon.SetBinding(MobileLucideIcon.ColorProperty, new Binding("IconTint", converter: hexToColor));
            iconTile.Content = icon;
            header.Children.Add(iconTile);

            var caption = new Label
            {
                FontSize = 12,
                VerticalOptions = LayoutOptions.Center,
                LineBreakMode = LineBreakMode.WordWrap
            };
            caption.SetBinding(Label.TextProperty, new Binding("Label"));
            // If the key is not found, FindResource returns null and null is set as the text
            // color.
            caption.SetValue(Label.TextColorProperty, FindResource("InkMuted"));
            header.Children.Add(caption);

            content.Children.Add(header);

            // Long values end with an ellipsis after two lines instead of stretching the card.
            var value = new Label
            {
                FontSize = 17,
                FontAttributes = FontAttributes.Bold,
                LineBreakMode = LineBreakMode.TailTruncation,
                MaxLines = 2
            };
            value.SetBinding(Label.TextProperty, new Binding("Value"));
            value.SetBinding(Label.TextColorProperty, new Binding("ValueColor", converter: hexToColor));
            content.Children.Add(value);

            var hint = new Label
            {
                FontSize = 11,
                LineBreakMode = LineBreakMode.WordWrap
            };
            hint.SetBinding(Label.TextProperty, new Binding("Hint"));
            hint.SetBinding(Label.TextColorProperty, new Binding("HintColor", converter: hexToColor));
            // The same Hint property feeds both the text and the visibility, so the line collapses
            // whenever the converter reports no value.
            hint.SetBinding(VisualElement.IsVisibleProperty, new Binding("Hint", converter: stringHasValue));
            content.Children.Add(hint);

            card.Content = content;
            return card;
        }

        private object? FindResource(string key)
        {
            // The first element in parentValues that holds the key wins. Entries that are not
            // VisualElements are skipped.
            foreach (var parent in parentValues)
            {
                if (parent is VisualElement provider
                    && provider.Resources.TryGetValue(key, out var resource))
                {
                    return resource;
                }
            }

            // The application's resources are consulted only after every element has been checked.
            if (Microsoft.Maui.Controls.Application.Current is { } application
                && application.Resources.TryGetValue(key, out var applicationResource))
            {
                return applicationResource;
            }

            return null;
        }
    }
}
