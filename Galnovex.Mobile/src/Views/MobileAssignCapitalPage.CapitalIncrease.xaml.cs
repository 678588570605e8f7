/*
 * Builds in code the card shown for one capital item: a rounded, bordered box holding a
 * three-column grid with the item's name, an editable percentage and an amount, each bound to a
 * property of the item's binding context. Each call creates new controls, so no instance is shared
 * between items.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;

namespace Galnovex.Mobile.Views;

[QueryProperty(nameof(UtilityIdText), "utilityId")]
public partial class MobileAssignCapitalPage : ContentPage
{
    private sealed partial class CapitalPageTemplateBuilder
    {
        internal object LoadDataTemplate()
        {
            var itemRoot = new Border();
            // Dynamic resource keys rather than fixed colors, so changing these keys in the
            // resource dictionaries restyles cards already on screen.
            itemRoot.SetDynamicResource(VisualElement.BackgroundColorProperty, "White");
            itemRoot.SetDynamicResource(Border.StrokeProperty, "Gray200");
            itemRoot.Padding = new Thickness(14);
            itemRoot.StrokeShape = new RoundRectangle
            {
                CornerRadius = new CornerRadius(14, 14, 14, 14)
            };
            // Only items whose IsSelected is true are drawn; the rest stay in the bound collection
            // but are hidden.
            itemRoot.SetBinding(VisualElement.IsVisibleProperty, "IsSelected");

            // The name column takes what is left after the fixed columns and two 8-unit gaps: a
            // 360-wide grid gives it 360 - 80 - 90 - 16 = 174.
            var itemGrid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection(
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(new GridLength(80)),
                    new ColumnDefinition(new GridLength(90))),
                ColumnSpacing = 8
            };

            var nameLabel = new Label
            {
                FontSize = 14,
                VerticalOptions = LayoutOptions.Center
            };
            nameLabel.SetBinding(Label.TextProperty, "Name");
            nameLabel.SetDynamicResource(Label.TextColorProperty, "Ink");
            itemGrid.Children.Add(nameLabel);

            var percentageEntry = new Entry
            {
                Keyboard = Keyboard.Numeric,
                HorizontalTextAlignment = TextAlignment.End,
                Placeholder = "%"
            };
            Grid.SetColumn(percentageEntry, 1);
            // Entry.Text binds two-way by default, so typed text is written back to PercentageText
            // as a raw string.
            percentageEntry.SetBinding(Entry.TextProperty, "PercentageText");
            itemGrid.Children.Add(percentageEntry);

            var amountLabel = new Label
            {
                FontSize = 13,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.End,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(amountLabel, 2);
            // No converter or format string here, so the text appears exactly as the item supplies
            // it.
            amountLabel.SetBinding(Label.TextProperty, "AmountLabel");
            amountLabel.SetDynamicResource(Label.TextColorProperty, "GreenPrimary");
            itemGrid.Children.Add(amountLabel);

            itemRoot.Content = itemGrid;
            return itemRoot;
        }
    }
}
