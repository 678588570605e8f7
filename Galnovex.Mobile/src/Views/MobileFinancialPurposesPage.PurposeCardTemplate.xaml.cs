/*
 * Builds in code the DataTemplate that draws each financial purpose as a tappable card. Each card
 * has a tinted icon tile, a title, optional detail text, a status chip and a chevron. Every card
 * binds to the item's Title, Detail, Color, MetaIcon, Badge and StatusKey properties. Styles,
 * colors and converters come from FindTemplateResource, which checks the page's resources, then
 * the application's. Status colors come from DataTriggers made by CreateStatusTrigger, which
 * compare StatusKey with a fixed string.
 */
using Galnovex.Mobile.Controls;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;

namespace Galnovex.Mobile.Views;

public partial class MobileFinancialPurposesPage : ContentPage
{
    /// <summary>
    /// The factory runs once for each card the list creates, so every card gets its own recognizer,
    /// triggers and resource lookups. Resolved values are assigned once, so they do not follow
    /// later changes to the resource dictionaries.
    /// </summary>
    private DataTemplate CreatePurposeCardTemplate() => new DataTemplate(() =>
    {
        var card = new Border
        {
            Padding = new Thickness(16)
        };
        card.SetValue(VisualElement.StyleProperty, FindTemplateResource("MobileCard"));

        var tap = new TapGestureRecognizer();
        tap.Tapped += OnItemTapped;
        // Binding "." makes the bound item itself the CommandParameter, so the Tapped handler can
        // read the tapped purpose from the event's Parameter.
        tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
        card.GestureRecognizers.Add(tap);

        // The icon column and the chevron column are sized to their content, and the text column
        // takes all remaining width.
        var grid = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto)
            },
            ColumnSpacing = 12
        };

        // The tile is anchored to the top so it stays level with the title when the detail text
        // wraps onto several lines.
        var iconHolder = new Border
        {
            WidthRequest = 44,
            HeightRequest = 44,
            StrokeThickness = 0,
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(14) },
            VerticalOptions = LayoutOptions.Start
        };
        // One hex Color value drives both the tile background and the icon tint, through two
        // different converters.
        iconHolder.SetBinding(VisualElement.BackgroundColorProperty,
            new Binding("Color", converter: (IValueConverter)FindTemplateResource("HexToSoftColor")));

        var icon = new MobileLucideIcon
        {
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center
        };
        icon.SetBinding(MobileLucideIcon.IconProperty, new Binding("MetaIcon"));
        icon.SetValue(MobileLucideIcon.SizeProperty, 20d);
        icon.SetBinding(MobileLucideIcon.ColorProperty,
            new Binding("Color", converter: (IValueConverter)FindTemplateResource("HexToColor")));
        iconHolder.Content = icon;
        grid.Children.Add(iconHolder);

        var textStack = new VerticalStackLayout
        {
            Spacing = 4,
            VerticalOptions = LayoutOptions.Center
        };
        // The icon tile stays in the default column 0, so only the text stack and the chevron set
        // a column.
        Grid.SetColumn(textStack, 1);

        var titleLabel = new Label
        {
            FontSize = 17,
            FontAttributes = FontAttributes.Bold,
            LineBreakMode = LineBreakMode.TailTruncation
        };
        titleLabel.SetBinding(Label.TextProperty, new Binding("Title"));
        titleLabel.SetValue(Label.TextColorProperty, FindTemplateResource("Ink"));
        textStack.Children.Add(titleLabel);

        var detailLabel = new Label
        {
            FontSize = 14,
            LineBreakMode = LineBreakMode.WordWrap
        };
        detailLabel.SetBinding(Label.TextProperty, new Binding("Detail"));
        detailLabel.SetValue(Label.TextColorProperty, FindTemplateResource("InkMuted"));
        // The same Detail value supplies both the label's text and, through StringHasValue,
        // whether the label is shown.
        detailLabel.SetBinding(VisualElement.IsVisibleProperty,
            new Binding("Detail", converter: (IValueConverter)FindTemplateResource("StringHasValue")));
        textStack.Children.Add(detailLabel);

        var statusChip = new Border
        {
            StyleId = "StatusChip",
            Padding = new Thickness(8, 4),
            HorizontalOptions = LayoutOptions.Start,
            StrokeThickness = 0,
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(8) }
        };
        // GreenSoft is the base background. When StatusKey is "archived" or "inactive" a trigger
        // overrides it, and the base color returns once StatusKey changes to another value.
        statusChip.SetValue(VisualElement.BackgroundColorProperty, FindTemplateResource("GreenSoft"));
        statusChip.Triggers.Add(CreateStatusTrigger(typeof(Border), "archived", VisualElement.BackgroundColorProperty, "Gray100"));
        statusChip.Triggers.Add(CreateStatusTrigger(typeof(Border), "inactive", VisualElement.BackgroundColorProperty, "OrangeSoft"));

        var badgeLabel = new Label
        {
            FontSize = 11,
            FontAttributes = FontAttributes.Bold
        };
        badgeLabel.SetBinding(Label.TextProperty, new Binding("Badge"));
        // The label has no base text color. For example, StatusKey "active" gives a GreenSoft chip
        // with GalnovexTeal text, while an unknown key leaves the default text color.
        badgeLabel.Triggers.Add(CreateStatusTrigger(typeof(Label), "active", Label.TextColorProperty, "GalnovexTeal"));
        badgeLabel.Triggers.Add(CreateStatusTrigger(typeof(Label), "archived", Label.TextColorProperty, "InkMuted"));
        badgeLabel.Triggers.Add(CreateStatusTrigger(typeof(Label), "inactive", Label.TextColorProperty, "OrangeAccent"));
        statusChip.Content = badgeLabel;
        textStack.Children.Add(statusChip);

        grid.Children.Add(textStack);

        var chevron = new MobileLucideIcon
        {
            VerticalOptions = LayoutOptions.Center
        };
        Grid.SetColumn(chevron, 2);
        chevron.SetValue(MobileLucideIcon.IconProperty, "chevron-right");
        chevron.SetValue(MobileLucideIcon.SizeProperty, 20d);
        chevron.SetValue(MobileLucideIcon.ColorProperty, FindTemplateResource("Gray400"));
        grid.Children.Add(chevron);

        card.Content = grid;
        return card;
    });

    /// <summary>
    /// Builds a DataTrigger that applies the resource only while the bound StatusKey equals
    /// statusKey. The setter value is resolved when the trigger is built, so a missing key makes
    /// the setter assign null.
    /// </summary>
    private DataTrigger CreateStatusTrigger(System.Type targetType, string statusKey, BindableProperty property, string resourceKey)
    {
        var trigger = new DataTrigger(targetType)
        {
            Binding = new Binding("StatusKey"),
            Value = statusKey
        };
        trigger.Setters.Add(new Setter { Property = property, Value = FindTemplateResource(resourceKey) });
        return trigger;
    }

    private object FindTemplateResource(string key)
    {
        // Page resources are checked first, so a page-level key overrides an application-level key
        // of the same name.
        if (Resources.TryGetValue(key, out var value))
        {
            return value;
        }

        // Microsoft.Maui.Controls.Application.Current can be null outside a running app, so it is checked before use.
        if (Microsoft.Maui.Controls.Application.Current != null && Microsoft.Maui.Controls.Application.Current.Resources.TryGetValue(key, out value))
        {
            return value;
        }

        // An unknown key gives null. A null cast to IValueConverter stays null, so a missing
        // resource shows as no style, color or converter rather than an exception.
        return null;
    }
}
