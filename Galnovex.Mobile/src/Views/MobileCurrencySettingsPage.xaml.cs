/*
 * Builds the currency settings screen in code: InitializeComponent creates each view, applies
 * styles and colours looked up by key through GetResource, and binds inputs, visibility flags and
 * commands to properties of the view model. The three action buttons disable together while
 * IsSaving is true. The rate list renders each Rates item with CreateRateItemView.
 */
using System.Diagnostics.CodeAnalysis;
using Galnovex.Mobile.Controls;
using Galnovex.Mobile.Shared.ViewModels;

namespace Galnovex.Mobile.Views;

public partial class MobileCurrencySettingsPage : ContentPage
{
    /// <summary>
    /// These fields hold the named controls; the remaining views are locals, reachable only through
    /// the layout tree and their bindings.
    /// </summary>
    private Label SystemEyebrowLabel;
    private Label PageTitleLabel;
    private MobileFormFieldLabel BaseCurrencyField;
    private MobileFormFieldLabel RateModeField;
    private Label AutoUpdateLabel;
    private MobileFormFieldLabel FallbackDaysField;
    private Button SaveConfigButton;
    private Button RefreshRatesButton;
    private Label ManualRateSectionLabel;
    private MobileFormFieldLabel ManualFromField;
    private Button SaveManualRateButton;
    private Label RatesSectionLabel;

    public MobileCurrencySettingsPage(MobileCurrencySettingsViewModel viewModel)
    {
        InitializeComponent();
        // Set after the views are built, so every binding resolves against this view model.
        BindingContext = viewModel;
    }

    /// <summary>
    /// MemberNotNull lets the compiler treat every listed control field as assigned once the
    /// constructor has run this method, so adding a field here without creating it in the body
    /// breaks that promise.
    /// </summary>
    [MemberNotNull(
        nameof(SystemEyebrowLabel),
        nameof(PageTitleLabel),
        nameof(BaseCurrencyField),
        nameof(RateModeField),
        nameof(AutoUpdateLabel),
        nameof(FallbackDaysField),
        nameof(SaveConfigButton),
        nameof(RefreshRatesButton),
        nameof(ManualRateSectionLabel),
        nameof(ManualFromField),
        nameof(SaveManualRateButton),
        nameof(RatesSectionLabel))]
    private void InitializeComponent()
    {
        Title = "Moneda";
        SetValue(BackgroundColorProperty, GetResource("Gray100"));

        var content = new VerticalStackLayout
        {
            Padding = new Thickness(20, 16, 20, 40),
            Spacing = 14
        };

        SystemEyebrowLabel = new Label { Text = "SISTEMA" };
        SystemEyebrowLabel.SetValue(StyleProperty, GetResource("MobileSectionTitle"));
        content.Children.Add(SystemEyebrowLabel);

        PageTitleLabel = new Label { Text = "Moneda y tipos de cambio" };
        PageTitleLabel.SetValue(StyleProperty, GetResource("MobileScreenTitle"));
        content.Children.Add(PageTitleLabel);

        var baseCurrencyLabel = new Label { FontSize = 14 };
        baseCurrencyLabel.SetBinding(Label.TextProperty, new Binding("BaseCurrencyLabel"));
        baseCurrencyLabel.SetValue(Label.TextColorProperty, GetResource("InkMuted"));
        content.Children.Add(baseCurrencyLabel);

        var loadingIndicator = new ActivityIndicator();
        loadingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, new Binding("IsLoading"));
        loadingIndicator.SetValue(ActivityIndicator.ColorProperty, GetResource("GalnovexBrand"));
        content.Children.Add(loadingIndicator);

        var errorLabel = new Label();
        errorLabel.SetBinding(Label.TextProperty, new Binding("ErrorMessage"));
        errorLabel.SetValue(Label.TextColorProperty, GetResource("Danger"));
        errorLabel.SetBinding(IsVisibleProperty, new Binding("ErrorMessage", converter: GetResource("StringHasValue") as IValueConverter));
        content.Children.Add(errorLabel);

