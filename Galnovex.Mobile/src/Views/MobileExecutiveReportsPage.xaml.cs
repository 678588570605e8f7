/*
 * Builds the reports page's view tree in code, binding it to the page's binding context and
 * placing it inside a pull-to-refresh host.
 */
#pragma warning disable
namespace Galnovex.Mobile.Views;
using System.Diagnostics.CodeAnalysis;
using Galnovex.Mobile.Controls;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;

public partial class MobileExecutiveReportsPage : ContentPage
{
    /// <summary>
    /// RefreshHost is created and registered by name first, as MemberNotNull requires, and finally
    /// becomes the page content.
    /// </summary>
    [MemberNotNull("RefreshHost")]
    private void InitializeComponent()
    {
        static object Resource(string key) => Microsoft.Maui.Controls.Application.Current!.Resources[key];

        RefreshHost = new RefreshView();
        INameScope nameScope = NameScope.GetNameScope(this) ?? new NameScope();
        NameScope.SetNameScope(this, nameScope);
        nameScope.RegisterName("RefreshHost", RefreshHost);
        if (RefreshHost.StyleId == null)
        {
            RefreshHost.StyleId = "RefreshHost";
        }

        Title = "Reportes";
        SetValue(VisualElement.BackgroundColorProperty, Resource("Gray100"));
        RefreshHost.SetValue(RefreshView.RefreshColorProperty, Resource("GalnovexTeal"));

        var scrollHost = new ScrollView();
        var rootStack = new VerticalStackLayout
        {
            Padding = new Thickness(20, 12, 20, 36),
            Spacing = 12
        };

        // Heading
        var heading = new VerticalStackLayout { Spacing = 4 };
        var eyebrow = new Label
        {
            FontSize = 11,
            FontAttributes = FontAttributes.Bold,
            CharacterSpacing = 1.2
        };
        eyebrow.SetBinding(Label.TextProperty, new Binding("Eyebrow"));
        eyebrow.SetValue(Label.TextColorProperty, Resource("GalnovexTeal"));
        heading.Children.Add(eyebrow);

        var titleLabel = new Label();
        titleLabel.SetBinding(Label.TextProperty, new Binding("Title"));
        titleLabel.SetValue(VisualElement.StyleProperty, Resource("MobileScreenTitle"));
        titleLabel.FontSize = 28;
        titleLabel.Margin = new Thickness(0, 2, 0, 0);
        heading.Children.Add(titleLabel);
        rootStack.Children.Add(heading);

        // Period selector card
        var nextCuotasCard = new Border();
        nextCuotasCard.SetValue(VisualElement.StyleProperty, Resource("MobileCard"));
        nextCuotasCard.Padding = new Thickness(12, 10);
        nextCuotasCard.StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(14) };
        nextCuotasCard.HorizontalOptions = LayoutOptions.Fill;

