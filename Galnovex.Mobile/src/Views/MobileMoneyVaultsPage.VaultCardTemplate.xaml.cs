/*
 * Builds in code the card that displays one vault item: a rounded border holding a header row
 * (icon, title with an optional subtitle tag, amount with an optional badge), a caption and detail
 * row, and a progress bar. Every per-item value comes from a binding against the item's
 * properties, so the same view tree shows whatever item ends up as its BindingContext. Fixed
 * colours and the card style are fetched through FindVaultResource, which checks the page's
 * resources before the application's. Tapping the card raises OnItemTapped with the bound item as
 * its parameter.
 */
using Galnovex.Mobile.Controls;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;

namespace Galnovex.Mobile.Views;

public partial class MobileMoneyVaultsPage : ContentPage
{
    /// <summary>
    /// Each call creates a new, independent view tree; only the converters and resources looked up
    /// here are shared between cards.
    /// </summary>
    private object LoadVaultItemTemplate()
    {
        // The as-casts yield null when a key is missing or holds something other than a converter,
        // and a binding given a null converter simply applies none.
        var hexToColor = FindVaultResource("HexToColor") as IValueConverter;
        var stringHasValue = FindVaultResource("StringHasValue") as IValueConverter;

        var card = new Border
        {
            Padding = new Thickness(14d),
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(16d) }
        };
        // The style is set through SetValue because the lookup returns object; a missing key sets
        // the style to null.
        card.SetValue(VisualElement.StyleProperty, FindVaultResource("MobileCard"));

        var tap = new TapGestureRecognizer();
        tap.Tapped += OnItemTapped;
        // The "." path binds to the item itself, so the Tapped handler receives the whole item as
        // its parameter rather than one property of it.
        tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
        card.GestureRecognizers.Add(tap);

        var content = new VerticalStackLayout { Spacing = 10d };