        var flashLabel = new Label();
        flashLabel.SetBinding(Label.TextProperty, new Binding("FlashMessage"));
        flashLabel.SetValue(Label.TextColorProperty, GetResource("Success"));
        flashLabel.SetBinding(IsVisibleProperty, new Binding("FlashMessage", converter: GetResource("StringHasValue") as IValueConverter));
        content.Children.Add(flashLabel);

        var configCard = new Border { Padding = new Thickness(14) };
        configCard.SetValue(StyleProperty, GetResource("MobileCard"));
        var configStack = new VerticalStackLayout { Spacing = 10 };

        BaseCurrencyField = new MobileFormFieldLabel();
        BaseCurrencyField.SetValue(MobileFormFieldLabel.IconProperty, "coins");
        BaseCurrencyField.SetValue(MobileFormFieldLabel.TextProperty, "Moneda base");
        configStack.Children.Add(BaseCurrencyField);

        var baseCurrencyPicker = new Picker { ItemDisplayBinding = new Binding("Subtitle") };
        baseCurrencyPicker.SetBinding(Picker.ItemsSourceProperty, new Binding("CurrencyOptions"));
        baseCurrencyPicker.SetBinding(Picker.SelectedItemProperty, new Binding("SelectedBaseCurrency"));
        configStack.Children.Add(baseCurrencyPicker);

        RateModeField = new MobileFormFieldLabel();
        RateModeField.SetValue(MobileFormFieldLabel.IconProperty, "sliders");
        RateModeField.SetValue(MobileFormFieldLabel.TextProperty, "Modo de tasas");
        configStack.Children.Add(RateModeField);

        var modePicker = new Picker { ItemDisplayBinding = new Binding("Subtitle") };
        modePicker.SetBinding(Picker.ItemsSourceProperty, new Binding("ModeOptions"));
        modePicker.SetBinding(Picker.SelectedItemProperty, new Binding("SelectedMode"));
        configStack.Children.Add(modePicker);

        var autoUpdateRow = new HorizontalStackLayout { Spacing = 10 };
        var autoUpdateSwitch = new Switch { VerticalOptions = LayoutOptions.Center };
        autoUpdateSwitch.SetBinding(Switch.IsToggledProperty, new Binding("AutoUpdateEnabled"));
        autoUpdateRow.Children.Add(autoUpdateSwitch);

        AutoUpdateLabel = new Label
        {
            Text = "Actualización automática",
            VerticalOptions = LayoutOptions.Center,
            FontSize = 14
        };
        AutoUpdateLabel.SetValue(Label.TextColorProperty, GetResource("Ink"));
        autoUpdateRow.Children.Add(AutoUpdateLabel);
        configStack.Children.Add(autoUpdateRow);

        FallbackDaysField = new MobileFormFieldLabel();
        FallbackDaysField.SetValue(MobileFormFieldLabel.IconProperty, "calendar");
        FallbackDaysField.SetValue(MobileFormFieldLabel.TextProperty, "Días máximos de respaldo");
        configStack.Children.Add(FallbackDaysField);

        var fallbackDaysEntry = new Entry { Keyboard = Keyboard.Numeric };
        fallbackDaysEntry.SetBinding(Entry.TextProperty, new Binding("FallbackDays"));
        configStack.Children.Add(fallbackDaysEntry);

        var statusMetaLabel = new Label { FontSize = 12 };
        statusMetaLabel.SetBinding(Label.TextProperty, new Binding("StatusMeta"));
        statusMetaLabel.SetValue(Label.TextColorProperty, GetResource("InkMuted"));
        configStack.Children.Add(statusMetaLabel);

        var lastSuccessLabel = new Label { FontSize = 12 };
        lastSuccessLabel.SetBinding(Label.TextProperty, new Binding("LastSuccessHuman"));
        lastSuccessLabel.SetValue(Label.TextColorProperty, GetResource("Gray500"));
        configStack.Children.Add(lastSuccessLabel);

        configCard.Content = configStack;
        content.Children.Add(configCard);

        SaveConfigButton = new Button { Text = "Guardar configuración" };
        SaveConfigButton.SetValue(StyleProperty, GetResource("MobilePrimaryButton"));
        SaveConfigButton.SetBinding(Button.CommandProperty, new Binding("SaveCommand"));
        SaveConfigButton.SetBinding(IsEnabledProperty, new Binding("IsSaving", converter: GetResource("InvertedBool") as IValueConverter));
        content.Children.Add(SaveConfigButton);

