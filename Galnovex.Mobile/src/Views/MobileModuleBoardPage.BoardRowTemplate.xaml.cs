/*
 * Builds the visual tree for one board row as a tappable rounded card. The card's grid stacks
 * title, subtitle and detail labels in the left column and puts an amount and badge stack on the
 * right. The labels' text is bound to the row's data object. Colors are looked up by resource key
 * through ResolveResource. A tap hands the bound item to root.OnItemTapped.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;

namespace Galnovex.Mobile.Views;

public partial class MobileModuleBoardPage : ContentPage
{
    private sealed partial class BoardRowTemplate
    {
        /// <summary>
        /// Each call creates a new, independent card with its own gesture recognizer and bindings,
        /// so one instance can be produced per displayed item.
        /// </summary>
        internal object LoadDataTemplate()
        {
            var card = new Border();
            // Colors come from resource keys rather than fixed values, so they follow whatever the
            // resource dictionaries define for these keys.
            card.SetValue(VisualElement.BackgroundColorProperty, ResolveResource("White"));
            card.SetValue(Border.StrokeProperty, ResolveResource("Gray200"));
            card.Padding = new Thickness(14);
            card.StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(16, 16, 16, 16) };

            var tap = new TapGestureRecognizer();
            tap.Tapped += root.OnItemTapped;
            // Binding to "." makes the command parameter the row's whole data object rather than
            // one of its properties.
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            card.GestureRecognizers.Add(tap);

            // The star column takes the remaining width for the text, while the auto column fits
            // the side stack. The three auto rows size to their labels.
            var grid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Auto)
                },
                RowDefinitions =
                {
                    new RowDefinition(GridLength.Auto),
                    new RowDefinition(GridLength.Auto),
                    new RowDefinition(GridLength.Auto)
                }
            };

            // With no SetRow or SetColumn call, the title sits in row 0, column 0 by default.
            var titleLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 15,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            titleLabel.SetBinding(Label.TextProperty, new Binding("Title"));
            titleLabel.SetValue(Label.TextColorProperty, ResolveResource("Ink"));
            grid.Children.Add(titleLabel);

            var subtitleLabel = new Label
            {
                FontSize = 12,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            Grid.SetRow(subtitleLabel, 1);
            subtitleLabel.SetBinding(Label.TextProperty, new Binding("Subtitle"));
            subtitleLabel.SetValue(Label.TextColorProperty, ResolveResource("InkMuted"));
            grid.Children.Add(subtitleLabel);

            var detailLabel = new Label
            {
                FontSize = 11,
                LineBreakMode = LineBreakMode.WordWrap
            };
            Grid.SetRow(detailLabel, 2);
            detailLabel.SetBinding(Label.TextProperty, new Binding("Detail"));
            detailLabel.SetValue(Label.TextColorProperty, ResolveResource("Gray500"));
            grid.Children.Add(detailLabel);

            var sideStack = new VerticalStackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                Spacing = 4
            };
            Grid.SetColumn(sideStack, 1);
            // Spanning all three rows lets the centered side stack line up with the middle of the
            // whole text block.
            Grid.SetRowSpan(sideStack, 3);

            var amountLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.End
            };
            amountLabel.SetBinding(Label.TextProperty, new Binding("AmountLabel"));
            amountLabel.SetValue(Label.TextColorProperty, ResolveResource("GreenPrimary"));
            sideStack.Children.Add(amountLabel);

            var badgeLabel = new Label
            {
                FontSize = 11,
                HorizontalTextAlignment = TextAlignment.End
            };
            badgeLabel.SetBinding(Label.TextProperty, new Binding("Badge"));
            badgeLabel.SetValue(Label.TextColorProperty, ResolveResource("InkMuted"));
            sideStack.Children.Add(badgeLabel);

            grid.Children.Add(sideStack);

            card.Content = grid;
            return card;
        }

        /// <summary>
        /// The lookup checks root's resources first, then the application's, so a key defined in
        /// both resolves to root's value. It returns null when neither dictionary exists or holds
        /// the key.
        /// </summary>
        private object ResolveResource(string key)
        {
            if (root.Resources != null && root.Resources.TryGetValue(key, out var value))
                return value;

            if (Microsoft.Maui.Controls.Application.Current?.Resources != null && Microsoft.Maui.Controls.Application.Current.Resources.TryGetValue(key, out value))
                return value;

            return null;
        }
    }
}
