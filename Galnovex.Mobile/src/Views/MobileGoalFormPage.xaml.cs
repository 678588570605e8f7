/*
 * Builds the goal form in code, binding each control by property name to the page's binding
 * context.
 */
using Galnovex.Mobile.Controls;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace Galnovex.Mobile.Views;

[QueryProperty(nameof(GoalIdText), "goalId")]
public partial class MobileGoalFormPage : ContentPage
{
    /// <summary>
    /// Every style, colour and converter comes from the application's resources, so each key must
    /// already be defined there.
    /// </summary>
    private void InitializeComponent()
    {
        static object Resource(string key) => Microsoft.Maui.Controls.Application.Current!.Resources[key];

        static MobileFormFieldLabel FieldLabel(string icon, string text)
        {
            var label = new MobileFormFieldLabel();
            label.SetValue(MobileFormFieldLabel.IconProperty, icon);
            label.SetValue(MobileFormFieldLabel.TextProperty, text);
            return label;
        }

        static Binding HasValueBinding(string path) =>
            new Binding(path, converter: (IValueConverter)Resource("StringHasValue"));

        Root = this;
        SetBinding(TitleProperty, new Binding("PageTitle"));
        BackgroundColor = (Color)Resource("Gray100");

        var content = new VerticalStackLayout
        {
            Padding = new Thickness(20, 16, 20, 40),
            Spacing = 14
        };

        SectionEyebrowLabel = new Label
        {
            Text = "OBJETIVOS",
            Style = (Style)Resource("MobileSectionTitle")
        };
        content.Children.Add(SectionEyebrowLabel);

        var titleLabel = new Label { Style = (Style)Resource("MobileScreenTitle") };
        titleLabel.SetBinding(Label.TextProperty, new Binding("PageTitle"));
        content.Children.Add(titleLabel);

        var loadingIndicator = new ActivityIndicator { Color = (Color)Resource("GalnovexBrand") };
        loadingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, new Binding("IsLoading"));
        content.Children.Add(loadingIndicator);

        var errorLabel = new Label { TextColor = (Color)Resource("Danger") };
        errorLabel.SetBinding(Label.TextProperty, new Binding("ErrorMessage"));
        errorLabel.SetBinding(IsVisibleProperty, HasValueBinding("ErrorMessage"));
        content.Children.Add(errorLabel);

        var successLabel = new Label { TextColor = (Color)Resource("Success") };
        successLabel.SetBinding(Label.TextProperty, new Binding("SuccessMessage"));
        successLabel.SetBinding(IsVisibleProperty, HasValueBinding("SuccessMessage"));
        content.Children.Add(successLabel);

        var form = new VerticalStackLayout { Spacing = 10 };

        NameField = FieldLabel("file-text", "Nombre");
        form.Children.Add(NameField);

        NameEntry = new Entry { Placeholder = "Ej. Comprar apartamento" };
        NameEntry.SetBinding(Entry.TextProperty, new Binding("Title"));
        form.Children.Add(NameEntry);

        DescriptionField = FieldLabel("file-text", "Descripción");
        form.Children.Add(DescriptionField);

        var descriptionEditor = new Editor
        {
            AutoSize = EditorAutoSizeOption.TextChanges,
            MinimumHeightRequest = 64
        };
        descriptionEditor.SetBinding(Editor.TextProperty, new Binding("Description"));
        form.Children.Add(descriptionEditor);

        EconomicTargetField = FieldLabel("coins", "Meta económica");
        form.Children.Add(EconomicTargetField);

        var targetEntry = new Entry { Keyboard = Keyboard.Numeric };
        targetEntry.SetBinding(Entry.TextProperty, new Binding("TargetText"));
        form.Children.Add(targetEntry);

        CurrentValueField = FieldLabel("coins", "Valor actual");
        form.Children.Add(CurrentValueField);

        var currentEntry = new Entry { Keyboard = Keyboard.Numeric };
        currentEntry.SetBinding(Entry.TextProperty, new Binding("CurrentText"));
        form.Children.Add(currentEntry);

        CurrencyField = FieldLabel("coins", "Moneda");
        form.Children.Add(CurrencyField);

        var currencyPicker = new Picker { ItemDisplayBinding = new Binding("Name") };
        currencyPicker.SetBinding(Picker.ItemsSourceProperty, new Binding("Currencies"));
        currencyPicker.SetBinding(Picker.SelectedItemProperty, new Binding("SelectedCurrency"));
        form.Children.Add(currencyPicker);

