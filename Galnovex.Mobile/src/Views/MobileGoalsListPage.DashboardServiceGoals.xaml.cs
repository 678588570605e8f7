/*
 * Shows a member's goals as tappable cards and passes a tapped goal's id to the view model's
 * SelectGoal. The constructor makes a MobileGoalsListViewModel the binding context, and
 * OnGoalTapped depends on that type being there. BuildGoalItemTemplate returns a DataTemplate
 * whose cards bind to each goal's Id, Title, Color, LucideIcon, DateLabel, StatusLabel,
 * ProgressDisplay, ProgressFraction, CurrentLabel and TargetLabel. Styles, colours and converters
 * come through FindResource, which checks the page's resources before the application's.
 */
using Galnovex.Mobile.Services;
using Galnovex.Mobile.Helpers;
using Galnovex.Mobile.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Controls.Shapes;

namespace Galnovex.Mobile.Views;

public partial class MobileGoalsListPage : ContentPage
{
    public MobileGoalsListPage(Galnovex.Application.Services.DashboardService dashboardService, MobileMemberSessionService memberSession)
    {
        InitializeComponent();
        // Set after InitializeComponent. The tap handler selects a goal only while the binding
        // context is this view model type.
        BindingContext = new MobileGoalsListViewModel(dashboardService, memberSession);
    }

    /// <summary>
    /// e.Parameter holds the CommandParameter bound to the item's Id. If it is not a Guid, or the
    /// binding context is another type, the tap does nothing.
    /// </summary>
    private void OnGoalTapped(object? sender, TappedEventArgs e)
    {
        if (e.Parameter is Guid id && BindingContext is MobileGoalsListViewModel vm)
            vm.SelectGoal(id);
    }

    /// <summary>
    /// A key defined on the page wins over the same key in application resources. It returns null
    /// when neither dictionary has the key, so a missing style, colour or converter arrives as null
    /// instead of throwing.
    /// </summary>
    private object? FindResource(string key)
    {
        if (Resources.TryGetValue(key, out var value))
            return value;
        // When Application.Current is null, the comparison with true is false and the lookup falls
        // through to null.
        if (Microsoft.Maui.Controls.Application.Current?.Resources.TryGetValue(key, out value) == true)
            return value;
        return null;
    }

    private DataTemplate BuildGoalItemTemplate()
    {
        // The factory runs for each item the list creates. Every card therefore gets its own
        // controls, gesture recognizer and name scope, and none are shared between goals.
        return new DataTemplate(() =>
        {
            var card = new Border();
            card.SetValue(VisualElement.StyleProperty, FindResource("MobileCard"));
            card.SetValue(Border.PaddingProperty, new Thickness(16d));

            var tap = new TapGestureRecognizer();
            // Every card hooks the same page handler, which tells goals apart only by the bound
            // parameter.
            tap.Tapped += OnGoalTapped;
            // "Id" binds the goal's Guid as the tap parameter, so the handler receives the id it
            // selects by.
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("Id"));
            card.GestureRecognizers.Add(tap);

            // The icon and chevron columns size to their content, and the star column for the
            // details takes whatever width is left.
            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection(
                    new ColumnDefinition(GridLength.Auto),
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Auto)),
                ColumnSpacing = 12d
            };

