/*
 * Builds, in code, the visual for one assignment row: a rounded, padded card holding a two-column
 * grid. The left column stacks fund name, origin and date in three rows, and the right column
 * holds the amount and percent, centered across all three rows. Text comes from bindings by
 * property name on the row's binding context, and colors come from dynamic resource keys.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Galnovex.Mobile.Controls;

namespace Galnovex.Mobile.Views;

public partial class MobileCapitalPage : IMobileTab
{
    private sealed class RowTemplate
    {
        /// <summary>
        /// Each call builds a new, independent tree with nothing cached or shared, and returns its
        /// root typed as object.
        /// </summary>
        internal object LoadDataTemplate()
        {
            var border = new Border
            {
                Padding = new Thickness(14),
                StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(16) }
            };
            // Dynamic resources are looked up at runtime and follow later changes to the resource
            // dictionaries, so the card re-colors when those keys are replaced.
            border.SetDynamicResource(VisualElement.BackgroundColorProperty, "White");
            border.SetDynamicResource(Border.StrokeProperty, "Gray200");

            // The star column takes the remaining width for the text, and the auto column is sized
            // to the amount and percent labels.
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
                },
                ColumnSpacing = 10
            };

            var fundLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 15
            };
            // The binding path is resolved against the element's binding context when one is set.
            fundLabel.SetBinding(Label.TextProperty, "FundName");
            fundLabel.SetDynamicResource(Label.TextColorProperty, "Ink");
            // With no row or column set, this label sits in row 0, column 0.
            grid.Children.Add(fundLabel);

            var originLabel = new Label
            {
                FontSize = 12,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            Grid.SetRow(originLabel, 1);
            originLabel.SetBinding(Label.TextProperty, "Origin");
            originLabel.SetDynamicResource(Label.TextColorProperty, "InkMuted");
            grid.Children.Add(originLabel);

            var dateLabel = new Label
            {
                FontSize = 11
            };
            Grid.SetRow(dateLabel, 2);
            dateLabel.SetBinding(Label.TextProperty, "DateLabel");
            dateLabel.SetDynamicResource(Label.TextColorProperty, "Gray500");
            grid.Children.Add(dateLabel);

            var valueStack = new VerticalStackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                Spacing = 2
            };
            Grid.SetColumn(valueStack, 1);
            // Spanning all three rows with center alignment keeps the figures level with the
            // middle of the text block.
            Grid.SetRowSpan(valueStack, 3);

            var amountLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.End
            };
            amountLabel.SetBinding(Label.TextProperty, "AmountLabel");
            amountLabel.SetDynamicResource(Label.TextColorProperty, "Ink");
            valueStack.Children.Add(amountLabel);

            var percentLabel = new Label
            {
                FontSize = 11,
                HorizontalTextAlignment = TextAlignment.End
            };
            percentLabel.SetBinding(Label.TextProperty, "PercentLabel");
            percentLabel.SetDynamicResource(Label.TextColorProperty, "InkMuted");
            valueStack.Children.Add(percentLabel);

            grid.Children.Add(valueStack);
            border.Content = grid;
            return border;
        }
    }
}