        // The icon and amount columns size to their content and the title column takes the
        // remaining width, which is why the title truncates instead of pushing the amount off the
        // card.
        var header = new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection(
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto)),
            ColumnSpacing = 10d
        };

        var iconFrame = new Border
        {
            WidthRequest = 40d,
            HeightRequest = 40d,
            StrokeThickness = 0d,
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(12d) },
            VerticalOptions = LayoutOptions.Start
        };
        // IconBackground and the other colour paths are bound through hexToColor, so the item
        // exposes them as strings rather than Color values.
        iconFrame.SetBinding(VisualElement.BackgroundColorProperty, new Binding("IconBackground", converter: hexToColor));

        var icon = new MobileLucideIcon
        {
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center
        };
        icon.SetBinding(MobileLucideIcon.IconProperty, new Binding("MetaIcon"));
        icon.SetValue(MobileLucideIcon.SizeProperty, 18d);
        icon.SetBinding(MobileLucideIcon.ColorProperty, new Binding("IconTint", converter: hexToColor));
        iconFrame.Content = icon;
        header.Children.Add(iconFrame);

        var titleStack = new VerticalStackLayout
        {
            Spacing = 4d,
            VerticalOptions = LayoutOptions.Center
        };
        // The column is set before the view is added to the grid; iconFrame is never given a
        // column and stays in column 0.
        Grid.SetColumn(titleStack, 1);

        var titleLabel = new Label
        {
            FontSize = 15d,
            FontAttributes = FontAttributes.Bold,
            LineBreakMode = LineBreakMode.TailTruncation,
            MaxLines = 1
        };
        titleLabel.SetBinding(Label.TextProperty, new Binding("Title"));
        titleLabel.SetValue(Label.TextColorProperty, FindVaultResource("Ink"));
        titleStack.Children.Add(titleLabel);

        var subtitleTag = new Border
        {
            StrokeThickness = 0d,
            Padding = new Thickness(8d, 2d),
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(8d) },
            HorizontalOptions = LayoutOptions.Start
        };
        subtitleTag.SetValue(VisualElement.BackgroundColorProperty, FindVaultResource("BlueSoft"));
        // The tag's visibility follows StringHasValue applied to Subtitle, so an item with no
        // subtitle shows no empty pill.
        subtitleTag.SetBinding(VisualElement.IsVisibleProperty, new Binding("Subtitle", converter: stringHasValue));

        var subtitleLabel = new Label
        {
            FontSize = 10d,
            FontAttributes = FontAttributes.Bold,
            LineBreakMode = LineBreakMode.TailTruncation
        };
        subtitleLabel.SetBinding(Label.TextProperty, new Binding("Subtitle"));
        subtitleLabel.SetValue(Label.TextColorProperty, FindVaultResource("GalnovexBlue"));
        subtitleTag.Content = subtitleLabel;
        titleStack.Children.Add(subtitleTag);
        header.Children.Add(titleStack);

        var amountStack = new VerticalStackLayout
        {
            Spacing = 4d,
            VerticalOptions = LayoutOptions.Start
        };
        // Placed in the third, auto-width column, so the amount and badge stack sit at the right
        // edge of the header.
        Grid.SetColumn(amountStack, 2);

        var amountLabel = new Label
        {
            FontSize = 15d,
            FontAttributes = FontAttributes.Bold,
            HorizontalTextAlignment = TextAlignment.End,
            LineBreakMode = LineBreakMode.TailTruncation
        };
        amountLabel.SetBinding(Label.TextProperty, new Binding("AmountLabel"));
        amountLabel.SetValue(Label.TextColorProperty, FindVaultResource("GalnovexTeal"));
        amountStack.Children.Add(amountLabel);

        var badge = new Border
        {
            StrokeThickness = 0d,
            Padding = new Thickness(8d, 2d),
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(8d) },
            HorizontalOptions = LayoutOptions.End
        };
        badge.SetBinding(VisualElement.BackgroundColorProperty, new Binding("BadgeBackground", converter: hexToColor));
        // Unlike the subtitle tag, whose colours come from fixed resources, the badge takes both
        // its background and text colour from the item.
        badge.SetBinding(VisualElement.IsVisibleProperty, new Binding("Badge", converter: stringHasValue));

        var badgeLabel = new Label
        {
            FontSize = 10d,
            FontAttributes = FontAttributes.Bold,
            LineBreakMode = LineBreakMode.TailTruncation
        };
        badgeLabel.SetBinding(Label.TextProperty, new Binding("Badge"));
        badgeLabel.SetBinding(Label.TextColorProperty, new Binding("BadgeForeground", converter: hexToColor));
        badge.Content = badgeLabel;
        amountStack.Children.Add(badge);
        header.Children.Add(amountStack);
        content.Children.Add(header);

        var progressRow = new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection(
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto)),
            ColumnSpacing = 8d
        };

        // The caption text is fixed and not bound; only the detail text beside it changes from
        // item to item.
        var progressCaption = new Label
        {
            Text = "Progreso",
            FontSize = 11d,
            VerticalOptions = LayoutOptions.Center
        };
        progressCaption.SetValue(Label.TextColorProperty, FindVaultResource("InkMuted"));
        progressRow.Children.Add(progressCaption);

        var detailLabel = new Label
        {
            FontSize = 11d,
            FontAttributes = FontAttributes.Bold,
            VerticalOptions = LayoutOptions.Center
        };
        Grid.SetColumn(detailLabel, 1);
        detailLabel.SetBinding(Label.TextProperty, new Binding("Detail"));
        detailLabel.SetValue(Label.TextColorProperty, FindVaultResource("InkMuted"));
        progressRow.Children.Add(detailLabel);
        content.Children.Add(progressRow);

        var progressBar = new ProgressBar { HeightRequest = 6d };
        // ProgressBar works in the range 0 to 1, so ProgressFraction must be a fraction rather
        // than a percentage: 0.25 fills a quarter of the bar.
        progressBar.SetBinding(ProgressBar.ProgressProperty, new Binding("ProgressFraction"));
        progressBar.SetBinding(ProgressBar.ProgressColorProperty, new Binding("Color", converter: hexToColor));
        content.Children.Add(progressBar);

        card.Content = content;
        return card;
    }

    /// <summary>
    /// The page's own Resources are searched first, then those of the current Application if one
    /// exists; null comes back when neither holds the key, and callers pass that null straight into
    /// SetValue or a cast.
    /// </summary>
    private object FindVaultResource(string key)
    {
        if (Resources.TryGetValue(key, out var value))
            return value;

        var app = Microsoft.Maui.Controls.Application.Current;
        if (app != null && app.Resources.TryGetValue(key, out value))
            return value;

        return null;
    }
}
