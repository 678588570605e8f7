/*
 * Builds the vault form in code and binds each control to the view model by path. ShowFundSection
 * shows either the linked-funds section or the auto-reserve percentage entry, and the row
 * templates receive this page as their root.
 */
using Galnovex.Mobile.Controls;
using Galnovex.Mobile.Shared.ViewModels;

namespace Galnovex.Mobile.Views;

[QueryProperty(nameof(VaultIdText), "vaultId")]
public partial class MobileVaultFormPage : ContentPage
{
    /// <summary>
    /// The view model is assigned before the tree is built, so every binding resolves against it
    /// immediately.
    /// </summary>
    public MobileVaultFormPage(MobileVaultFormViewModel viewModel)
    {
        BindingContext = viewModel;
        InitializeComponent();
    }

    /// <summary>
    /// Builds the page in code; named pieces and templates reference this page as their root.
    /// </summary>
    private void InitializeComponent()
    {
        static object Resource(string key) => Microsoft.Maui.Controls.Application.Current!.Resources[key];

        static MobileFormFieldLabel FieldLabel(string icon, string text)
        {
            var fieldLabel = new MobileFormFieldLabel();
            fieldLabel.SetValue(MobileFormFieldLabel.IconProperty, icon);
            fieldLabel.SetValue(MobileFormFieldLabel.TextProperty, text);
            return fieldLabel;
        }

        static Picker BoundPicker(string itemsPath, string selectedPath)
        {
            var picker = new Picker { ItemDisplayBinding = new Binding("Name") };
            picker.SetBinding(Picker.ItemsSourceProperty, new Binding(itemsPath));
            picker.SetBinding(Picker.SelectedItemProperty, new Binding(selectedPath));
            return picker;
        }

        static Label MessageLabel(string path, string colorKey)
        {
            var label = new Label();
            label.SetBinding(Label.TextProperty, new Binding(path));
            label.SetValue(Label.TextColorProperty, Resource(colorKey));
            label.SetBinding(VisualElement.IsVisibleProperty, new Binding(path, converter: (IValueConverter)Resource("StringHasValue")));
            return label;
        }

        static ActivityIndicator BusyIndicator(string path)
        {
            var indicator = new ActivityIndicator();
            indicator.SetBinding(ActivityIndicator.IsRunningProperty, new Binding(path));
            indicator.SetValue(ActivityIndicator.ColorProperty, Resource("GalnovexBrand"));
            return indicator;
        }

        static Button SecondaryButton(string text, string commandPath, string visiblePath)
        {
            var button = new Button { Text = text };
            button.SetValue(VisualElement.StyleProperty, Resource("MobileSecondaryButton"));
            button.SetBinding(Button.CommandProperty, new Binding(commandPath));
            button.SetBinding(VisualElement.IsVisibleProperty, new Binding(visiblePath));
            return button;
        }

        Root = this;
        Title = "Bóveda";
        SetValue(VisualElement.BackgroundColorProperty, Resource("Gray100"));

        SectionEyebrowLabel = new Label { Text = "BÓVEDAS" };
        SectionEyebrowLabel.SetValue(VisualElement.StyleProperty, Resource("MobileSectionTitle"));

        var titleLabel = new Label();
        titleLabel.SetBinding(Label.TextProperty, new Binding("PageTitle"));
        titleLabel.SetValue(VisualElement.StyleProperty, Resource("MobileScreenTitle"));

        LeadLabel = new Label
        {
            Text = "Con fondos vinculados, el saldo reservado se calcula automáticamente desde el capital del fondo.",
            FontSize = 14,
            LineBreakMode = LineBreakMode.WordWrap
        };
        LeadLabel.SetValue(Label.TextColorProperty, Resource("InkMuted"));

        var errorLabel = MessageLabel("ErrorMessage", "Danger");
        var successLabel = MessageLabel("SuccessMessage", "Success");
        var loadingIndicator = BusyIndicator("IsLoading");

        NameField = FieldLabel("file-text", "Nombre");
        var nameEntry = new Entry();
        nameEntry.SetBinding(Entry.TextProperty, new Binding("Name"));

        DescriptionField = FieldLabel("file-text", "Descripción");
        var descriptionEditor = new Editor
        {
            AutoSize = EditorAutoSizeOption.TextChanges,
            MinimumHeightRequest = 64
        };
        descriptionEditor.SetBinding(Editor.TextProperty, new Binding("Description"));

        IconField = FieldLabel("sparkles", "Icono");
        var iconGrid = new MobileWrapGrid();
        iconGrid.SetBinding(MobileWrapGrid.ItemsSourceProperty, new Binding("IconChoices"));
        iconGrid.SetValue(MobileWrapGrid.SpanProperty, 5);
        iconGrid.SetValue(MobileWrapGrid.ItemTemplateProperty, new DataTemplate(new IconChoiceTemplate { root = this }.LoadDataTemplate));

        ColorField = FieldLabel("sparkles", "Color");
        var colorGrid = new MobileWrapGrid();
        colorGrid.SetBinding(MobileWrapGrid.ItemsSourceProperty, new Binding("ColorChoices"));
        colorGrid.SetValue(MobileWrapGrid.SpanProperty, 6);
        colorGrid.SetValue(MobileWrapGrid.ItemTemplateProperty, new DataTemplate(new ColorChoiceTemplate { root = this }.LoadDataTemplate));

        TargetField = FieldLabel("target", "Meta");
        var targetEntry = new Entry { Keyboard = Keyboard.Numeric };
        targetEntry.SetBinding(Entry.TextProperty, new Binding("TargetText"));

        CurrencyField = FieldLabel("coins", "Moneda");
        var currencyPicker = BoundPicker("Currencies", "SelectedCurrency");

        AutoReserveField = FieldLabel("percent", "Reserva automática desde ingresos");
        AutoReserveField.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowFundSection", converter: (IValueConverter)Resource("InvertedBool")));
        var autoPercentEntry = new Entry { Keyboard = Keyboard.Numeric };
        autoPercentEntry.SetBinding(Entry.TextProperty, new Binding("AutoPercentText"));
        autoPercentEntry.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowFundSection", converter: (IValueConverter)Resource("InvertedBool")));

        LinkedFundsField = FieldLabel("wallet", "Fondos de capital vinculados");
        LinkedFundsHint = new Label
        {
            Text = "Reserva un % del saldo actual de cada fondo. No crea dinero nuevo.",
            FontSize = 12,
            LineBreakMode = LineBreakMode.WordWrap
        };
        LinkedFundsHint.SetValue(Label.TextColorProperty, Resource("InkMuted"));

        var fundAllocationsList = new VerticalStackLayout { Spacing = 8 };
        fundAllocationsList.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("FundAllocations"));
        fundAllocationsList.SetValue(BindableLayout.ItemTemplateProperty, new DataTemplate(new FundAllocationTemplate { root = this }.LoadDataTemplate));

