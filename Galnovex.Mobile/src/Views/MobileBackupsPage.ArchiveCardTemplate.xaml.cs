/*
 * Builds, in code, the template that renders one archive item as a tappable card laid out in a
 * three-column grid: an icon tile, a stacked text column and a fixed chevron. Item values reach
 * the card through named bindings, and hex color strings pass through the HexToColor converter.
 * Static colors and the card style come from resource lookups. LookupResource checks the page's
 * own resources before the application's, so page entries override app-wide ones.
 */
using Galnovex.Mobile.Controls;
using CommunityToolkit.Maui.Alerts;
using Microsoft.Maui.Controls.Shapes;

namespace Galnovex.Mobile.Views;

public partial class MobileBackupsPage : ContentPage
{
    /// <summary>
    /// Card template for a single archive: icon, title, subtitle, amount, optional badge and a chevron.
    /// </summary>
    private DataTemplate CreateArchiveItemTemplate() => new DataTemplate(() =>
    {
        // This is looked up again for each card the template creates. If the key is absent or
        // holds something other than a converter, the cast gives null and the color bindings below
        // run without conversion.
        var hexToColor = LookupResource("HexToColor") as IValueConverter;

        var card = new Border
        {
            Padding = new Thickness(12),
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(14) }
        };
        // A missing MobileCard key leaves the style null.
        card.SetValue(VisualElement.StyleProperty, LookupResource("MobileCard"));

        var tap = new TapGestureRecognizer();
        tap.Tapped += OnArchiveTapped;
        // Binding to "." makes the parameter the item itself, so the tap handler can tell which
        // archive was tapped.
        tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
        card.GestureRecognizers.Add(tap);

        // Column 0 is the auto-sized icon, column 1 is the star-sized text that takes the
        // remaining width, and column 2 is the auto-sized chevron.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto)
            },
            ColumnSpacing = 10
        };

        // Leading icon tile
        var iconTile = new Border
        {
            WidthRequest = 36,
            HeightRequest = 36,
            StrokeThickness = 0,
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(10) },
            VerticalOptions = LayoutOptions.Center
        };
        iconTile.SetBinding(VisualElement.BackgroundColorProperty, new Binding("IconBackground", converter: hexToColor));

        var icon = new MobileLucideIcon
        {
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center
        };
        icon.SetBinding(MobileLucideIcon.IconProperty, new Binding("MetaIcon"));
        icon.SetValue(MobileLucideIcon.SizeProperty, 16d);
        icon.SetBinding(MobileLucideIcon.ColorProperty, new Binding("IconTint", converter: hexToColor));
        iconTile.Content = icon;
        // No column is set, so the tile stays in the default column 0.
        grid.Children.Add(iconTile);

        // Text column
        var textStack = new VerticalStackLayout
        {
            Spacing = 2,
            VerticalOptions = LayoutOptions.Center
        };
        Grid.SetColumn(textStack, 1);

        var title = new Label
        {
            FontSize = 14,
            FontAttributes = FontAttributes.Bold,
            LineBreakMode = LineBreakMode.TailTruncation
        };
        // Tail truncation keeps a long title from widening the text column into the chevron.
        title.SetBinding(Label.TextProperty, new Binding("Title"));
        title.SetValue(Label.TextColorProperty, LookupResource("Ink"));
        textStack.Children.Add(title);

        var subtitle = new Label
        {
            FontSize = 11,
            LineBreakMode = LineBreakMode.TailTruncation
        };
        subtitle.SetBinding(Label.TextProperty, new Binding("Subtitle"));
        subtitle.SetValue(Label.TextColorProperty, LookupResource("InkMuted"));
        textStack.Children.Add(subtitle);

        var metaRow = new HorizontalStackLayout
        {
            Spacing = 6,
            Margin = new Thickness(0, 2, 0, 0)
        };

        var amount = new Label
        {
            FontSize = 12,
            FontAttributes = FontAttributes.Bold
        };
        amount.SetBinding(Label.TextProperty, new Binding("AmountLabel"));
        amount.SetValue(Label.TextColorProperty, LookupResource("GalnovexTeal"));
        metaRow.Children.Add(amount);

        var badge = new Border
        {
            StrokeThickness = 0,
            Padding = new Thickness(6, 2),
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(8) }
        };
        badge.SetBinding(VisualElement.BackgroundColorProperty, new Binding("BadgeBackground", converter: hexToColor));
        // Visibility follows the Badge text through the StringHasValue converter, which hides the
        // border and its background along with the text.
        badge.SetBinding(VisualElement.IsVisibleProperty, new Binding("Badge", converter: LookupResource("StringHasValue") as IValueConverter));

        var badgeText = new Label
        {
            FontSize = 10,
            FontAttributes = FontAttributes.Bold
        };
        badgeText.SetBinding(Label.TextProperty, new Binding("Badge"));
        badgeText.SetBinding(Label.TextColorProperty, new Binding("BadgeForeground", converter: hexToColor));
        badge.Content = badgeText;
        metaRow.Children.Add(badge);

        textStack.Children.Add(metaRow);
        grid.Children.Add(textStack);

        // Trailing chevron
        var chevron = new MobileLucideIcon
        {
            VerticalOptions = LayoutOptions.Center
        };
        Grid.SetColumn(chevron, 2);
        // The chevron is set directly rather than bound, so every card shows the same chevron.
        chevron.SetValue(MobileLucideIcon.IconProperty, "chevron-right");
        chevron.SetValue(MobileLucideIcon.SizeProperty, 16d);
        chevron.SetValue(MobileLucideIcon.ColorProperty, LookupResource("Gray400"));
        grid.Children.Add(chevron);

        card.Content = grid;
        return card;
    });

    /// <summary>
    /// Returns the page-level value when present, otherwise the application-level one, or null if
    /// neither has the key.
    /// </summary>
    private object? LookupResource(string key)
    {
        if (Resources.TryGetValue(key, out var value))
            return value;

        // If Application.Current is null, the ?. yields null, which does not equal true, so the
        // method returns null instead of throwing.
        return Microsoft.Maui.Controls.Application.Current?.Resources.TryGetValue(key, out value) == true ? value : null;
    }
}
