/*
 * Loads the currency settings view model when the page appears, and builds the card shown for each
 * exchange rate.
 */
using Galnovex.Mobile.Shared.ViewModels;

namespace Galnovex.Mobile.Views;

/// <summary>Loads the currency board when the page shows, and the card of one exchange rate.</summary>
public partial class MobileCurrencySettingsPage
{
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // If BindingContext is not a MobileCurrencySettingsViewModel, nothing is loaded.
        if (BindingContext is MobileCurrencySettingsViewModel vm)
            await vm.LoadCommand.ExecuteAsync(null);
    }

    private static object CreateRateItemView()
    {
        var from = new Label { FontAttributes = FontAttributes.Bold };
        from.SetBinding(Label.TextProperty, "FromLabel");
        var rate = new Label { FontSize = 13 };
        rate.SetBinding(Label.TextProperty, "RateDisplay");
        var source = new Label { FontSize = 11 };
        // The two values are joined with a middle dot. For example, SourceLabel "Manual" and
        // AsOfDisplay "today" give "Manual · today".
        source.SetBinding(Label.TextProperty, new MultiBinding
        {
            Bindings = { new Binding("SourceLabel"), new Binding("AsOfDisplay") },
            StringFormat = "{0} · {1}",
        });
        var card = new Border { Padding = new Thickness(12), Content = new VerticalStackLayout { Spacing = 2, Children = { from, rate, source } } };
        // The card's style is looked up from the "MobileCard" resource.
        card.SetValue(StyleProperty, GetResource("MobileCard"));
        return card;
    }
}
