
/*
 * Builds one allocation row in code as a three-column grid holding a fund picker, a percentage
 * entry and a remove button. The selected fund and share text bind to the row's own item, while
 * the fund list and remove command come from the enclosing MobileVaultFormPage's binding context
 * through ancestor lookups.
 */
namespace Galnovex.Mobile.Views;

public partial class MobileVaultFormPage : ContentPage
{
    // Nested: template for one row in the initial-allocation list.
    private sealed partial class FundRowDataTemplate
    {
        internal object LoadDataTemplate()
        {
            // The picker takes the remaining width, while the entry and button get fixed 72 and 40
            // unit columns.
            var grid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(new GridLength(72)),
                    new ColumnDefinition(new GridLength(40))
                },
                ColumnSpacing = 8
            };

            var fundPicker = new Picker();
            // The row's binding context is its own item, so the option list is reached through the
            // page instead.
            fundPicker.SetBinding(Picker.ItemsSourceProperty,
                new Binding("BindingContext.FundOptions",
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestor, typeof(MobileVaultFormPage))));
            fundPicker.ItemDisplayBinding = new Binding("Name");
            // Choosing a fund writes back to the row item's SelectedFund.
            fundPicker.SetBinding(Picker.SelectedItemProperty, new Binding("SelectedFund"));
            grid.Children.Add(fundPicker);

            var shareEntry = new Entry
            {
                Keyboard = Keyboard.Numeric,
                HorizontalTextAlignment = TextAlignment.End,
                Placeholder = "%"
            };
            Grid.SetColumn(shareEntry, 1);
            // The share binds in its text form, not as a number.
            shareEntry.SetBinding(Entry.TextProperty, new Binding("SharePercentText"));
            grid.Children.Add(shareEntry);

            var removeButton = new Button
            {
                Text = "×",
                Padding = new Thickness(0)
            };
            Grid.SetColumn(removeButton, 2);
            removeButton.SetDynamicResource(VisualElement.StyleProperty, "MobileSecondaryButton");
            removeButton.SetBinding(Button.CommandProperty,
                new Binding("BindingContext.RemoveFundRowCommand",
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestor, typeof(MobileVaultFormPage))));
            // The row's own item goes to the page's remove command as its parameter.
            removeButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
            grid.Children.Add(removeButton);

            // The grid is returned typed as object.
            return grid;
        }
    }
}