        var nextCuotasGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection(
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto)),
            ColumnSpacing = 10
        };

        var nextCuotasLeadingTileFrame = new Border
        {
            WidthRequest = 34,
            HeightRequest = 34,
            StrokeThickness = 0,
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(10) },
            VerticalOptions = LayoutOptions.Center
        };
        nextCuotasLeadingTileFrame.SetValue(VisualElement.BackgroundColorProperty, Resource("GreenSoft"));
        var nextCuotasLeadingTileIcon = new MobileLucideIcon
        {
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center
        };
        nextCuotasLeadingTileIcon.SetValue(MobileLucideIcon.IconProperty, "calendar");
        nextCuotasLeadingTileIcon.SetValue(MobileLucideIcon.SizeProperty, 16d);
        nextCuotasLeadingTileIcon.SetValue(MobileLucideIcon.ColorProperty, Resource("GalnovexTeal"));
        nextCuotasLeadingTileFrame.Content = nextCuotasLeadingTileIcon;
        nextCuotasGrid.Children.Add(nextCuotasLeadingTileFrame);

        var nextCuotasCaption = new Label
        {
            FontSize = 15,
            FontAttributes = FontAttributes.Bold,
            VerticalOptions = LayoutOptions.Center,
            LineBreakMode = LineBreakMode.TailTruncation
        };
        Grid.SetColumn(nextCuotasCaption, 1);
        nextCuotasCaption.SetBinding(Label.TextProperty, new Binding("Subtitle"));
        nextCuotasCaption.SetValue(Label.TextColorProperty, Resource("Ink"));
        nextCuotasGrid.Children.Add(nextCuotasCaption);

        var nextCuotasSecondaryIcon = new MobileLucideIcon { VerticalOptions = LayoutOptions.Center };
        Grid.SetColumn(nextCuotasSecondaryIcon, 2);
        nextCuotasSecondaryIcon.SetValue(MobileLucideIcon.IconProperty, "chevron-down");
        nextCuotasSecondaryIcon.SetValue(MobileLucideIcon.SizeProperty, 18d);
        nextCuotasSecondaryIcon.SetValue(MobileLucideIcon.ColorProperty, Resource("InkMuted"));
        nextCuotasGrid.Children.Add(nextCuotasSecondaryIcon);

        nextCuotasCard.Content = nextCuotasGrid;
        rootStack.Children.Add(nextCuotasCard);

        // Status
        var activityIndicator = new ActivityIndicator();
        activityIndicator.SetBinding(ActivityIndicator.IsRunningProperty, new Binding("IsLoading"));
        activityIndicator.SetValue(ActivityIndicator.ColorProperty, Resource("GalnovexTeal"));
        rootStack.Children.Add(activityIndicator);

        var errorLabel = new Label();
        errorLabel.SetBinding(Label.TextProperty, new Binding("ErrorMessage"));
        errorLabel.SetValue(Label.TextColorProperty, Resource("Danger"));
        errorLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("ErrorMessage", converter: (IValueConverter)Resource("StringHasValue")));
        rootStack.Children.Add(errorLabel);

        var flashLabel = new Label();
        flashLabel.SetBinding(Label.TextProperty, new Binding("FlashMessage"));
        flashLabel.SetValue(Label.TextColorProperty, Resource("Success"));
        flashLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("FlashMessage", converter: (IValueConverter)Resource("StringHasValue")));
        rootStack.Children.Add(flashLabel);

        // Content
        var contentStack = new VerticalStackLayout { Spacing = 12 };
        contentStack.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsLoading", converter: (IValueConverter)Resource("InvertedBool")));

        var kpiFlexLayout = new FlexLayout
        {
            Wrap = FlexWrap.Wrap,
            Direction = FlexDirection.Row,
            JustifyContent = FlexJustify.SpaceBetween,
            AlignItems = FlexAlignItems.Start
        };
        kpiFlexLayout.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("ReportKpiFinancial"));
        BindableLayout.SetItemTemplate(kpiFlexLayout, new DataTemplate(LoadFinancialKpiTemplate));
        contentStack.Children.Add(kpiFlexLayout);

        var accountsFlexLayout = new FlexLayout
        {
            Wrap = FlexWrap.Wrap,
            Direction = FlexDirection.Row,
            JustifyContent = FlexJustify.SpaceBetween,
            AlignItems = FlexAlignItems.Start
        };
        accountsFlexLayout.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("ReportKpiPatrimonial"));
        BindableLayout.SetItemTemplate(accountsFlexLayout, new DataTemplate(LoadPatrimonialKpiTemplate));
        contentStack.Children.Add(accountsFlexLayout);

        // Profitability card
        var kpiWideCard = new Border();
        kpiWideCard.SetValue(VisualElement.StyleProperty, Resource("MobileCard"));
        kpiWideCard.Padding = new Thickness(14);
        kpiWideCard.StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(16) };
        kpiWideCard.SetBinding(VisualElement.IsVisibleProperty, new Binding("ReportKpiRentability.Label", converter: (IValueConverter)Resource("StringHasValue")));

        var analysisHeadlineCardGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection(
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto)),
            ColumnSpacing = 12
        };

        var analysisHeadlineTextStack = new VerticalStackLayout
        {
            Spacing = 4,
            VerticalOptions = LayoutOptions.Center
        };
        var analysisHeadlineLeadingStack = new HorizontalStackLayout { Spacing = 8 };

        var analysisHeadlineIconFrame = new Border
        {
            WidthRequest = 34,
            HeightRequest = 34,
            StrokeThickness = 0,
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(10) },
            VerticalOptions = LayoutOptions.Center
        };
        analysisHeadlineIconFrame.SetBinding(VisualElement.BackgroundColorProperty, new Binding("ReportKpiRentability.IconBackground", converter: (IValueConverter)Resource("HexToColor")));
        var analysisHeadlineIcon = new MobileLucideIcon
        {
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center
        };
        analysisHeadlineIcon.SetBinding(MobileLucideIcon.IconProperty, new Binding("ReportKpiRentability.Icon"));
        analysisHeadlineIcon.SetValue(MobileLucideIcon.SizeProperty, 16d);
        analysisHeadlineIcon.SetBinding(MobileLucideIcon.ColorProperty, new Binding("ReportKpiRentability.IconTint", converter: (IValueConverter)Resource("HexToColor")));
        analysisHeadlineIconFrame.Content = analysisHeadlineIcon;
        analysisHeadlineLeadingStack.Children.Add(analysisHeadlineIconFrame);

        var analysisHeadlineIndicatorLabel = new Label
        {
            FontSize = 13,
            FontAttributes = FontAttributes.Bold,
            VerticalOptions = LayoutOptions.Center
        };
        analysisHeadlineIndicatorLabel.SetBinding(Label.TextProperty, new Binding("ReportKpiRentability.Label"));
        analysisHeadlineIndicatorLabel.SetValue(Label.TextColorProperty, Resource("Ink"));
        analysisHeadlineLeadingStack.Children.Add(analysisHeadlineIndicatorLabel);
        analysisHeadlineTextStack.Children.Add(analysisHeadlineLeadingStack);

        var analysisHeadlineValueLabel = new Label
        {
            FontSize = 26,
            FontAttributes = FontAttributes.Bold,
            LineBreakMode = LineBreakMode.TailTruncation
        };
        analysisHeadlineValueLabel.SetBinding(Label.TextProperty, new Binding("ReportKpiRentability.Value"));
        analysisHeadlineValueLabel.SetBinding(Label.TextColorProperty, new Binding("ReportKpiRentability.ValueColor", converter: (IValueConverter)Resource("HexToColor")));
        analysisHeadlineTextStack.Children.Add(analysisHeadlineValueLabel);

        var analysisHeadlineHintLabel = new Label
        {
            FontSize = 11,
            LineBreakMode = LineBreakMode.WordWrap
        };
        analysisHeadlineHintLabel.SetBinding(Label.TextProperty, new Binding("ReportKpiRentability.Hint"));
        analysisHeadlineHintLabel.SetBinding(Label.TextColorProperty, new Binding("ReportKpiRentability.HintColor", converter: (IValueConverter)Resource("HexToColor")));
        analysisHeadlineHintLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("ReportKpiRentability.Hint", converter: (IValueConverter)Resource("StringHasValue")));
        analysisHeadlineTextStack.Children.Add(analysisHeadlineHintLabel);
        analysisHeadlineCardGrid.Children.Add(analysisHeadlineTextStack);

        var analysisHeadlineSparkline = new MobileLineChart
        {
            WidthRequest = 88,
            HeightRequest = 56,
            VerticalOptions = LayoutOptions.Center
        };
        Grid.SetColumn(analysisHeadlineSparkline, 1);
        analysisHeadlineSparkline.SetBinding(MobileLineChart.ValuesProperty, new Binding("ReportKpiRentability.Sparkline"));
        analysisHeadlineSparkline.SetBinding(MobileLineChart.StrokeProperty, new Binding("ReportRentabilitySparkColor", converter: (IValueConverter)Resource("HexToColor")));
        analysisHeadlineSparkline.SetBinding(VisualElement.IsVisibleProperty, new Binding("ReportKpiRentability.HasSparkline"));
        analysisHeadlineCardGrid.Children.Add(analysisHeadlineSparkline);

        kpiWideCard.Content = analysisHeadlineCardGrid;
        contentStack.Children.Add(kpiWideCard);

        // Export action
        var exportActionFrame = new Border
        {
            StrokeThickness = 0,
            Padding = new Thickness(16, 14),
            MinimumHeightRequest = 50,
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(16) }
        };
        exportActionFrame.SetValue(VisualElement.BackgroundColorProperty, Resource("GalnovexTeal"));
        exportActionFrame.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowExportAction"));
        var exportTap = new TapGestureRecognizer();
        exportTap.Tapped += OnExportClicked;
        exportActionFrame.GestureRecognizers.Add(exportTap);

        var exportActionContentStack = new HorizontalStackLayout
        {
            HorizontalOptions = LayoutOptions.Center,
            Spacing = 10
        };
        var exportActionLeadingIcon = new MobileLucideIcon { VerticalOptions = LayoutOptions.Center };
        exportActionLeadingIcon.SetValue(MobileLucideIcon.IconProperty, "download");
        exportActionLeadingIcon.SetValue(MobileLucideIcon.SizeProperty, 18d);
        exportActionLeadingIcon.SetValue(MobileLucideIcon.ColorProperty, Resource("White"));
        exportActionContentStack.Children.Add(exportActionLeadingIcon);

        var exportActionLabel = new Label
        {
            FontSize = 16,
            FontAttributes = FontAttributes.Bold,
            VerticalOptions = LayoutOptions.Center
        };
        exportActionLabel.SetBinding(Label.TextProperty, new Binding("ExportActionLabel"));
        exportActionLabel.SetValue(Label.TextColorProperty, Resource("White"));
        exportActionContentStack.Children.Add(exportActionLabel);

        exportActionFrame.Content = exportActionContentStack;
        contentStack.Children.Add(exportActionFrame);

        // Movements of the period
        var recentMovesPanelStack = new VerticalStackLayout { Spacing = 8 };
        var recentMovesTitleLabel = new Label
        {
            Text = "Movimientos del período",
            FontSize = 15,
            FontAttributes = FontAttributes.Bold
        };
        recentMovesTitleLabel.SetValue(Label.TextColorProperty, Resource("Ink"));
        recentMovesPanelStack.Children.Add(recentMovesTitleLabel);

        var recentMovesEmptyStateView = new MobileEmptyStateView();
        recentMovesEmptyStateView.SetValue(MobileEmptyStateView.GlyphProperty, "◎");
        recentMovesEmptyStateView.SetValue(MobileEmptyStateView.TitleProperty, "Sin movimientos");
        recentMovesEmptyStateView.SetValue(MobileEmptyStateView.MessageProperty, "No hay movimientos registrados en este período.");
        recentMovesEmptyStateView.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsEmpty"));
        recentMovesPanelStack.Children.Add(recentMovesEmptyStateView);

        var recentMovesItemsStack = new VerticalStackLayout { Spacing = 8 };
        recentMovesItemsStack.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("Items"));
        recentMovesItemsStack.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsEmpty", converter: (IValueConverter)Resource("InvertedBool")));
        BindableLayout.SetItemTemplate(recentMovesItemsStack, new DataTemplate(LoadMovementTemplate));
        recentMovesPanelStack.Children.Add(recentMovesItemsStack);
        contentStack.Children.Add(recentMovesPanelStack);

        // Last update note
        var updatedStatusCardFrame = new Border
        {
            StrokeThickness = 0,
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(14) },
            Padding = new Thickness(12)
        };
        updatedStatusCardFrame.SetValue(VisualElement.BackgroundColorProperty, Resource("GreenSoft"));
        updatedStatusCardFrame.SetBinding(VisualElement.IsVisibleProperty, new Binding("ReportUpdatedHint", converter: (IValueConverter)Resource("StringHasValue")));

        var updatedStatusCardContentGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection(
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Star)),
            ColumnSpacing = 10
        };

        var updatedStatusCardIconFrame = new Border
        {
            WidthRequest = 30,
            HeightRequest = 30,
            BackgroundColor = new Color(1f, 1f, 1f, 0.2f),
            StrokeThickness = 0,
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(15) },
            VerticalOptions = LayoutOptions.Center
        };
        var updatedStatusCardIcon = new MobileLucideIcon
        {
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center
        };
        updatedStatusCardIcon.SetValue(MobileLucideIcon.IconProperty, "shield");
        updatedStatusCardIcon.SetValue(MobileLucideIcon.SizeProperty, 14d);
        updatedStatusCardIcon.SetValue(MobileLucideIcon.ColorProperty, Resource("GalnovexTeal"));
        updatedStatusCardIconFrame.Content = updatedStatusCardIcon;
        updatedStatusCardContentGrid.Children.Add(updatedStatusCardIconFrame);

        var updatedStatusCardTextStack = new VerticalStackLayout
        {
            Spacing = 2,
            VerticalOptions = LayoutOptions.Center
        };
        Grid.SetColumn(updatedStatusCardTextStack, 1);

        var updatedStatusCardTitleLabel = new Label
        {
            Text = "Información actualizada",
            FontSize = 13,
            FontAttributes = FontAttributes.Bold
        };
        updatedStatusCardTitleLabel.SetValue(Label.TextColorProperty, Resource("GalnovexTeal"));
        updatedStatusCardTextStack.Children.Add(updatedStatusCardTitleLabel);

        var updatedStatusCardSubtitleLabel = new Label
        {
            FontSize = 12,
            LineBreakMode = LineBreakMode.WordWrap
        };
        updatedStatusCardSubtitleLabel.SetBinding(Label.TextProperty, new Binding("ReportUpdatedHint"));
        updatedStatusCardSubtitleLabel.SetValue(Label.TextColorProperty, Resource("InkMuted"));
        updatedStatusCardTextStack.Children.Add(updatedStatusCardSubtitleLabel);
        updatedStatusCardContentGrid.Children.Add(updatedStatusCardTextStack);

        updatedStatusCardFrame.Content = updatedStatusCardContentGrid;
        contentStack.Children.Add(updatedStatusCardFrame);

        rootStack.Children.Add(contentStack);
        scrollHost.Content = rootStack;
        RefreshHost.Content = scrollHost;
        Content = RefreshHost;
    }
}