        RefreshRatesButton = new Button { Text = "Actualizar tasas ahora" };
        RefreshRatesButton.SetValue(StyleProperty, GetResource("MobileSecondaryButton"));
        RefreshRatesButton.SetBinding(Button.CommandProperty, new Binding("RefreshRatesCommand"));
        RefreshRatesButton.SetBinding(IsVisibleProperty, new Binding("UsesProviderRates"));
        RefreshRatesButton.SetBinding(IsEnabledProperty, new Binding("IsSaving", converter: GetResource("InvertedBool") as IValueConverter));
        content.Children.Add(RefreshRatesButton);

        var manualCard = new Border { Padding = new Thickness(14) };
        manualCard.SetValue(StyleProperty, GetResource("MobileCard"));
        manualCard.SetBinding(IsVisibleProperty, new Binding("ShowManualRateForm"));
        var manualStack = new VerticalStackLayout { Spacing = 10 };

        ManualRateSectionLabel = new Label { Text = "TASA MANUAL" };
        ManualRateSectionLabel.SetValue(StyleProperty, GetResource("MobileSectionTitle"));
        manualStack.Children.Add(ManualRateSectionLabel);

        ManualFromField = new MobileFormFieldLabel();
        ManualFromField.SetValue(MobileFormFieldLabel.IconProperty, "coins");
        ManualFromField.SetValue(MobileFormFieldLabel.TextProperty, "Moneda origen");
        manualStack.Children.Add(ManualFromField);

        var manualFromPicker = new Picker { ItemDisplayBinding = new Binding("Subtitle") };
        manualFromPicker.SetBinding(Picker.ItemsSourceProperty, new Binding("ManualFromOptions"));
        manualFromPicker.SetBinding(Picker.SelectedItemProperty, new Binding("SelectedManualFrom"));
        manualStack.Children.Add(manualFromPicker);

        var manualRateField = new MobileFormFieldLabel();
        manualRateField.SetValue(MobileFormFieldLabel.IconProperty, "sliders");
        manualRateField.SetBinding(MobileFormFieldLabel.TextProperty, new Binding("ManualRateLabel"));
        manualStack.Children.Add(manualRateField);

        var manualRateEntry = new Entry
        {
            Keyboard = Keyboard.Numeric,
            Placeholder = "0.00"
        };
        manualRateEntry.SetBinding(Entry.TextProperty, new Binding("ManualRateText"));
        manualStack.Children.Add(manualRateEntry);

        SaveManualRateButton = new Button { Text = "Guardar tasa manual" };
        SaveManualRateButton.SetValue(StyleProperty, GetResource("MobilePrimaryButton"));
        SaveManualRateButton.SetBinding(Button.CommandProperty, new Binding("SaveManualRateCommand"));
        SaveManualRateButton.SetBinding(IsEnabledProperty, new Binding("IsSaving", converter: GetResource("InvertedBool") as IValueConverter));
        manualStack.Children.Add(SaveManualRateButton);

        manualCard.Content = manualStack;
        content.Children.Add(manualCard);

        RatesSectionLabel = new Label { Text = "TASAS" };
        RatesSectionLabel.SetValue(StyleProperty, GetResource("MobileSectionTitle"));
        content.Children.Add(RatesSectionLabel);

        var ratesList = new VerticalStackLayout { Spacing = 8 };
        ratesList.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("Rates"));
        BindableLayout.SetItemTemplate(ratesList, new DataTemplate(CreateRateItemView));
        content.Children.Add(ratesList);

        Content = new ScrollView { Content = content };
    }

    /// <summary>
    /// Returns null when there is no current application or the key is missing, so a style, colour
    /// or converter silently falls back to its default.
    /// </summary>
    private static object? GetResource(string key)
    {
        // Checking Current first avoids dereferencing null when no application exists, and
        // TryGetValue avoids an exception on a missing key.
        if (Microsoft.Maui.Controls.Application.Current != null && Microsoft.Maui.Controls.Application.Current.Resources.TryGetValue(key, out var value))
        {
            return value;
        }

        return null;
    }
}
