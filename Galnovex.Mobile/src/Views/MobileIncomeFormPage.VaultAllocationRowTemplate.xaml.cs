/*
 * Builds, in code, the row shown for each vault allocation: a grid holding the vault name, an
 * editable percentage and an amount preview, each bound by property name to the row's binding
 * context. Text colors come from application resources when those keys exist.
 */
namespace Galnovex.Mobile.Views;

public partial class MobileIncomeFormPage : ContentPage
{
    private sealed partial class VaultAllocationRowTemplate
    {
        internal object LoadDataTemplate()
        {
            // The star column takes whatever is left after the fixed 72 and 90 columns and two
            // 8-unit gaps; at 400 wide the name gets 400 − 162 − 16 = 222.
            var grid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(new GridLength(72)),
                    new ColumnDefinition(new GridLength(90)),
                },
                ColumnSpacing = 8,
            };

            var nameLabel = new Label
            {
                FontSize = 14,
                VerticalOptions = LayoutOptions.Center,
                LineBreakMode = LineBreakMode.WordWrap,
            };
            nameLabel.SetBinding(Label.TextProperty, "Name");
            // When the key is absent, the label keeps its default text color instead of failing.
            if (TryFindResource("Ink", out var ink))
            {
                nameLabel.SetValue(Label.TextColorProperty, ink);
            }

            // No column is set, so the label sits in column 0, the default.
            grid.Children.Add(nameLabel);

            var percentageEntry = new Entry
            {
                Keyboard = Keyboard.Numeric,
                HorizontalTextAlignment = TextAlignment.End,
                Placeholder = "%",
            };
            // Entry text binds two-way by default, so typed text flows back to PercentageText.
            percentageEntry.SetBinding(Entry.TextProperty, "PercentageText");
            Grid.SetColumn(percentageEntry, 1);
            grid.Children.Add(percentageEntry);

            var amountLabel = new Label
            {
                FontSize = 13,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.End,
                VerticalOptions = LayoutOptions.Center,
            };
            amountLabel.SetBinding(Label.TextProperty, "AmountPreviewLabel");
            if (TryFindResource("GalnovexBrand", out var brand))
            {
                amountLabel.SetValue(Label.TextColorProperty, brand);
            }

            Grid.SetColumn(amountLabel, 2);
            grid.Children.Add(amountLabel);

            return grid;
        }

        private static bool TryFindResource(string key, out object? value)
        {
            // Needed because the null-conditional call may skip TryGetValue, which would leave the
            // out parameter unassigned.
            value = null;
            // Microsoft.Maui.Controls.Application.Current can be null, giving a null bool?; comparing with true treats
            // that as not found.
            return Microsoft.Maui.Controls.Application.Current?.Resources.TryGetValue(key, out value) == true;
        }
    }
}
