/*
 * Builds, in code, the visual tree for one KPI card: a rounded card holding a header (tinted icon
 * badge plus caption), a bold value line and an optional hint line. The displayed text, the icon
 * and the bound colors come from bindings on the item's binding context, and hex color strings
 * pass through the HexToColor converter. The card style, the converters and the caption and hint
 * colors are looked up in the current application's resources each time the template is loaded,
 * through a single helper that returns null instead of throwing.
 */
using Galnovex.Mobile.Controls;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using Plugin.LocalNotification;

namespace Galnovex.Mobile.Views;

public partial class MobileBackupsPage : ContentPage
{
    private sealed partial class KpiCardTemplate
    {
        internal object LoadDataTemplate()
        {
            var card = new Border
            {
                Style = GetResource("MobileCard") as Style,
                Padding = new Thickness(12),
                Margin = new Thickness(0, 0, 0, 8),
                MinimumHeightRequest = 96,
                StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(16) }
            };
            // A relative basis of 0.48 makes the card take just under half of the flex container's
            // main axis, so two cards can share a line.
            FlexLayout.SetBasis(card, new FlexBasis(0.48f, true));

            var icon = new MobileLucideIcon
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            icon.SetBinding(MobileLucideIcon.IconProperty, new Binding("Icon"));
            // The icon size is fixed at 13 rather than bound, so every card's icon matches inside
            // the 28-unit badge.
            icon.SetValue(MobileLucideIcon.SizeProperty, 13d);
            icon.SetBinding(MobileLucideIcon.ColorProperty,
                new Binding("IconTint", converter: GetResource("HexToColor") as IValueConverter));

            var iconBadge = new Border
            {
                WidthRequest = 28,
                HeightRequest = 28,
                StrokeThickness = 0,
                StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(9) },
                VerticalOptions = LayoutOptions.Center,
                Content = icon
            };
            iconBadge.SetBinding(VisualElement.BackgroundColorProperty,
                new Binding("IconBackground", converter: GetResource("HexToColor") as IValueConverter));

            var captionLabel = new Label
            {
                FontSize = 12,
                VerticalOptions = LayoutOptions.Center
            };
            captionLabel.SetBinding(Label.TextProperty, new Binding("Label"));
            // The caption color is a fixed resource, while the value color at 69 is bound per
            // item.
            captionLabel.SetValue(Label.TextColorProperty, GetResource("InkMuted"));

            var header = new HorizontalStackLayout { Spacing = 8 };
            header.Children.Add(iconBadge);
            header.Children.Add(captionLabel);

            // Tail truncation keeps long values on one line instead of growing the card.
            var valueLabel = new Label
            {
                FontSize = 16,
                FontAttributes = FontAttributes.Bold,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            valueLabel.SetBinding(Label.TextProperty, new Binding("Value"));
            valueLabel.SetBinding(Label.TextColorProperty,
                new Binding("ValueColor", converter: GetResource("HexToColor") as IValueConverter));

            var hintLabel = new Label
            {
                FontSize = 11,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            hintLabel.SetBinding(Label.TextProperty, new Binding("Hint"));
            hintLabel.SetValue(Label.TextColorProperty, GetResource("Gray500"));
            // Visibility is bound to the same Hint property as the text, through the
            // StringHasValue converter, so the hint line can be hidden for items without a hint.
            hintLabel.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("Hint", converter: GetResource("StringHasValue") as IValueConverter));

            var content = new VerticalStackLayout { Spacing = 4 };
            content.Children.Add(header);
            content.Children.Add(valueLabel);
            content.Children.Add(hintLabel);

            card.Content = content;
            return card;
        }

        /// <summary>
        /// Returns null when there is no current Application (the null-conditional makes the
        /// comparison false) or when the key is absent, so callers' "as" casts simply yield null.
        /// </summary>
        private static object GetResource(string key) =>
            Microsoft.Maui.Controls.Application.Current?.Resources.TryGetValue(key, out var value) == true
                ? value
                : null;
    }
}