        AddFundButton = new Button { Text = "+ Agregar fondo" };
        AddFundButton.SetValue(VisualElement.StyleProperty, Resource("MobileSecondaryButton"));
        AddFundButton.SetBinding(Button.CommandProperty, new Binding("AddFundRowCommand"));

        var linkedFundsSection = new VerticalStackLayout
        {
            Spacing = 8,
            Children = { LinkedFundsField, LinkedFundsHint, fundAllocationsList, AddFundButton }
        };
        linkedFundsSection.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowFundSection"));

        StatusField = FieldLabel("shield", "Estado");
        var statusPicker = BoundPicker("Statuses", "SelectedStatus");

        PriorityField = FieldLabel("sliders", "Prioridad");
        var priorityPicker = BoundPicker("Priorities", "SelectedPriority");

        var card = new Border
        {
            Padding = 16,
            Content = new VerticalStackLayout
            {
                Spacing = 10,
                Children =
                {
                    NameField, nameEntry,
                    DescriptionField, descriptionEditor,
                    IconField, iconGrid,
                    ColorField, colorGrid,
                    TargetField, targetEntry,
                    CurrencyField, currencyPicker,
                    AutoReserveField, autoPercentEntry,
                    linkedFundsSection,
                    StatusField, statusPicker,
                    PriorityField, priorityPicker
                }
            }
        };
        card.SetValue(VisualElement.StyleProperty, Resource("MobileCard"));

        var saveButton = new Button();
        saveButton.SetBinding(Button.TextProperty, new Binding("SaveButtonLabel"));
        saveButton.SetValue(VisualElement.StyleProperty, Resource("MobilePrimaryButton"));
        saveButton.SetBinding(Button.CommandProperty, new Binding("SaveCommand"));

        ArchiveButton = SecondaryButton("Archivar", "ArchiveCommand", "ShowArchive");
        RestoreButton = SecondaryButton("Restaurar", "RestoreCommand", "ShowRestore");
        DeleteButton = SecondaryButton("Eliminar", "DeleteCommand", "ShowDelete");

        var savingIndicator = BusyIndicator("IsSaving");

        var stack = new VerticalStackLayout
        {
            Padding = new Thickness(20, 16, 20, 40),
            Spacing = 14,
            Children =
            {
                SectionEyebrowLabel,
                titleLabel,
                LeadLabel,
                errorLabel,
                successLabel,
                loadingIndicator,
                card,
                saveButton,
                ArchiveButton,
                RestoreButton,
                DeleteButton,
                savingIndicator
            }
        };

        Content = new ScrollView { Content = stack };
    }
}
