/*
 * Builds the journal page's whole visual tree in code and binds it by property name to the page's
 * binding context. InitializeComponent stacks a header with a create button, a fixed banner, three
 * filter pickers, a loading indicator, an error label and a body with summary tiles and the entry
 * list, all in a scroll view inside a pull-to-refresh host. Visibility follows bindings: the body
 * hides while IsLoading is true, and the empty state and the list swap on IsEmpty through the
 * InvertedBool converter. Each resource here is read from the application dictionary through
 * Resource<T>, so every key must exist before the page is built.
 */
namespace Galnovex.Mobile.Views;

using System.Diagnostics.CodeAnalysis;
using Galnovex.Mobile.Controls;
using Microsoft.Maui.Controls.Shapes;

[QueryProperty(nameof(SectionText), "section")]
public partial class MobileJournalPage : ContentPage
{
    /// <summary>
    /// Assigned only in InitializeComponent; the other controls stay locals because only bindings
    /// reach them.
    /// </summary>
    private RefreshView RefreshHost;
    private Button CreateButton;
    private Label BannerTitleLabel;
    private Label BannerSubtitleLabel;
    /// <summary>
    /// The section picker raises OnSectionChanged, while the mood and tag pickers share
    /// OnFilterChanged.
    /// </summary>
    private Picker SectionPicker;

