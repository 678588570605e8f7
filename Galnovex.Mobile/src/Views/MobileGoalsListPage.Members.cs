/*
 * Declares the goals list's named controls, which the C# view assigns, and builds the goal card
 * used for each item. Each card binds its labels and progress bar to the item's properties and
 * forwards a tap, carrying the item as its parameter, to OnGoalTapped.
 */
using Galnovex.Mobile.Controls;

namespace Galnovex.Mobile.Views;

/// <summary>The goals list's named elements (built by the C# view in MobileGoalsListPage.View.xaml.cs) and its goal card template.</summary>
public partial class MobileGoalsListPage
{
    /// <summary>
    /// These fields start as null! and hold the controls that the C# view creates.
    /// </summary>
    private RefreshView RefreshHost = null!;
    private MobileEmptyStateView EmptyStateView = null!;
    private Button CreateButton = null!, NewGoalEmptyButton = null!;
    private Label GoalsTitleLabel = null!, GoalsSubtitleLabel = null!, TotalSavedLabel = null!, SelectGoalHintLabel = null!,
        InProgressLabel = null!, TemporarilyLabel = null!, AchievedLabel = null!, InactiveLabel = null!, MyGoalsSectionLabel = null!;

    /// <summary>A goal card: title and status, progress bar and percentage, saved against target, date; a tap opens its actions.</summary>
    private View CreateGoalItemView()
    {
        // Builds a label bound to the given path, with the given font size and bold only when
        // asked.
        static Label Text(string path, double size, bool bold = false)
        {
            var label = new Label { FontSize = size, FontAttributes = bold ? FontAttributes.Bold : FontAttributes.None };
            label.SetBinding(Label.TextProperty, new Binding(path));
            return label;
        }

        var title = Text("Title", 16, bold: true);
        var status = Text("StatusLabel", 12);
        // Status goes in the Auto column on the right, while the title fills the Star column.
        Grid.SetColumn(status, 1);
        var progress = new ProgressBar();
        // ProgressFraction feeds ProgressBar.Progress, which runs from 0 to 1. For example, 0.25
        // fills a quarter of the bar.
        progress.SetBinding(ProgressBar.ProgressProperty, new Binding("ProgressFraction"));
        // The colours and the card style are looked up by resource key, so they follow the app's
        // resource dictionaries.
        progress.SetValue(ProgressBar.ProgressColorProperty, Resource("GalnovexTeal"));
        var percent = Text("ProgressDisplay", 12, bold: true);
        Grid.SetColumn(percent, 1);
        var target = Text("TargetLabel", 12);
        Grid.SetColumn(target, 1);
        var date = Text("DateLabel", 12);
        date.SetValue(Label.TextColorProperty, Resource("InkMuted"));

        var card = new Border
        {
            Style = (Style)Resource("MobileCard"),
            Padding = new Thickness(14),
            Content = new VerticalStackLayout
            {
                Spacing = 6,
                Children =
                {
                    new Grid { ColumnDefinitions = { new(GridLength.Star), new(GridLength.Auto) }, Children = { title, status } },
                    new Grid { ColumnDefinitions = { new(GridLength.Star), new(GridLength.Auto) }, ColumnSpacing = 8, Children = { progress, percent } },
                    new Grid { ColumnDefinitions = { new(GridLength.Star), new(GridLength.Auto) }, Children = { Text("CurrentLabel", 12), target } },
                    date,
                },
            },
        };
        var tap = new TapGestureRecognizer();
        // Binding to "." passes the whole goal item as the tap's parameter, and OnGoalTapped
        // receives it.
        tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
        // Each card gets its own recognizer with this handler.
        tap.Tapped += OnGoalTapped;
        card.GestureRecognizers.Add(tap);
        return card;
    }
}
