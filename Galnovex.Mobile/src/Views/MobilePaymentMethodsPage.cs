/*
 * Builds, in code, the card shown for each payment method on this page: an icon tile, a title with
 * optional detail, and a status badge above a chevron, all bound to the item's properties.
 * LoadDataTemplate creates a new element tree on every call and routes taps to the page's
 * OnItemTapped handler. Colors and converters come from Resource, which looks in the page's
 * resources before the application's. Badge colors change with the item's StatusKey through
 * DataTriggers that StatusTrigger builds.
 */
using System.Collections.Generic;
using Galnovex.Mobile.Controls;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;

namespace Galnovex.Mobile.Views;
public partial class MobilePaymentMethodsPage : ContentPage
{
    /// <summary>
    /// Keeps the owning page so that tap handlers and resource lookups resolve against that page
    /// instead of a global one.
    /// </summary>
    private sealed class PaymentMethodItemTemplate
    {
        private readonly MobilePaymentMethodsPage _page;

        public PaymentMethodItemTemplate(MobilePaymentMethodsPage page)
        {
            _page = page;
        }

        /// <summary>
        /// The object return type matches the factory delegate a MAUI DataTemplate accepts; each
        /// call returns a separate card whose bindings read from whatever item becomes its binding
        /// context.
        /// </summary>
        internal object LoadDataTemplate()
        {
            var card = new Border();
            card.SetValue(VisualElement.StyleProperty, Resource("MobileCard"));
            card.Padding = new Thickness(16);

            var tap = new TapGestureRecognizer();
            tap.Tapped += _page.OnItemTapped;
            // Binding "." passes the bound item itself as the command parameter, so OnItemTapped
            // receives the payment method rather than a property of it.
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            card.GestureRecognizers.Add(tap);

            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection(
                    new ColumnDefinition(GridLength.Auto),
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Auto)),
                ColumnSpacing = 12
            };

            var iconTile = new Border
            {
                WidthRequest = 44,
                HeightRequest = 44,
                StrokeThickness = 0,
                StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(14, 14, 14, 14) },
                VerticalOptions = LayoutOptions.Start
            };
            // The tile uses the soft converter of the same Color hex that the icon below renders
            // at full strength.
            iconTile.SetBinding(VisualElement.BackgroundColorProperty,
                new Binding("Color", converter: (IValueConverter)Resource("HexToSoftColor")));

            var metaIcon = new MobileLucideIcon();
            metaIcon.SetBinding(MobileLucideIcon.IconProperty, new Binding("MetaIcon"));
            metaIcon.SetValue(MobileLucideIcon.SizeProperty, 20.0);
            metaIcon.SetBinding(MobileLucideIcon.ColorProperty,
                new Binding("Color", converter: (IValueConverter)Resource("HexToColor")));
            metaIcon.HorizontalOptions = LayoutOptions.Center;
            metaIcon.VerticalOptions = LayoutOptions.Center;
            iconTile.Content = metaIcon;
            grid.Children.Add(iconTile);

            var textStack = new VerticalStackLayout
            {
                Spacing = 4,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(textStack, 1);

            var titleLabel = new Label
            {
                FontSize = 17,
                FontAttributes = FontAttributes.Bold,
                LineBreakMode = LineBreakMode.TailTruncation,
                MaxLines = 2
            };
            titleLabel.SetBinding(Label.TextProperty, new Binding("Title"));
            titleLabel.SetValue(Label.TextColorProperty, Resource("Ink"));
            textStack.Children.Add(titleLabel);

            var detailLabel = new Label
            {
                FontSize = 14,
                LineBreakMode = LineBreakMode.WordWrap
            };
            detailLabel.SetBinding(Label.TextProperty, new Binding("Detail"));
            detailLabel.SetValue(Label.TextColorProperty, Resource("InkMuted"));
            // Detail also drives visibility through StringHasValue, so the label can be hidden
            // instead of taking up an empty line.
            detailLabel.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("Detail", converter: (IValueConverter)Resource("StringHasValue")));
            textStack.Children.Add(detailLabel);
            grid.Children.Add(textStack);

            var trailingStack = new VerticalStackLayout
            {
                Spacing = 6,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(trailingStack, 2);

            var badge = new Border
            {
                Padding = new Thickness(8, 4),
                HorizontalOptions = LayoutOptions.End,
                StrokeThickness = 0,
                StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(8, 8, 8, 8) }
            };
            // Green is the fallback background; only "archived" and "inactive" override it, so
            // "active" or any other status keeps green. For example, StatusKey "inactive" gives an
            // OrangeSoft badge with OrangeAccent text.
            badge.SetValue(VisualElement.BackgroundColorProperty, Resource("GreenSoft"));
            badge.Triggers.Add(StatusTrigger(typeof(Border), "archived", VisualElement.BackgroundColorProperty, "Gray100"));
            badge.Triggers.Add(StatusTrigger(typeof(Border), "inactive", VisualElement.BackgroundColorProperty, "OrangeSoft"));

            var badgeLabel = new Label
            {
                FontSize = 11,
                FontAttributes = FontAttributes.Bold
            };
            badgeLabel.SetBinding(Label.TextProperty, new Binding("Badge"));
            // Unlike the badge background, the text has no fallback color, so a StatusKey other
            // than these three leaves the label's default text color.
            badgeLabel.Triggers.Add(StatusTrigger(typeof(Label), "active", Label.TextColorProperty, "GalnovexTeal"));
            badgeLabel.Triggers.Add(StatusTrigger(typeof(Label), "archived", Label.TextColorProperty, "InkMuted"));
            badgeLabel.Triggers.Add(StatusTrigger(typeof(Label), "inactive", Label.TextColorProperty, "OrangeAccent"));
            badge.Content = badgeLabel;
            trailingStack.Children.Add(badge);

            var chevron = new MobileLucideIcon();
            chevron.SetValue(MobileLucideIcon.IconProperty, "chevron-right");
            chevron.SetValue(MobileLucideIcon.SizeProperty, 20.0);
            chevron.SetValue(MobileLucideIcon.ColorProperty, Resource("Gray400"));
            chevron.HorizontalOptions = LayoutOptions.End;
            trailingStack.Children.Add(chevron);
            grid.Children.Add(trailingStack);

            card.Content = grid;
            return card;
        }

        /// <summary>
        /// The setter's value is resolved here, when the template is built, so a missing resource
        /// key throws during card creation rather than when the trigger fires. The trigger applies
        /// only while StatusKey equals the given status string.
        /// </summary>
        private DataTrigger StatusTrigger(System.Type targetType, string status, BindableProperty property, string resourceKey)
        {
            var trigger = new DataTrigger(targetType)
            {
                Binding = new Binding("StatusKey"),
                Value = status
            };
            trigger.Setters.Add(new Setter { Property = property, Value = Resource(resourceKey) });
            return trigger;
        }

        /// <summary>
        /// Page resources are checked first, so a key defined on the page takes precedence over the
        /// same key in the application.
        /// </summary>
        private object Resource(string key)
        {
            if (_page.Resources.TryGetValue(key, out var value))
                return value;
            // Application.Current is checked for null before its resources are read.
            if (Microsoft.Maui.Controls.Application.Current != null && Microsoft.Maui.Controls.Application.Current.Resources.TryGetValue(key, out value))
                return value;
            // A missing key throws instead of returning null, so the failure surfaces when a card
            // is built, not later as a null style or converter.
            throw new KeyNotFoundException($"StaticResource not found for key {key}");
        }
    }
}
