/*
 * Builds, in code, the data template for a list item: a tappable card with an icon, a title and
 * subtitle, a status badge and a chevron, bound to the item's MetaIcon, Title, Subtitle, Badge and
 * StatusKey properties. Styles and colors come from FindResource, which checks the page's
 * resources before the application's. Status colors are applied by DataTriggers from
 * CreateStatusTrigger, each matching StatusKey against one fixed string. A tap raises OnItemTapped
 * with the item attached as the gesture's parameter.
 */
#nullable disable
using System;
using Galnovex.Mobile.Controls;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
namespace Galnovex.Mobile.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class MobileFinancialOriginsPage : ContentPage
{
    public MobileFinancialOriginsPage()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The factory lambda runs once for each card the list creates, so each card gets its own
    /// gesture recognizer, triggers and resource lookups rather than sharing them.
    /// </summary>
    private DataTemplate CreateOriginItemTemplate()
    {
        return new DataTemplate(() =>
        {
            var card = new Border
            {
                Style = FindResource("MobileCard") as Style,
                Padding = new Thickness(14)
            };

            var tapGesture = new TapGestureRecognizer();
            tapGesture.Tapped += OnItemTapped;
            // The "." path binds the card's whole BindingContext, meaning the item itself, so the
            // tap handler can tell which item was tapped.
            tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
            card.GestureRecognizers.Add(tapGesture);

            // Auto, star and auto columns let the text column take whatever width is left after
            // the icon and status, so long titles truncate instead of pushing the badge off the
            // card.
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

            var iconHost = new Border
            {
                WidthRequest = 44,
                HeightRequest = 44,
                StrokeThickness = 0,
                StrokeShape = new RoundRectangle { CornerRadius = 14 },
                VerticalOptions = LayoutOptions.Center
            };
            // FindResource returns a plain object, so SetValue is used here; a missing key sets
            // null instead of a color.
            iconHost.SetValue(VisualElement.BackgroundColorProperty, FindResource("GreenSoft"));

            var icon = new MobileLucideIcon
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            icon.SetBinding(MobileLucideIcon.IconProperty, "MetaIcon");
            icon.SetValue(MobileLucideIcon.SizeProperty, 20d);
            icon.SetValue(MobileLucideIcon.ColorProperty, FindResource("GalnovexTeal"));
            iconHost.Content = icon;
            grid.Children.Add(iconHost);

            var textStack = new VerticalStackLayout
            {
                Spacing = 3,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(textStack, 1);

            var titleLabel = new Label
            {
                FontSize = 16,
                FontAttributes = FontAttributes.Bold,
                LineBreakMode = LineBreakMode.TailTruncation,
                MaxLines = 2
            };
            titleLabel.SetBinding(Label.TextProperty, "Title");
            titleLabel.SetValue(Label.TextColorProperty, FindResource("Ink"));
            textStack.Children.Add(titleLabel);

            var subtitleLabel = new Label
            {
                FontSize = 13,
                LineBreakMode = LineBreakMode.TailTruncation,
                MaxLines = 2
            };
            subtitleLabel.SetBinding(Label.TextProperty, "Subtitle");
            subtitleLabel.SetValue(Label.TextColorProperty, FindResource("InkMuted"));
            // The subtitle row is hidden whenever the StringHasValue converter reports no value,
            // so the title is left on its own.
            subtitleLabel.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("Subtitle", converter: FindResource("StringHasValue") as IValueConverter));
            textStack.Children.Add(subtitleLabel);
            grid.Children.Add(textStack);

            var statusStack = new VerticalStackLayout
            {
                Spacing = 6,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End
            };
            Grid.SetColumn(statusStack, 2);

            var badge = new Border
            {
                Padding = new Thickness(8, 4),
                HorizontalOptions = LayoutOptions.End,
                StrokeThickness = 0,
                StrokeShape = new RoundRectangle { CornerRadius = 8 }
            };
            // Green is the default; only "archived" and "inactive" replace it. Any other
            // StatusKey, such as "active" or an unknown value, keeps green.
            badge.SetValue(VisualElement.BackgroundColorProperty, FindResource("GreenSoft"));
            badge.Triggers.Add(CreateStatusTrigger(typeof(Border), "archived", VisualElement.BackgroundColorProperty, "Gray100"));
            badge.Triggers.Add(CreateStatusTrigger(typeof(Border), "inactive", VisualElement.BackgroundColorProperty, "OrangeSoft"));

            var badgeLabel = new Label
            {
                FontSize = 11,
                FontAttributes = FontAttributes.Bold
            };
            badgeLabel.SetBinding(Label.TextProperty, "Badge");
            // The label has no base text color, so a StatusKey outside these three leaves the
            // label's default color.
            badgeLabel.Triggers.Add(CreateStatusTrigger(typeof(Label), "active", Label.TextColorProperty, "GalnovexTeal"));
            badgeLabel.Triggers.Add(CreateStatusTrigger(typeof(Label), "archived", Label.TextColorProperty, "InkMuted"));
            badgeLabel.Triggers.Add(CreateStatusTrigger(typeof(Label), "inactive", Label.TextColorProperty, "OrangeAccent"));
            badge.Content = badgeLabel;
            statusStack.Children.Add(badge);

            var chevron = new MobileLucideIcon
            {
                HorizontalOptions = LayoutOptions.End
            };
            // The chevron is not bound; every card shows the same icon.
            chevron.SetValue(MobileLucideIcon.IconProperty, "chevron-right");
            chevron.SetValue(MobileLucideIcon.SizeProperty, 18d);
            chevron.SetValue(MobileLucideIcon.ColorProperty, FindResource("Gray400"));
            statusStack.Children.Add(chevron);
            grid.Children.Add(statusStack);

            card.Content = grid;
            return card;
        });
    }

    /// <summary>
    /// The trigger fires only while StatusKey equals status exactly, so "Active" does not match
    /// "active". The resource is looked up once, when the trigger is built, and the setter keeps
    /// that value.
    /// </summary>
    private DataTrigger CreateStatusTrigger(Type targetType, string status, BindableProperty property, string resourceKey)
    {
        var trigger = new DataTrigger(targetType)
        {
            Binding = new Binding("StatusKey"),
            Value = status
        };
        trigger.Setters.Add(new Setter { Property = property, Value = FindResource(resourceKey) });
        return trigger;
    }

    private object FindResource(string key)
    {
        // Page resources are checked first, so a key defined on the page overrides the same key in
        // the application.
        if (Resources != null && Resources.TryGetValue(key, out var value))
            return value;
        // The "== true" also covers a missing Microsoft.Maui.Controls.Application.Current, since the null-conditional then
        // gives null.
        if (Microsoft.Maui.Controls.Application.Current?.Resources.TryGetValue(key, out value) == true)
            return value;
        // Callers get null for an unknown key: "as Style" then yields no style, and SetValue or a
        // Setter receives null.
        return null;
    }
}