    /// <summary>
    /// The attribute tells the nullable analysis that these five fields are assigned once this
    /// method returns, so the constructor needs no null checks after calling it.
    /// </summary>
    [MemberNotNull(nameof(RefreshHost), nameof(CreateButton), nameof(BannerTitleLabel), nameof(BannerSubtitleLabel), nameof(SectionPicker))]
    private void InitializeComponent()
    {
        Title = "Diario";
        BackgroundColor = Resource<Color>("Gray100");

        var eyebrowLabel = new Label
        {
            FontSize = 11,
            FontAttributes = FontAttributes.Bold,
            TextColor = Resource<Color>("GalnovexTeal"),
            CharacterSpacing = 1.2
        };
        eyebrowLabel.SetBinding(Label.TextProperty, new Binding("Eyebrow"));

        var titleLabel = new Label
        {
            Style = Resource<Style>("MobileScreenTitle")
        };
        titleLabel.SetBinding(Label.TextProperty, new Binding("Title"));

        var subtitleLabel = new Label
        {
            FontSize = 14,
            TextColor = Resource<Color>("InkMuted"),
            LineBreakMode = LineBreakMode.WordWrap
        };
        subtitleLabel.SetBinding(Label.TextProperty, new Binding("Subtitle"));

        var headerText = new VerticalStackLayout { Spacing = 4 };
        headerText.Children.Add(eyebrowLabel);
        headerText.Children.Add(titleLabel);
        headerText.Children.Add(subtitleLabel);

        CreateButton = new Button
        {
            Text = "+ Entrada",
            Style = Resource<Style>("MobilePrimaryButton"),
            WidthRequest = 118,
            VerticalOptions = LayoutOptions.Start
        };
        CreateButton.Clicked += OnCreateClicked;
        Grid.SetColumn(CreateButton, 1);

        var header = new Grid
        {
            ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto) },
            ColumnSpacing = 12
        };
        header.Children.Add(headerText);
        header.Children.Add(CreateButton);

        var bannerIcon = CreateIcon("notebook-pen", 20d, "GalnovexTeal");
        bannerIcon.HorizontalOptions = LayoutOptions.Center;

        var bannerIconHost = new Border
        {
            WidthRequest = 44,
            HeightRequest = 44,
            BackgroundColor = new Color(1f, 1f, 1f, 0.2f),
            StrokeThickness = 0,
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(22) },
            VerticalOptions = LayoutOptions.Start,
            Content = bannerIcon
        };

        BannerTitleLabel = new Label
        {
            Text = "Escribe hoy, construye tu mejor versión",
            FontSize = 15,
            FontAttributes = FontAttributes.Bold,
            TextColor = Resource<Color>("Ink"),
            LineBreakMode = LineBreakMode.WordWrap
        };

        BannerSubtitleLabel = new Label
        {
            Text = "Un pequeño registro, un gran progreso.",
            FontSize = 13,
            TextColor = Resource<Color>("InkMuted"),
            LineBreakMode = LineBreakMode.WordWrap
        };

        var bannerText = new VerticalStackLayout
        {
            Spacing = 4,
            VerticalOptions = LayoutOptions.Center
        };
        Grid.SetColumn(bannerText, 1);
        bannerText.Children.Add(BannerTitleLabel);
        bannerText.Children.Add(BannerSubtitleLabel);

        var bannerGrid = new Grid
        {
            ColumnDefinitions = { new ColumnDefinition(GridLength.Auto), new ColumnDefinition(GridLength.Star) },
            ColumnSpacing = 12
        };
        bannerGrid.Children.Add(bannerIconHost);
        bannerGrid.Children.Add(bannerText);

        var banner = new Border
        {
            BackgroundColor = Resource<Color>("GreenSoft"),
            StrokeThickness = 0,
            Padding = new Thickness(16, 14),
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(16) },
            Content = bannerGrid
        };

        SectionPicker = CreateFilterPicker("Sections", "SelectedSectionItem", "Sección", OnSectionChanged);
        var moodPicker = CreateFilterPicker("MoodFilters", "SelectedMoodFilter", "Ánimo", OnFilterChanged);
        var tagPicker = CreateFilterPicker("TagFilters", "SelectedTagFilter", "Etiqueta", OnFilterChanged);

        var moodShell = CreatePickerShell(moodPicker);
        var tagShell = CreatePickerShell(tagPicker);
        Grid.SetColumn(tagShell, 1);

        var filterGrid = new Grid
        {
            ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Star) },
            ColumnSpacing = 8
        };
        filterGrid.Children.Add(moodShell);
        filterGrid.Children.Add(tagShell);

        var filters = new VerticalStackLayout { Spacing = 8 };
        filters.Children.Add(CreatePickerShell(SectionPicker));
        filters.Children.Add(filterGrid);

        var loadingIndicator = new ActivityIndicator
        {
            Color = Resource<Color>("GalnovexTeal")
        };
        loadingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, new Binding("IsLoading"));

        var errorLabel = new Label
        {
            TextColor = Resource<Color>("Danger")
        };
        errorLabel.SetBinding(Label.TextProperty, new Binding("ErrorMessage"));
        errorLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("ErrorMessage", converter: Resource<IValueConverter>("StringHasValue")));

        var totalValueLabel = new Label
        {
            FontSize = 20,
            FontAttributes = FontAttributes.Bold,
            TextColor = Resource<Color>("GalnovexTeal")
        };
        totalValueLabel.SetBinding(Label.TextProperty, new Binding("SummaryTotal"));

        var totalTile = new Border
        {
            Style = Resource<Style>("MobileSummaryTile"),
            Content = new VerticalStackLayout
            {
                Spacing = 4,
                Children =
                {
                    CreateTileCaption("book-open", "GalnovexTeal", "Entradas"),
                    totalValueLabel,
                    new Label
                    {
                        Text = "Tu memoria personal",
                        FontSize = 11,
                        TextColor = Resource<Color>("Gray500"),
                        LineBreakMode = LineBreakMode.WordWrap
                    }
                }
            }
        };

        var monthValueLabel = new Label
        {
            FontSize = 20,
            FontAttributes = FontAttributes.Bold,
            TextColor = Resource<Color>("GalnovexBrand")
        };
        monthValueLabel.SetBinding(Label.TextProperty, new Binding("SummaryMonth"));

        var monthTile = new Border
        {
            Style = Resource<Style>("MobileSummaryTile"),
            Content = new VerticalStackLayout
            {
                Spacing = 4,
                Children =
                {
                    CreateTileCaption("calendar", "GalnovexBrand", "Este mes"),
                    monthValueLabel,
                    new Label
                    {
                        Text = "Entradas registradas",
                        FontSize = 11,
                        TextColor = Resource<Color>("Gray500"),
                        LineBreakMode = LineBreakMode.WordWrap
                    }
                }
            }
        };
        Grid.SetColumn(monthTile, 1);

        var lastValueLabel = new Label
        {
            FontSize = 12,
            FontAttributes = FontAttributes.Bold,
            TextColor = Resource<Color>("Ink"),
            LineBreakMode = LineBreakMode.TailTruncation,
            MaxLines = 2
        };
        lastValueLabel.SetBinding(Label.TextProperty, new Binding("SummaryLast"));

        var lastTile = new Border
        {
            Style = Resource<Style>("MobileSummaryTile"),
            Content = new VerticalStackLayout
            {
                Spacing = 4,
                Children =
                {
                    CreateTileCaption("clock", "OrangeAccent", "Última"),
                    lastValueLabel
                }
            }
        };
        Grid.SetColumn(lastTile, 2);
        lastTile.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowSummaryLast"));

        var summaryGrid = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star)
            },
            ColumnSpacing = 8
        };
        summaryGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowSummary"));
        summaryGrid.Children.Add(totalTile);
        summaryGrid.Children.Add(monthTile);
        summaryGrid.Children.Add(lastTile);

        var entriesHeader = new Label
        {
            Text = "MIS ENTRADAS",
            FontSize = 12,
            FontAttributes = FontAttributes.Bold,
            TextColor = Resource<Color>("InkMuted"),
            CharacterSpacing = 1.1
        };

        var emptyState = new MobileEmptyStateView();
        emptyState.SetValue(MobileEmptyStateView.GlyphProperty, "◎");
        emptyState.SetValue(MobileEmptyStateView.TitleProperty, "Tu diario está vacío");
        emptyState.SetValue(MobileEmptyStateView.MessageProperty, "Registra tu primera entrada y empieza a construir tu memoria personal.");
        emptyState.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsEmpty"));

        var emptyCreateButton = new Button
        {
            Text = "+ Crear entrada",
            Style = Resource<Style>("MobilePrimaryButton")
        };
        emptyCreateButton.Clicked += OnCreateClicked;
        emptyCreateButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsEmpty"));

        var entriesList = new VerticalStackLayout { Spacing = 10 };
        entriesList.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("Entries"));
        entriesList.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsEmpty", converter: Resource<IValueConverter>("InvertedBool")));
        BindableLayout.SetItemTemplate(entriesList, new DataTemplate(LoadEntryTemplate));

        var entriesSection = new VerticalStackLayout { Spacing = 10 };
        entriesSection.Children.Add(entriesHeader);
        entriesSection.Children.Add(emptyState);
        entriesSection.Children.Add(emptyCreateButton);
        entriesSection.Children.Add(entriesList);

        var body = new VerticalStackLayout { Spacing = 16 };
        body.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsLoading", converter: Resource<IValueConverter>("InvertedBool")));
        body.Children.Add(summaryGrid);
        body.Children.Add(entriesSection);

        var content = new VerticalStackLayout
        {
            Padding = new Thickness(20, 16, 20, 88),
            Spacing = 16
        };
        content.Children.Add(header);
        content.Children.Add(banner);
        content.Children.Add(filters);
        content.Children.Add(loadingIndicator);
        content.Children.Add(errorLabel);
        content.Children.Add(body);

        RefreshHost = new RefreshView
        {
            RefreshColor = Resource<Color>("GalnovexTeal"),
            Content = new ScrollView { Content = content }
        };

        Content = RefreshHost;
    }

    /// <summary>
    /// Microsoft.Maui.Controls.Application.Current and every key must exist when the page is built; a missing key throws,
    /// and a wrong type fails the cast.
    /// </summary>
    private static T Resource<T>(string key) => (T)Microsoft.Maui.Controls.Application.Current!.Resources[key];

    /// <summary>
    /// Icons are always vertically centered; callers set horizontal alignment themselves.
    /// </summary>
    private static MobileLucideIcon CreateIcon(string icon, double size, string colorKey)
    {
        var iconView = new MobileLucideIcon
        {
            VerticalOptions = LayoutOptions.Center
        };
        iconView.SetValue(MobileLucideIcon.IconProperty, icon);
        iconView.SetValue(MobileLucideIcon.SizeProperty, size);
        iconView.SetValue(MobileLucideIcon.ColorProperty, Resource<Color>(colorKey));
        return iconView;
    }

    private static HorizontalStackLayout CreateTileCaption(string icon, string iconColorKey, string text)
    {
        return new HorizontalStackLayout
        {
            Spacing = 6,
            Children =
            {
                CreateIcon(icon, 14d, iconColorKey),
                new Label
                {
                    Text = text,
                    FontSize = 11,
                    TextColor = Resource<Color>("InkMuted"),
                    VerticalOptions = LayoutOptions.Center
                }
            }
        };
    }

    /// <summary>
    /// Each picker shows an item's Name, so every filter item must expose that property. Selection
    /// changes reach the handler after the two-way binding updates.
    /// </summary>
    private static Picker CreateFilterPicker(string itemsSourcePath, string selectedItemPath, string title, EventHandler selectionChanged)
    {
        var picker = new Picker();
        picker.SetBinding(Picker.ItemsSourceProperty, new Binding(itemsSourcePath));
        picker.ItemDisplayBinding = new Binding("Name");
        picker.SetBinding(Picker.SelectedItemProperty, new Binding(selectedItemPath));
        picker.SelectedIndexChanged += selectionChanged;
        // Title is set as a local value, so it wins over any Title the style might set.
        picker.Style = Resource<Style>("MobileFilterPicker");
        picker.Title = title;
        return picker;
    }

    /// <summary>
    /// The section shell spans the full width, while the mood and tag shells split a two-column
    /// grid.
    /// </summary>
    private static Border CreatePickerShell(Picker picker)
    {
        return new Border
        {
            Style = Resource<Style>("MobilePickerShell"),
            Content = picker
        };
    }
}
