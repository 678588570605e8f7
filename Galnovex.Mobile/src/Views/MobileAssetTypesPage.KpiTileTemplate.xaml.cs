/*
 * Builds, in code, the visual tree for one KPI tile: a rounded 40x40 icon badge in an auto-width
 * column beside a stack of caption, bold value and wrapping hint. Each visible part is bound by
 * property name (IconBackground, Icon, IconTint, Label, Value, Hint) to the binding context, so
 * one tree shape serves any item. The tile style, text colors and the hex converter are looked up
 * by key in application resources.
 */
using Galnovex.Mobile.Controls;
using Microsoft.Maui.Controls.Shapes;

namespace Galnovex.Mobile.Views;

public partial class MobileAssetTypesPage : ContentPage
{
    private sealed partial class MobileAssetTypeTile
    {
        /// <summary>
        /// Each call builds and returns a new, separate tree; nothing is cached or shared between
        /// tiles.
        /// </summary>
        internal object LoadDataTemplate()
        {
            var tile = new Border
            {
                Style = FindResource("MobileSummaryTile") as Style,
                Padding = new Thickness(12)
            };

            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection(
                    new ColumnDefinition(GridLength.Auto),
                    new ColumnDefinition(GridLength.Star)),
                ColumnSpacing = 12
            };

            // Looked up once and used by both color bindings; if the key is absent the bindings
            // get a null converter.
            var hexToColor = FindResource("HexToColor") as IValueConverter;

            var iconBadge = new Border
            {
                WidthRequest = 40,
                HeightRequest = 40,
                StrokeThickness = 0,
                StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(12) },
                VerticalOptions = LayoutOptions.Center
            };
            iconBadge.SetBinding(VisualElement.BackgroundColorProperty, new Binding("IconBackground", converter: hexToColor));

            var icon = new MobileLucideIcon
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            icon.SetBinding(MobileLucideIcon.IconProperty, new Binding("Icon"));
            // Fixed rather than bound, so every icon is 18 units inside the 40-unit badge, leaving
            // 11 units on each side.
            icon.SetValue(MobileLucideIcon.SizeProperty, 18d);
            icon.SetBinding(MobileLucideIcon.ColorProperty, new Binding("IconTint", converter: hexToColor));

            iconBadge.Content = icon;
            grid.Children.Add(iconBadge);

            var texts = new VerticalStackLayout
            {
                Spacing = 2,
                VerticalOptions = LayoutOptions.Center
            };
            // Column 1 is the Star column, so the texts take the width left after the badge, which
            // stays in column 0.
            Grid.SetColumn(texts, 1);

            var caption = new Label
            {
                FontSize = 12,
                TextColor = FindResource("InkMuted") as Color
            };
            caption.SetBinding(Label.TextProperty, new Binding("Label"));
            texts.Children.Add(caption);

            var value = new Label
            {
                FontSize = 22,
                FontAttributes = FontAttributes.Bold,
                TextColor = FindResource("Ink") as Color
            };
            value.SetBinding(Label.TextProperty, new Binding("Value"));
            texts.Children.Add(value);

            // WordWrap lets a long hint span several lines, making the tile taller.
            var hint = new Label
            {
                FontSize = 11,
                TextColor = FindResource("Gray500") as Color,
                LineBreakMode = LineBreakMode.WordWrap
            };
            hint.SetBinding(Label.TextProperty, new Binding("Hint"));
            texts.Children.Add(hint);

            grid.Children.Add(texts);
            tile.Content = grid;
            return tile;
        }

        /// <summary>
        /// Returns null when there is no current application or the key is missing; the `as` casts
        /// at call sites also give null for a resource of the wrong type.
        /// </summary>
        private static object? FindResource(string key) =>
            Microsoft.Maui.Controls.Application.Current?.Resources.TryGetValue(key, out var resource) == true
                ? resource
                : null;
    }
}
