/*
 * Builds, in code, the data template for each supplier card on the mobile suppliers page: a
 * tappable bordered card with a three-column grid holding an icon box, a stack of title, subtitle
 * and status badge, and a fixed chevron. Colors, the card style and a converter come from
 * FindResource, which checks the page's own resources before the application's. Each card binds to
 * its item's MetaIcon, Title, Subtitle, Badge and StatusKey properties. StatusKey drives data
 * triggers that recolor the badge background and text, and taps raise OnItemTapped with the item
 * attached.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace Galnovex.Mobile.Views;

public partial class MobileSuppliersPage : ContentPage
{
    /// <summary>
    /// Looks in the page's Resources first and falls back to the application's dictionary through
    /// its indexer. A missing key is therefore not returned as null here, and Application.Current
    /// must already exist when a card is built.
    /// </summary>
    private object FindResource(string key)
    {
        if (Resources.TryGetValue(key, out var value))
            return value;
        return Microsoft.Maui.Controls.Application.Current!.Resources[key];
    }

    /// <summary>
    /// The factory lambda runs once for every item view the list creates. Each card therefore gets
    /// its own recognizer, triggers and controls rather than sharing instances.
    /// </summary>
    private DataTemplate LoadDataTemplate()
    {
        return new DataTemplate(() =>
        {
            var border = new Border
            {
                Padding = new Thickness(16),
                Style = (Style)FindResource("MobileCard"),
            };
            // manejar el tap desde dentro
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += OnItemTapped;
            // The "." binding path sets CommandParameter to the card's whole BindingContext. The
            // Tapped handler can then read which supplier was tapped from the event's Parameter.
            tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty,
                new Microsoft.Maui.Controls.Binding("."));
            border.GestureRecognizers.Add(tapGestureRecognizer);

            // Auto, Star, Auto: the icon box and chevron keep their natural width, and the middle
            // stack takes whatever width is left.
            var grid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition(GridLength.Auto),
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Auto),
                },
                ColumnSpacing = 12,
            };

            // Col 0 — icono sobre caja neutral
            var iconBox = new Border
            {
                WidthRequest = 44,
                HeightRequest = 44,
                BackgroundColor = (Color)FindResource("GreenSoft"),
                StrokeThickness = 0,
                StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = 14 },
                VerticalOptions = LayoutOptions.Start,
            };
            var icon = new Galnovex.Mobile.Controls.MobileLucideIcon
            {
                Size = 20,
                Color = (Color)FindResource("GalnovexTeal"),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
            };
            // The glyph name comes from the item's MetaIcon, whereas the chevron in column 2 uses
            // a fixed name.
            icon.SetBinding(Galnovex.Mobile.Controls.MobileLucideIcon.IconProperty, "MetaIcon");
            iconBox.Content = icon;
            // No Grid.SetColumn call here, so the icon box stays in the default column 0.
            grid.Children.Add(iconBox);

            // Col 1 — Title + Subtitle + Badge
            var centerStack = new VerticalStackLayout
            {
                Spacing = 4,
                VerticalOptions = LayoutOptions.Center,
            };
            Grid.SetColumn(centerStack, 1);
            var titleLabel = new Label
            {
                FontSize = 17,
                FontAttributes = FontAttributes.Bold,
                TextColor = (Color)FindResource("Ink"),
                LineBreakMode = LineBreakMode.TailTruncation,
                MaxLines = 2,
            };
            // With MaxLines 2 and TailTruncation, a long supplier title stops after two lines and
            // ends with an ellipsis.
            titleLabel.SetBinding(Label.TextProperty, "Title");
            centerStack.Children.Add(titleLabel);

            var subtitleLabel = new Label
            {
                FontSize = 14,
                TextColor = (Color)FindResource("InkMuted"),
                LineBreakMode = LineBreakMode.WordWrap,
            };
            subtitleLabel.SetBinding(Label.TextProperty, "Subtitle");
            // Visibility binds to the same Subtitle path through the StringHasValue resource
            // converter. The label's visibility therefore follows the same value as its text.
            subtitleLabel.SetBinding(Label.IsVisibleProperty, new Microsoft.Maui.Controls.Binding("Subtitle", converter: (IValueConverter)FindResource("StringHasValue")));
            centerStack.Children.Add(subtitleLabel);

            var badgeBorder = new Border
            {
                Padding = new Thickness(8, 4),
                StrokeThickness = 0,
                StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = 8 },
                HorizontalOptions = LayoutOptions.Start,
            };
            // GreenSoft is the base fill. The triggers below replace it for StatusKey "archived"
            // (Gray100) and "inactive" (OrangeSoft), while "active" or any other value keeps
            // GreenSoft. For example, an item with StatusKey "inactive" shows an OrangeSoft badge.
            badgeBorder.BackgroundColor = (Color)FindResource("GreenSoft");

            var trigActive = new DataTrigger(typeof(Border))
            {
                Binding = new Microsoft.Maui.Controls.Binding("StatusKey"),
                Value = "archived",
            };
            trigActive.Setters.Add(new Setter
            {
                Property = BackgroundColorProperty,
                Value = (Color)FindResource("Gray100"),
            });
            badgeBorder.Triggers.Add(trigActive);

            var trigInactive = new DataTrigger(typeof(Border))
            {
                Binding = new Microsoft.Maui.Controls.Binding("StatusKey"),
                Value = "inactive",
            };
            trigInactive.Setters.Add(new Setter
            {
                Property = BackgroundColorProperty,
                Value = (Color)FindResource("OrangeSoft"),
            });
            badgeBorder.Triggers.Add(trigInactive);

            // No base TextColor is set, so a StatusKey other than "active", "archived" or
            // "inactive" leaves the badge text in the default label color.
            var badgeLabel = new Label
            {
                FontSize = 11,
                FontAttributes = FontAttributes.Bold,
            };
            badgeLabel.SetBinding(Label.TextProperty, "Badge");
            // Trigger estilo por StatusKey para el color texto
            var trigActiveText = new DataTrigger(typeof(Label))
            {
                Binding = new Microsoft.Maui.Controls.Binding("StatusKey"),
                Value = "active",
            };
            trigActiveText.Setters.Add(new Setter
            {
                Property = Label.TextColorProperty,
                Value = (Color)FindResource("GalnovexTeal"),
            });
            // DataTriggers compare the bound StatusKey against their Value and undo their setters
            // when it stops matching. A card reused for another item therefore switches colors
            // without manual resets.
            badgeLabel.Triggers.Add(trigActiveText);

            var trigArchivedText = new DataTrigger(typeof(Label))
            {
                Binding = new Microsoft.Maui.Controls.Binding("StatusKey"),
                Value = "archived",
            };
            trigArchivedText.Setters.Add(new Setter
            {
                Property = Label.TextColorProperty,
                Value = (Color)FindResource("InkMuted"),
            });
            badgeLabel.Triggers.Add(trigArchivedText);

            var trigInactiveText = new DataTrigger(typeof(Label))
            {
                Binding = new Microsoft.Maui.Controls.Binding("StatusKey"),
                Value = "inactive",
            };
            trigInactiveText.Setters.Add(new Setter
            {
                Property = Label.TextColorProperty,
                Value = (Color)FindResource("OrangeAccent"),
            });
            badgeLabel.Triggers.Add(trigInactiveText);

            badgeBorder.Content = badgeLabel;
            centerStack.Children.Add(badgeBorder);
            grid.Children.Add(centerStack);

            // Col 2 — chevron
            var icon2 = new Galnovex.Mobile.Controls.MobileLucideIcon
            {
                Icon = "chevron-right",
                Size = 20,
                Color = (Color)FindResource("Gray400"),
                VerticalOptions = LayoutOptions.Center,
            };
            // Column 2 is the trailing Auto column, so the chevron stays at the card's right edge.
            Grid.SetColumn(icon2, 2);
            grid.Children.Add(icon2);

            border.Content = grid;
            // The outer Border is the template's root view, so its padding, card style and tap
            // recognizer cover the whole grid.
            return border;
        });
    }
}
