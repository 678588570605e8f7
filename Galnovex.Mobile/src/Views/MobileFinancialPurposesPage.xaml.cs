/*
 * Builds the financial purposes screen in code and binds it by path to a
 * MobileModuleBoardViewModel. The screen shows a header, an explainer banner, loading, error and
 * flash messages, two summary count tiles and a create button, then either an empty state or the
 * list of purpose cards. The constructor must call InitializeComponent first, because that call
 * creates RefreshHost before the refresh command is attached. Data loads when the page appears and
 * again on pull-to-refresh. Layout resources here are read from the application only, while the
 * card template also checks the page's own resources.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.Maui.Controls.Shapes;
using Galnovex.Mobile.Controls;
using Galnovex.Mobile.Navigation;
using Galnovex.Mobile.Shared.ViewModels;

namespace Galnovex.Mobile.Views;

public partial class MobileFinancialPurposesPage : ContentPage
{
    const string ModuleKey = "financial-purposes";
    RefreshView RefreshHost;
    MobileEmptyStateView EmptyStateView;
    readonly MobileModuleBoardViewModel _viewModel;

    public MobileFinancialPurposesPage(MobileModuleBoardViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = _viewModel = viewModel;
        // Pull-to-refresh runs the view model's load and only then clears IsRefreshing, which
        // stops the spinner once the load has finished.
        RefreshHost.Command = new Command(async () =>
        {
            await _viewModel.LoadCommand.ExecuteAsync(null);
            RefreshHost.IsRefreshing = false;
        });
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // Refresh is turned off during the appearing load so a pull cannot start a second load at
        // the same time; the finally turns it back on even when the load throws.
        RefreshHost.IsEnabled = false;
        try
        {
            await MobileCatalogPageActions.LoadAsync(_viewModel, ModuleKey);
        }
        finally
        {
            RefreshHost.IsEnabled = true;
        }
    }

    async void OnCreateClicked(object? sender, EventArgs e) => await MobileNavigator.GoToSetupCatalogFormAsync(ModuleKey);

    async void OnItemTapped(object? sender, TappedEventArgs e) => await MobileCatalogPageActions.OnItemTappedAsync(this, _viewModel, e.Parameter);

    /// <summary>
    /// Each call builds a new card template and realizes it once, so every list item gets its own
    /// card view.
    /// </summary>
    object CreatePurposeItemView() => CreatePurposeCardTemplate().CreateContent();

    /// <summary>
    /// Assigns RefreshHost and EmptyStateView, which lets the constructor use RefreshHost right
    /// after the call.
    /// </summary>
    [MemberNotNull(nameof(RefreshHost), nameof(EmptyStateView))]
    void InitializeComponent()
    {
        Title = "Finalidades";
        BackgroundColor = (Color)Resource("Gray100");

        var content = new VerticalStackLayout
        {
            Padding = new Thickness(20, 16, 20, 40),
            Spacing = 16
        };

        var eyebrowLabel = new Label { Style = (Style)Resource("MobileSectionTitle") };
        eyebrowLabel.SetBinding(Label.TextProperty, "Eyebrow");

        var titleLabel = new Label { Style = (Style)Resource("MobileScreenTitle") };
        titleLabel.SetBinding(Label.TextProperty, "Title");

        var subtitleLabel = new Label
        {
            FontSize = 14,
            TextColor = (Color)Resource("InkMuted"),
            LineBreakMode = LineBreakMode.WordWrap
        };
        subtitleLabel.SetBinding(Label.TextProperty, "Subtitle");

        content.Children.Add(new VerticalStackLayout
        {
            Spacing = 4,
            Children = { eyebrowLabel, titleLabel, subtitleLabel }
        });

        var heroBadge = new Border
        {
            WidthRequest = 44,
            HeightRequest = 44,
            BackgroundColor = Colors.White.WithAlpha(0.2f),
            StrokeThickness = 0,
            StrokeShape = new RoundRectangle { CornerRadius = 22 },
            VerticalOptions = LayoutOptions.Start,
            Content = CreateIcon("target", 22, Colors.White)
        };

        var heroText = new VerticalStackLayout
        {
            Spacing = 4,
            VerticalOptions = LayoutOptions.Center,
            Children =
            {
                new Label
                {
                    Text = "¿Qué son las finalidades?",
                    FontSize = 17,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = Colors.White
                },
                new Label
                {
                    Text = "Son los grandes propósitos que dan dirección a tu planificación financiera.",
                    FontSize = 14,
                    TextColor = Color.FromArgb("#E8F8F4"),
                    LineBreakMode = LineBreakMode.WordWrap
                }
            }
        };
        Grid.SetColumn(heroText, 1);

        content.Children.Add(new Border
        {
            Style = (Style)Resource("MobileCapitalHero"),
            HorizontalOptions = LayoutOptions.Fill,
            Background = new LinearGradientBrush
            {
                StartPoint = new Point(0, 0),
                EndPoint = new Point(1, 1),
                GradientStops =
                {
                    new GradientStop((Color)Resource("GalnovexTeal"), 0f),
                    new GradientStop((Color)Resource("GreenDeep"), 1f)
                }
            },
            Content = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition(GridLength.Auto),
                    new ColumnDefinition(GridLength.Star)
                },
                Padding = new Thickness(16, 14),
                ColumnSpacing = 12,
                Children = { heroBadge, heroText }
            }
        });

        var loadingIndicator = new ActivityIndicator { Color = (Color)Resource("GalnovexTeal") };
        loadingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsLoading");
        content.Children.Add(loadingIndicator);

        var errorLabel = new Label { TextColor = (Color)Resource("Danger") };
        errorLabel.SetBinding(Label.TextProperty, "ErrorMessage");
        errorLabel.SetBinding(VisualElement.IsVisibleProperty,
            new Binding("ErrorMessage", converter: (IValueConverter)Resource("StringHasValue")));
        content.Children.Add(errorLabel);

        var flashLabel = new Label { TextColor = (Color)Resource("Success") };
        flashLabel.SetBinding(Label.TextProperty, "FlashMessage");
        flashLabel.SetBinding(VisualElement.IsVisibleProperty,
            new Binding("FlashMessage", converter: (IValueConverter)Resource("StringHasValue")));
        content.Children.Add(flashLabel);

        var summary = new VerticalStackLayout
        {
            Spacing = 8,
            Children =
            {
                new Label
                {
                    Text = "Resumen",
                    FontSize = 17,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = (Color)Resource("Ink")
                },
                new Grid
                {
                    ColumnDefinitions =
                    {
                        new ColumnDefinition(GridLength.Star),
                        new ColumnDefinition(GridLength.Star)
                    },
                    ColumnSpacing = 8,
                    Children =
                    {
                        CreateSummaryTile(0, "target", (Color)Resource("GreenSoft"), (Color)Resource("GalnovexTeal"),
                            "Activas", "PurposeActiveCount", (Color)Resource("GalnovexTeal")),
                        CreateSummaryTile(1, "archive", (Color)Resource("Gray100"), (Color)Resource("InkMuted"),
                            "Archivadas", "PurposeArchivedCount", (Color)Resource("InkMuted"))
                    }
                }
            }
        };
        summary.SetBinding(VisualElement.IsVisibleProperty,
            new Binding("IsLoading", converter: (IValueConverter)Resource("InvertedBool")));
        content.Children.Add(summary);

        var createButton = new Button { Style = (Style)Resource("MobilePrimaryButton") };
        createButton.SetBinding(Button.TextProperty, "CatalogCreateLabel");
        createButton.Clicked += OnCreateClicked;
        createButton.SetBinding(VisualElement.IsVisibleProperty, "ShowCatalogCreateAction");
        content.Children.Add(createButton);

        EmptyStateView = new MobileEmptyStateView();
        EmptyStateView.SetValue(MobileEmptyStateView.GlyphProperty, "◎");
        EmptyStateView.SetValue(MobileEmptyStateView.TitleProperty, "Sin finalidades");
        EmptyStateView.SetValue(MobileEmptyStateView.MessageProperty, "Crea tu primera finalidad para orientar tus fondos de capital.");
        EmptyStateView.SetBinding(VisualElement.IsVisibleProperty, "IsEmpty");

        var purposesList = new VerticalStackLayout { Spacing = 10 };
        purposesList.SetBinding(BindableLayout.ItemsSourceProperty, "Items");
        purposesList.SetBinding(VisualElement.IsVisibleProperty,
            new Binding("IsEmpty", converter: (IValueConverter)Resource("InvertedBool")));
        BindableLayout.SetItemTemplate(purposesList, new DataTemplate(CreatePurposeItemView));

        content.Children.Add(new VerticalStackLayout
        {
            Spacing = 10,
            Children =
            {
                new Label
                {
                    Text = "Mis finalidades",
                    FontSize = 17,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = (Color)Resource("Ink")
                },
                EmptyStateView,
                purposesList
            }
        });

        RefreshHost = new RefreshView
        {
            RefreshColor = (Color)Resource("GalnovexTeal"),
            Content = new ScrollView { Content = content }
        };

        Content = RefreshHost;
    }

    static Border CreateSummaryTile(int column, string icon, Color iconBackground, Color iconColor, string caption, string countPath, Color countColor)
    {
        var countLabel = new Label
        {
            FontSize = 22,
            FontAttributes = FontAttributes.Bold,
            TextColor = countColor
        };
        // countPath is a binding path on the page's view model, such as "PurposeActiveCount".
        countLabel.SetBinding(Label.TextProperty, countPath);

        var tile = new Border
        {
            Style = (Style)Resource("MobileSummaryTile"),
            Content = new VerticalStackLayout
            {
                Spacing = 4,
                Children =
                {
                    new HorizontalStackLayout
                    {
                        Spacing = 6,
                        Children =
                        {
                            new Border
                            {
                                WidthRequest = 28,
                                HeightRequest = 28,
                                BackgroundColor = iconBackground,
                                StrokeThickness = 0,
                                StrokeShape = new RoundRectangle { CornerRadius = 14 },
                                VerticalOptions = LayoutOptions.Center,
                                Content = CreateIcon(icon, 14, iconColor)
                            },
                            new Label
                            {
                                Text = caption,
                                FontSize = 13,
                                TextColor = (Color)Resource("InkMuted"),
                                VerticalOptions = LayoutOptions.Center
                            }
                        }
                    },
                    countLabel
                }
            }
        };
        // Column 0 or 1 places the tile in the two-column summary grid.
        Grid.SetColumn(tile, column);
        return tile;
    }

    /// <summary>
    /// Icon, size and colour are set as fixed values rather than bindings, so the icon does not
    /// follow view model changes.
    /// </summary>
    static MobileLucideIcon CreateIcon(string icon, double size, Color color)
    {
        var view = new MobileLucideIcon
        {
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center
        };
        view.SetValue(MobileLucideIcon.IconProperty, icon);
        view.SetValue(MobileLucideIcon.SizeProperty, size);
        view.SetValue(MobileLucideIcon.ColorProperty, color);
        return view;
    }

    /// <summary>
    /// This throws if the app has no current instance or the key is not in the application
    /// resources.
    /// </summary>
    static object Resource(string key) => Microsoft.Maui.Controls.Application.Current!.Resources[key];
}