            var iconBox = new Border
            {
                WidthRequest = 44d,
                HeightRequest = 44d,
                StrokeThickness = 0d,
                StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(14d, 14d, 14d, 14d) },
                VerticalOptions = LayoutOptions.Start
            };
            // The "as" cast yields null if the key is missing or holds something other than a
            // converter, and the binding is then made without one.
            iconBox.SetBinding(VisualElement.BackgroundColorProperty,
                new Binding("Color", converter: FindResource("HexToSoftColor") as IValueConverter));

            var goalIcon = new MobileLucideIcon
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            goalIcon.SetBinding(MobileLucideIcon.IconProperty, new Binding("LucideIcon"));
            goalIcon.SetValue(MobileLucideIcon.SizeProperty, 20d);
            goalIcon.SetBinding(MobileLucideIcon.ColorProperty,
                new Binding("Color", converter: FindResource("HexToColor") as IValueConverter));
            iconBox.Content = goalIcon;
            grid.Children.Add(iconBox);

            var details = new VerticalStackLayout { Spacing = 6d };
            // Column 1 puts the details between the icon (column 0, the default) and the chevron.
            Grid.SetColumn(details, 1);

            var titleLabel = new Label
            {
                FontSize = 17d,
                FontAttributes = FontAttributes.Bold,
                LineBreakMode = LineBreakMode.TailTruncation,
                MaxLines = 2
            };
            titleLabel.SetBinding(Label.TextProperty, new Binding("Title"));
            titleLabel.SetValue(Label.TextColorProperty, FindResource("Ink"));
            details.Children.Add(titleLabel);

            // The star column lets the date take the free space, which keeps the status label
            // pinned to the right edge.
            var dateRow = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection(
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Auto))
            };

            var dateStack = new HorizontalStackLayout { Spacing = 6d };
            var calendarIcon = new MobileLucideIcon();
            calendarIcon.SetValue(MobileLucideIcon.IconProperty, "calendar");
            calendarIcon.SetValue(MobileLucideIcon.SizeProperty, 14d);
            calendarIcon.SetValue(MobileLucideIcon.ColorProperty, FindResource("InkMuted"));
            dateStack.Children.Add(calendarIcon);

            var dateLabel = new Label { FontSize = 13d, VerticalOptions = LayoutOptions.Center };
            dateLabel.SetBinding(Label.TextProperty, new Binding("DateLabel"));
            dateLabel.SetValue(Label.TextColorProperty, FindResource("InkMuted"));
            dateStack.Children.Add(dateLabel);
            dateRow.Children.Add(dateStack);

            var statusLabel = new Label { FontSize = 12d, VerticalOptions = LayoutOptions.Center };
            Grid.SetColumn(statusLabel, 1);
            statusLabel.SetBinding(Label.TextProperty, new Binding("StatusLabel"));
            statusLabel.SetValue(Label.TextColorProperty, FindResource("InkMuted"));
            dateRow.Children.Add(statusLabel);
            details.Children.Add(dateRow);

            var progressLabel = new Label { FontSize = 15d, FontAttributes = FontAttributes.Bold };
            progressLabel.SetBinding(Label.TextProperty, new Binding("ProgressDisplay"));
            progressLabel.SetValue(Label.TextColorProperty, FindResource("GalnovexTeal"));
            details.Children.Add(progressLabel);

            var progressBar = new ProgressBar { HeightRequest = 6d };
            // ProgressBar works on a 0 to 1 scale, so a ProgressFraction of 0.25 fills a quarter
            // of the bar.
            progressBar.SetBinding(ProgressBar.ProgressProperty, new Binding("ProgressFraction"));
            progressBar.SetBinding(ProgressBar.ProgressColorProperty,
                new Binding("Color", converter: FindResource("HexToColor") as IValueConverter));
            progressBar.SetValue(VisualElement.BackgroundColorProperty, FindResource("Gray200"));
            details.Children.Add(progressBar);

            var amountsRow = new HorizontalStackLayout { Spacing = 4d };

            var currentLabel = new Label { FontSize = 15d, FontAttributes = FontAttributes.Bold };
            currentLabel.SetBinding(Label.TextProperty, new Binding("CurrentLabel"));
            currentLabel.SetValue(Label.TextColorProperty, FindResource("GalnovexTeal"));
            amountsRow.Children.Add(currentLabel);

            // The connecting word is fixed text, not bound. Its StyleId matches the name it is
            // registered under below.
            var ofWordLabel = new Label
            {
                StyleId = "OfWordLabel",
                Text = "de",
                FontSize = 14d,
                VerticalOptions = LayoutOptions.End
            };
            ofWordLabel.SetValue(Label.TextColorProperty, FindResource("InkMuted"));
            amountsRow.Children.Add(ofWordLabel);

            var targetLabel = new Label { FontSize = 14d, VerticalOptions = LayoutOptions.End };
            targetLabel.SetBinding(Label.TextProperty, new Binding("TargetLabel"));
            targetLabel.SetValue(Label.TextColorProperty, FindResource("InkMuted"));
            amountsRow.Children.Add(targetLabel);

            details.Children.Add(amountsRow);
            grid.Children.Add(details);

            var chevron = new MobileLucideIcon { VerticalOptions = LayoutOptions.Center };
            Grid.SetColumn(chevron, 2);
            chevron.SetValue(MobileLucideIcon.IconProperty, "chevron-right");
            chevron.SetValue(MobileLucideIcon.SizeProperty, 20d);
            chevron.SetValue(MobileLucideIcon.ColorProperty, FindResource("InkMuted"));
            grid.Children.Add(chevron);

            card.Content = grid;

            // Each card gets its own scope, so the "OfWordLabel" name can be registered once per
            // card without clashing with the same name in other cards or on the page.
            var nameScope = new NameScope();
            NameScope.SetNameScope(card, nameScope);
            ((INameScope)nameScope).RegisterName("OfWordLabel", ofWordLabel);

            // The card is the template's root, so the registered name resolves within this item
            // only.
            return card;
        });
    }
}
