/*
 * Builds the goals page in code: a header with a create button, loading and error rows, a gradient
 * hero card showing the total saved with an archived toggle, four count tiles, and a goal list
 * with an empty state. Text and visibility come from bindings, while colors, styles and converters
 * are looked up through Resource.
 */
using Galnovex.Mobile.Controls;
using Microsoft.Maui.Controls.Shapes;

namespace Galnovex.Mobile.Views;

public partial class MobileGoalsListPage : ContentPage
{
    /// <summary>
    /// The main content hides while IsLoading is true, and the IsEmpty binding shows either the
    /// empty state or the goal list.
    /// </summary>
    private void InitializeComponent()
    {
        Title = "Objetivos";
        SetValue(BackgroundColorProperty, Resource("Gray100"));

        GoalsTitleLabel = new Label { Text = "OBJETIVOS", Style = (Style)Resource("MobileScreenTitle") };
        GoalsSubtitleLabel = new Label
        {
            Text = "Convierte tus planes financieros en metas medibles.",
            FontSize = 14,
            LineBreakMode = LineBreakMode.WordWrap
        };
        GoalsSubtitleLabel.SetValue(Label.TextColorProperty, Resource("InkMuted"));

        CreateButton = new Button
        {
            Text = "+ Nuevo",
            Style = (Style)Resource("MobilePrimaryButton"),
            VerticalOptions = LayoutOptions.Start,
            MinimumHeightRequest = 44,
            Padding = new Thickness(16, 0)
        };
        Grid.SetColumn(CreateButton, 1);
        CreateButton.Clicked += OnCreateClicked;

        var header = new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection(
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto)),
            ColumnSpacing = 12
        };
        header.Add(new VerticalStackLayout { Spacing = 4, Children = { GoalsTitleLabel, GoalsSubtitleLabel } });
        header.Add(CreateButton);

        var loadingIndicator = new ActivityIndicator();
        loadingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, new Binding("IsLoading"));
        loadingIndicator.SetValue(ActivityIndicator.ColorProperty, Resource("GalnovexTeal"));

        var errorLabel = new Label();
        errorLabel.SetBinding(Label.TextProperty, new Binding("ErrorMessage"));
        errorLabel.SetValue(Label.TextColorProperty, Resource("Danger"));
        errorLabel.SetBinding(IsVisibleProperty, new Binding("ErrorMessage", converter: (IValueConverter)Resource("StringHasValue")));

        TotalSavedLabel = new Label
        {
            Text = "TOTAL AHORRADO",
            FontSize = 12,
            FontAttributes = FontAttributes.Bold,
            TextColor = Color.FromArgb("#E8F8F4"),
            CharacterSpacing = 1.2
        };
        var totalSavedValueLabel = new Label { Style = (Style)Resource("MobileMoneyHero") };
        totalSavedValueLabel.SetBinding(Label.TextProperty, new Binding("TotalSavedLabel"));

        var archivedToggle = new Border
        {
            Stroke = new SolidColorBrush(new Color(1f, 1f, 1f, 0.6f)),
            StrokeThickness = 1,
            BackgroundColor = Colors.Transparent,
            Padding = new Thickness(14, 10),
            MinimumHeightRequest = 44,
            HorizontalOptions = LayoutOptions.Start,
            StrokeShape = new RoundRectangle { CornerRadius = 12 }
        };
        var toggleTap = new TapGestureRecognizer();
        toggleTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("ToggleIncludeArchivedCommand"));
        archivedToggle.GestureRecognizers.Add(toggleTap);

        var folderIcon = new MobileLucideIcon { VerticalOptions = LayoutOptions.Center };
        folderIcon.SetValue(MobileLucideIcon.IconProperty, "folder");
        folderIcon.SetValue(MobileLucideIcon.SizeProperty, 16d);
        folderIcon.SetValue(MobileLucideIcon.ColorProperty, Colors.White);

        var archivedToggleText = new Label
        {
            FontSize = 14,
            FontAttributes = FontAttributes.Bold,
            TextColor = Colors.White,
            VerticalOptions = LayoutOptions.Center
        };
        archivedToggleText.SetBinding(Label.TextProperty, new Binding("ArchivedToggleLabel"));
        archivedToggle.Content = new HorizontalStackLayout { Spacing = 8, Children = { folderIcon, archivedToggleText } };

        var startStop = new GradientStop { Offset = 0f };
        startStop.SetValue(GradientStop.ColorProperty, Resource("GalnovexTeal"));
        var endStop = new GradientStop { Offset = 1f };
        endStop.SetValue(GradientStop.ColorProperty, Resource("GreenDeep"));
        var heroGradient = new LinearGradientBrush { StartPoint = new Point(0, 0), EndPoint = new Point(1, 1) };
        heroGradient.GradientStops.Add(startStop);
        heroGradient.GradientStops.Add(endStop);

        var heroCard = new Border
        {
            Style = (Style)Resource("MobileCapitalHero"),
            HorizontalOptions = LayoutOptions.Fill,
            Background = heroGradient,
            Content = new VerticalStackLayout
            {
                Padding = new Thickness(20, 18),
                Spacing = 16,
                Children =
                {
                    new VerticalStackLayout { Spacing = 4, Children = { TotalSavedLabel, totalSavedValueLabel } },
                    archivedToggle
                }
            }
        };

        var infoBadge = new Border
        {
            WidthRequest = 22,
            HeightRequest = 22,
            StrokeThickness = 0,
            StrokeShape = new RoundRectangle { CornerRadius = 11 },
            VerticalOptions = LayoutOptions.Start,
            Content = new Label
            {
                Text = "i",
                FontSize = 13,
                FontAttributes = FontAttributes.Bold,
                TextColor = Colors.White,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            }
        };
        infoBadge.SetValue(BackgroundColorProperty, Resource("GalnovexTeal"));

        SelectGoalHintLabel = new Label
        {
            Text = "Selecciona un objetivo para administrarlo.",
            FontSize = 14,
            LineBreakMode = LineBreakMode.WordWrap,
            VerticalOptions = LayoutOptions.Center
        };
        SelectGoalHintLabel.SetValue(Label.TextColorProperty, Resource("Ink"));

        var hintCard = new Border
        {
            StrokeThickness = 0,
            Padding = new Thickness(12, 10),
            StrokeShape = new RoundRectangle { CornerRadius = 12 },
            Content = new HorizontalStackLayout { Spacing = 8, Children = { infoBadge, SelectGoalHintLabel } }
        };
        hintCard.SetValue(BackgroundColorProperty, Resource("GreenSoft"));

        InProgressLabel = CreateTileCaption("En progreso");
        TemporarilyLabel = CreateTileCaption("Temporalmente");
        AchievedLabel = CreateTileCaption("Alcanzados");
        InactiveLabel = CreateTileCaption("Inactivos");

        var summaryGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection(
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star)),
            ColumnSpacing = 8,
            RowSpacing = 0
        };
        summaryGrid.Add(CreateSummaryTile(0, "target", "GalnovexTeal", "ActiveCount", "Activos ({0})", InProgressLabel));
        summaryGrid.Add(CreateSummaryTile(1, "clock", "OrangeAccent", "PausedCount", "Pausados ({0})", TemporarilyLabel));
        summaryGrid.Add(CreateSummaryTile(2, "check-circle", "GalnovexBlue", "CompletedCount", "Completados ({0})", AchievedLabel));
        summaryGrid.Add(CreateSummaryTile(3, "folder", "GalnovexBrand", "ArchivedCount", "Archivados ({0})", InactiveLabel));

        MyGoalsSectionLabel = new Label
        {
            Text = "MIS OBJETIVOS",
            FontSize = 12,
            FontAttributes = FontAttributes.Bold,
            CharacterSpacing = 1.1
        };
        MyGoalsSectionLabel.SetValue(Label.TextColorProperty, Resource("InkMuted"));

        EmptyStateView = new MobileEmptyStateView();
        EmptyStateView.SetValue(MobileEmptyStateView.GlyphProperty, "◎");
        EmptyStateView.SetValue(MobileEmptyStateView.TitleProperty, "Aún no tienes objetivos");
        EmptyStateView.SetValue(MobileEmptyStateView.MessageProperty, "Define una meta financiera y empieza a construirla.");
        EmptyStateView.SetBinding(IsVisibleProperty, new Binding("IsEmpty"));

        NewGoalEmptyButton = new Button { Text = "+ Nuevo objetivo", Style = (Style)Resource("MobilePrimaryButton") };
        NewGoalEmptyButton.Clicked += OnCreateClicked;
        NewGoalEmptyButton.SetBinding(IsVisibleProperty, new Binding("IsEmpty"));

        var goalsList = new VerticalStackLayout { Spacing = 10 };
        goalsList.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("Goals"));
        goalsList.SetBinding(IsVisibleProperty, new Binding("IsEmpty", converter: (IValueConverter)Resource("InvertedBool")));
        BindableLayout.SetItemTemplate(goalsList, new DataTemplate(CreateGoalItemView));

        var goalsSection = new VerticalStackLayout
        {
            Spacing = 10,
            Children = { MyGoalsSectionLabel, EmptyStateView, NewGoalEmptyButton, goalsList }
        };

        var mainContent = new VerticalStackLayout
        {
            Spacing = 16,
            Children = { heroCard, hintCard, summaryGrid, goalsSection }
        };
        mainContent.SetBinding(IsVisibleProperty, new Binding("IsLoading", converter: (IValueConverter)Resource("InvertedBool")));

        var content = new VerticalStackLayout
        {
            Padding = new Thickness(20, 16, 20, 40),
            Spacing = 16,
            Children = { header, loadingIndicator, errorLabel, mainContent }
        };

        RefreshHost = new RefreshView { Content = new ScrollView { Content = content } };
        RefreshHost.SetValue(RefreshView.RefreshColorProperty, Resource("GalnovexTeal"));

        Content = RefreshHost;
    }

    private Label CreateTileCaption(string text)
    {
        var caption = new Label { Text = text, FontSize = 10 };
        caption.SetValue(Label.TextColorProperty, Resource("InkMuted"));
        return caption;
    }

    private Border CreateSummaryTile(int column, string icon, string iconColorKey, string countPath, string countFormat, Label caption)
    {
        var tileIcon = new MobileLucideIcon { HorizontalOptions = LayoutOptions.Start };
        tileIcon.SetValue(MobileLucideIcon.IconProperty, icon);
        tileIcon.SetValue(MobileLucideIcon.SizeProperty, 16d);
        tileIcon.SetValue(MobileLucideIcon.ColorProperty, Resource(iconColorKey));

        var countLabel = new Label
        {
            FontSize = 11,
            FontAttributes = FontAttributes.Bold,
            LineBreakMode = LineBreakMode.TailTruncation
        };
        // For example, an ActiveCount of 3 with "Activos ({0})" shows "Activos (3)".
        countLabel.SetBinding(Label.TextProperty, new Binding(countPath, stringFormat: countFormat));
        countLabel.SetValue(Label.TextColorProperty, Resource("Ink"));

        var tile = new Border
        {
            Style = (Style)Resource("MobileSummaryTile"),
            Content = new VerticalStackLayout { Spacing = 2, Children = { tileIcon, countLabel, caption } }
        };
        // Without this column, every tile would stack in column 0 of the four-column summary grid.
        Grid.SetColumn(tile, column);
        return tile;
    }

    private object Resource(string key)
    {
        if (Resources.TryGetValue(key, out var value))
        {
            return value;
        }

        // Keys missing from the page's own resources fall back to the application's resources.
        if (Microsoft.Maui.Controls.Application.Current is { } app && app.Resources.TryGetValue(key, out value))
        {
            return value;
        }

        // A key found in neither dictionary throws during InitializeComponent.
        throw new KeyNotFoundException($"Static resource '{key}' not found.");
    }
}