        var targetDateRow = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto)
            },
            ColumnSpacing = 8
        };

        TargetDateLabel = new Label
        {
            Text = "Fecha objetivo",
            Style = (Style)Resource("MobileFieldLabel"),
            VerticalOptions = LayoutOptions.Center
        };
        targetDateRow.Children.Add(TargetDateLabel);

        var targetDateSwitch = new Switch { OnColor = (Color)Resource("GalnovexBrand") };
        Grid.SetColumn(targetDateSwitch, 1);
        targetDateSwitch.SetBinding(Switch.IsToggledProperty, new Binding("HasTargetDate"));
        targetDateRow.Children.Add(targetDateSwitch);
        form.Children.Add(targetDateRow);

        var targetDatePicker = new DatePicker();
        targetDatePicker.SetBinding(DatePicker.DateProperty, new Binding("TargetDate"));
        targetDatePicker.SetBinding(IsEnabledProperty, new Binding("HasTargetDate"));
        form.Children.Add(targetDatePicker);

        StatusField = FieldLabel("shield", "Estado");
        form.Children.Add(StatusField);

        var statusPicker = new Picker { ItemDisplayBinding = new Binding("Name") };
        statusPicker.SetBinding(Picker.ItemsSourceProperty, new Binding("Statuses"));
        statusPicker.SetBinding(Picker.SelectedItemProperty, new Binding("SelectedStatus"));
        form.Children.Add(statusPicker);

        CapitalFundField = FieldLabel("layers", "Fondo de capital");
        form.Children.Add(CapitalFundField);

        var fundPicker = new Picker { ItemDisplayBinding = new Binding("Name") };
        fundPicker.SetBinding(Picker.ItemsSourceProperty, new Binding("Funds"));
        fundPicker.SetBinding(Picker.SelectedItemProperty, new Binding("SelectedFund"));
        form.Children.Add(fundPicker);

        FundShareField = FieldLabel("percent", "Porcentaje del fondo");
        form.Children.Add(FundShareField);

        var fundShareEntry = new Entry { Keyboard = Keyboard.Numeric };
        fundShareEntry.SetBinding(Entry.TextProperty, new Binding("FundShareText"));
        form.Children.Add(fundShareEntry);

        var fundSummaryLabel = new Label
        {
            FontSize = 12,
            TextColor = (Color)Resource("Gray500")
        };
        fundSummaryLabel.SetBinding(Label.TextProperty, new Binding("FundSummaryLabel"));
        fundSummaryLabel.SetBinding(IsVisibleProperty, HasValueBinding("FundSummaryLabel"));
        form.Children.Add(fundSummaryLabel);

        ColorField = FieldLabel("sparkles", "Color");
        form.Children.Add(ColorField);

        var colorGrid = new MobileWrapGrid();
        colorGrid.SetBinding(MobileWrapGrid.ItemsSourceProperty, new Binding("ColorChoices"));
        colorGrid.SetValue(MobileWrapGrid.SpanProperty, 6);
        colorGrid.SetValue(MobileWrapGrid.ItemTemplateProperty,
            new DataTemplate(new ColorChoiceTemplate { root = this }.LoadDataTemplate));
        form.Children.Add(colorGrid);

        IconField = FieldLabel("sparkles", "Icono");
        form.Children.Add(IconField);

        var iconGrid = new MobileWrapGrid();
        iconGrid.SetBinding(MobileWrapGrid.ItemsSourceProperty, new Binding("IconChoices"));
        iconGrid.SetValue(MobileWrapGrid.SpanProperty, 5);
        iconGrid.SetValue(MobileWrapGrid.ItemTemplateProperty,
            new DataTemplate(new IconChoiceTemplate { root = this }.LoadDataTemplate));
        form.Children.Add(iconGrid);

        var card = new Border
        {
            Style = (Style)Resource("MobileCard"),
            Padding = new Thickness(16),
            Content = form
        };
        content.Children.Add(card);

        var saveButton = new Button { Style = (Style)Resource("MobilePrimaryButton") };
        saveButton.SetBinding(Button.TextProperty, new Binding("SaveButtonText"));
        saveButton.Clicked += OnSaveClicked;
        content.Children.Add(saveButton);

        ArchiveButton = new Button
        {
            Text = "Archivar",
            Style = (Style)Resource("MobileSecondaryButton")
        };
        ArchiveButton.SetBinding(Button.CommandProperty, new Binding("ArchiveCommand"));
        ArchiveButton.SetBinding(IsVisibleProperty, new Binding("ShowArchive"));
        content.Children.Add(ArchiveButton);

        RestoreButton = new Button
        {
            Text = "Restaurar",
            Style = (Style)Resource("MobileSecondaryButton")
        };
        RestoreButton.SetBinding(Button.CommandProperty, new Binding("RestoreCommand"));
        RestoreButton.SetBinding(IsVisibleProperty, new Binding("ShowRestore"));
        content.Children.Add(RestoreButton);

        DeleteButton = new Button
        {
            Text = "Eliminar",
            Style = (Style)Resource("MobileSecondaryButton")
        };
        DeleteButton.SetBinding(Button.CommandProperty, new Binding("DeleteCommand"));
        DeleteButton.SetBinding(IsVisibleProperty, new Binding("ShowDelete"));
        content.Children.Add(DeleteButton);

        var savingIndicator = new ActivityIndicator { Color = (Color)Resource("GalnovexBrand") };
        savingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, new Binding("IsSaving"));
        content.Children.Add(savingIndicator);

        Content = new ScrollView { Content = content };
    }
}
