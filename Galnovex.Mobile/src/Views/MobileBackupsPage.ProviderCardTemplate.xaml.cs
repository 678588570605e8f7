/*
 * Builds in code the data template for each backup provider card on this page. Every card is a
 * rounded border around a three-column grid that holds an icon tile, a stack of text lines and a
 * status badge, all bound to properties of the item. Hex colour strings pass through the shared
 * HexToColor converter. Styles, colours and converters are looked up by key through
 * FindTemplateResource, which checks the page's resources before the application's. Tapping a card
 * calls OnProviderTapped.
 */
using Galnovex.Mobile.Controls;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;

namespace Galnovex.Mobile.Views;

public partial class MobileBackupsPage : ContentPage
{
    /// <summary>
    /// The factory runs once per realized item, so each card gets its own tap recognizer and
    /// repeats the resource lookups.
    /// </summary>
    private DataTemplate CreateProviderTemplate() => new DataTemplate(() =>
    {
        var card = new Border();
        // FindTemplateResource returns object, so the style is assigned through SetValue; a
        // missing key assigns null.
        card.SetValue(VisualElement.StyleProperty, FindTemplateResource("MobileCard"));
        card.Padding = new Thickness(14d);
        card.StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(16d) };

        var tap = new TapGestureRecognizer();
        tap.Tapped += OnProviderTapped;
        // Binding to "." makes the item itself the command parameter, so OnProviderTapped can tell
        // which provider was tapped.
        tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
        card.GestureRecognizers.Add(tap);

        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection(
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto)),
            ColumnSpacing = 10d
        };

        // The as-casts yield null when a key is missing or holds something else, and the bindings
        // then run with no converter.
        var hexToColor = FindTemplateResource("HexToColor") as IValueConverter;
        var stringHasValue = FindTemplateResource("StringHasValue") as IValueConverter;

        var iconHolder = new Border
        {
            WidthRequest = 40d,
            HeightRequest = 40d,
            StrokeThickness = 0d,
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(12d) },
            VerticalOptions = LayoutOptions.Start
        };
        iconHolder.SetBinding(VisualElement.BackgroundColorProperty, new Binding("IconBackground", converter: hexToColor));

        var icon = new MobileLucideIcon();
        // Every provider shows the same "cloud" glyph; only the tint and tile background differ
        // per item.
        icon.SetValue(MobileLucideIcon.IconProperty, "cloud");
        icon.SetValue(MobileLucideIcon.SizeProperty, 18d);
        icon.SetBinding(MobileLucideIcon.ColorProperty, new Binding("IconTint", converter: hexToColor));
        icon.HorizontalOptions = LayoutOptions.Center;
        icon.VerticalOptions = LayoutOptions.Center;
        iconHolder.Content = icon;
        grid.Children.Add(iconHolder);

        var details = new VerticalStackLayout { Spacing = 2d };
        Grid.SetColumn(details, 1);

        var nameLabel = new Label
        {
            FontSize = 15d,
            FontAttributes = FontAttributes.Bold,
            LineBreakMode = LineBreakMode.TailTruncation
        };
        nameLabel.SetBinding(Label.TextProperty, "Name");
        nameLabel.SetValue(Label.TextColorProperty, FindTemplateResource("Ink"));
        details.Children.Add(nameLabel);

        var accountLabel = new Label
        {
            FontSize = 12d,
            LineBreakMode = LineBreakMode.TailTruncation
        };
        accountLabel.SetBinding(Label.TextProperty, "Account");
        accountLabel.SetValue(Label.TextColorProperty, FindTemplateResource("InkMuted"));
        // Visibility follows the StringHasValue converter's result on Account, so this line can
        // collapse out of the stack.
        accountLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Account", converter: stringHasValue));
        details.Children.Add(accountLabel);

        var lastSyncLabel = new Label
        {
            FontSize = 11d,
            LineBreakMode = LineBreakMode.TailTruncation
        };
        lastSyncLabel.SetBinding(Label.TextProperty, "LastSyncHuman");
        lastSyncLabel.SetValue(Label.TextColorProperty, FindTemplateResource("Gray500"));
        lastSyncLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("LastSyncHuman", converter: stringHasValue));
        details.Children.Add(lastSyncLabel);

        // Unlike the lines above, the hint has no visibility binding and no tail truncation, so it
        // always takes space and can wrap.
        var hintLabel = new Label
        {
            FontSize = 11d,
            Margin = new Thickness(0d, 4d, 0d, 0d)
        };
        hintLabel.SetBinding(Label.TextProperty, "ActionHint");
        hintLabel.SetValue(Label.TextColorProperty, FindTemplateResource("GalnovexBrand"));
        details.Children.Add(hintLabel);

        grid.Children.Add(details);

        var statusBadge = new Border
        {
            StrokeThickness = 0d,
            Padding = new Thickness(8d, 4d),
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(10d) },
            VerticalOptions = LayoutOptions.Start
        };
        // Columns 0 and 2 are Auto-sized to their content and column 1 is Star, so the labels get
        // the leftover width and truncate at the tail.
        Grid.SetColumn(statusBadge, 2);
        statusBadge.SetBinding(VisualElement.BackgroundColorProperty, new Binding("StatusBackground", converter: hexToColor));

        var statusLabel = new Label
        {
            FontSize = 11d,
            FontAttributes = FontAttributes.Bold
        };
        statusLabel.SetBinding(Label.TextProperty, "StatusLabel");
        statusLabel.SetBinding(Label.TextColorProperty, new Binding("StatusColor", converter: hexToColor));
        statusBadge.Content = statusLabel;
        grid.Children.Add(statusBadge);

        card.Content = grid;
        return card;
    });

    /// <summary>
    /// Returns the page's own entry when it has the key, otherwise the application's, and null when
    /// neither has it.
    /// </summary>
    private object? FindTemplateResource(string key)
    {
        if (Resources.TryGetValue(key, out var value))
        {
            return value;
        }

        // Comparing the nullable result with true makes a null Application.Current give null
        // rather than throw.
        return Microsoft.Maui.Controls.Application.Current?.Resources.TryGetValue(key, out value) == true ? value : null;
    }
}
