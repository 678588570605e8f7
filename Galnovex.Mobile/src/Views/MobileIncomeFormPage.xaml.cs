/*
 * Builds the income form page in code and binds it to MobileIncomeFormViewModel.
 * InitializeComponent creates every control, binds each one to a view-model property, pulls styles
 * and colours through Resource, and registers the named elements in the page's name scope. The
 * incomeId and duplicateFrom query values are normalised when they are set. On the first
 * appearance they are parsed into ids for LoadAsync, and any pending voice prefill is then applied
 * on top. The save button runs the view model's SaveCommand, and small factory helpers build the
 * repeated labels, pickers, toggle rows, cards and item templates.
 */
using Galnovex.Mobile.Controls;
using Galnovex.Mobile.Shared.ViewModels;
using Galnovex.Mobile.Shared.Voice;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace Galnovex.Mobile.Views;

// Form nativo del registro de ingreso (mockup "Nuevo ingreso").
// Seccion "Datos generales" (fuente, monto, moneda, descripcion, fecha),
// seccion "Clasificacion" (destino, tipo, frecuencia, metodo de pago,
// reservar en boveda, origen) y resumen.
[QueryProperty(nameof(IncomeIdText), "incomeId")]
[QueryProperty(nameof(DuplicateFromText), "duplicateFrom")]
public partial class MobileIncomeFormPage : ContentPage
{
    /// <summary>
    /// Assigned once in the constructor, and also used as the BindingContext for every binding
    /// created in InitializeComponent.
    /// </summary>
    private readonly MobileIncomeFormViewModel _viewModel;
    /// <summary>
    /// Set before the await, so a second OnAppearing while LoadAsync is still running also returns
    /// early, and returning to the page never reloads it or re-applies the voice prefill.
    /// </summary>
    private bool _loaded;

    /// <summary>
    /// InitializeComponent assigns every element field below, as its MemberNotNull attributes
    /// declare, so they are non-null once construction ends.
    /// </summary>
    private MobileIncomeFormPage Root;
    private Label SectionEyebrowLabel;
    private Label LeadLabel;
    private MobileFormFieldLabel IncomeSourceField;
    private Label IncomeSourceHint;
    private Picker SourcePicker;
    private MobileFormFieldLabel AmountField;
    private Label AmountHint;
    private Entry AmountEntry;
    private MobileFormFieldLabel CurrencyField;
    private MobileFormFieldLabel DescriptionField;
    private Label DescriptionHint;
    private MobileFormFieldLabel IncomeDateField;
    private Label IncomeDateHint;
    private Button TodayButton;
    private MobileFormFieldLabel DestinationField;
    private Label DestinationHint;
    private MobileFormFieldLabel IncomeTypeField;
    private Label IncomeTypeHint;
    private MobileFormFieldLabel FrequencyField;
    private MobileFormFieldLabel PaymentMethodField;
    private Label PaymentMethodHint;
    private MobileFormFieldLabel ReserveField;
    private Label ReserveHint;
    private MobileFormFieldLabel IncomeOriginField;
    private Label IncomeOriginHint;
    private Label SummarySectionLabel;
    private Label IncomeCorrectLabel;
    private Button SaveIncomeButton;

    /// <summary>
    /// InitializeComponent runs before BindingContext is set, so the bindings it creates start
    /// resolving only when the view model is assigned two lines later.
    /// </summary>
    public MobileIncomeFormPage(MobileIncomeFormViewModel viewModel)
    {
        InitializeComponent();
        _viewModel = viewModel;
        BindingContext = _viewModel;
    }

    // Editar (habilitado desde el listado): precarga desde GET + update.
    private string? _incomeId;
    /// <summary>
    /// Blank or whitespace-only query values are stored as null, so an empty "incomeId" parameter
    /// never turns on edit mode.
    /// </summary>
    public string? IncomeIdText { get => _incomeId; set => _incomeId = string.IsNullOrWhiteSpace(value) ? null : value; }

    /// <summary>
    /// Holds the id of a record to copy. Like _incomeId, it is either null or non-blank text.
    /// </summary>
    private string? _duplicateFrom;
    // Duplicar: precarga como registro NUEVO (sin ID propio).
    public string? DuplicateFromText { get => _duplicateFrom; set => _duplicateFrom = string.IsNullOrWhiteSpace(value) ? null : value; }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        if (_loaded)
            return;
        _loaded = true;
        // Each id goes through ParseId. For example, incomeId "42" passes 42, while "abc" passes
        // null, the same as an absent parameter.
        await _viewModel.LoadAsync(ParseId(_incomeId), ParseId(_duplicateFrom));
        // Prefilled voice values go on top of what was loaded.
        VoiceFormPrefillSession.TryApplyTo(_viewModel);
    }

    /// <summary>
    /// Hooked to SaveIncomeButton.Clicked in InitializeComponent. It runs SaveCommand with a null
    /// parameter.
    /// </summary>
    private async void OnSaveClicked(object? sender, EventArgs e) => await _viewModel.SaveCommand.ExecuteAsync(null);

    /// <summary>
    /// Gives null for null, blank, non-numeric or out-of-range text. "007" parses to 7.
    /// </summary>
    private static long? ParseId(string? text) => long.TryParse(text, out var id) ? id : null;

    /// <summary>
    /// Passed to the destination DataTemplate, so each call builds a fresh tile view tree.
    /// </summary>
    private object CreateDestinationTile() => new DestinationTileTemplate().LoadDataTemplate();

    /// <summary>
    /// Passed to the vault allocations BindableLayout template. Each call builds one new row grid.
    /// </summary>
    private object CreateVaultAllocationRow() => new VaultAllocationRowTemplate().LoadDataTemplate();

    /// <summary>
    /// Every field listed here is assigned, then registered under its own name in the page name
    /// scope. FindByName lookups such as "Root" depend on that registration. StyleId is only filled
    /// when still unset.
    /// </summary>
    [MemberNotNull(nameof(Root))]
    [MemberNotNull(nameof(SectionEyebrowLabel))]
    [MemberNotNull(nameof(LeadLabel))]
    [MemberNotNull(nameof(IncomeSourceField))]
    [MemberNotNull(nameof(IncomeSourceHint))]
    [MemberNotNull(nameof(SourcePicker))]
    [MemberNotNull(nameof(AmountField))]
    [MemberNotNull(nameof(AmountHint))]
    [MemberNotNull(nameof(AmountEntry))]
    [MemberNotNull(nameof(CurrencyField))]
    [MemberNotNull(nameof(DescriptionField))]
    [MemberNotNull(nameof(DescriptionHint))]
    [MemberNotNull(nameof(IncomeDateField))]
    [MemberNotNull(nameof(IncomeDateHint))]
    [MemberNotNull(nameof(TodayButton))]
    [MemberNotNull(nameof(DestinationField))]
    [MemberNotNull(nameof(DestinationHint))]
    [MemberNotNull(nameof(IncomeTypeField))]
    [MemberNotNull(nameof(IncomeTypeHint))]
    [MemberNotNull(nameof(FrequencyField))]
    [MemberNotNull(nameof(PaymentMethodField))]
    [MemberNotNull(nameof(PaymentMethodHint))]
    [MemberNotNull(nameof(ReserveField))]
    [MemberNotNull(nameof(ReserveHint))]
    [MemberNotNull(nameof(IncomeOriginField))]
    [MemberNotNull(nameof(IncomeOriginHint))]
    [MemberNotNull(nameof(SummarySectionLabel))]
    [MemberNotNull(nameof(IncomeCorrectLabel))]
    [MemberNotNull(nameof(SaveIncomeButton))]
    private void InitializeComponent()
    {
        Root = this;
        SetBinding(TitleProperty, new Binding("PageTitle"));
        SetValue(BackgroundColorProperty, Resource("Gray100"));

        var contentStack = new VerticalStackLayout { Padding = new Thickness(20, 16, 20, 40), Spacing = 14 };

        SectionEyebrowLabel = new Label { Text = "NUEVO REGISTRO" };
        SectionEyebrowLabel.SetValue(VisualElement.StyleProperty, Resource("MobileSectionTitle"));
        contentStack.Children.Add(SectionEyebrowLabel);

        var titleLabel = new Label();
        titleLabel.SetBinding(Label.TextProperty, new Binding("PageTitle"));
        titleLabel.SetValue(VisualElement.StyleProperty, Resource("MobileScreenTitle"));
        contentStack.Children.Add(titleLabel);

        LeadLabel = new Label
        {
            Text = "Registra un nuevo ingreso y clasifícalo correctamente.",
            FontSize = 14,
            LineBreakMode = LineBreakMode.WordWrap,
        };
        LeadLabel.SetValue(Label.TextColorProperty, Resource("InkMuted"));
        contentStack.Children.Add(LeadLabel);

        var loadingIndicator = new ActivityIndicator();
        loadingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, new Binding("IsLoading"));
        loadingIndicator.SetValue(ActivityIndicator.ColorProperty, Resource("GalnovexBrand"));
        contentStack.Children.Add(loadingIndicator);

        contentStack.Children.Add(CreateMessageLabel("ErrorMessage", "Danger"));
        contentStack.Children.Add(CreateMessageLabel("SuccessMessage", "Success"));

        var formStack = new VerticalStackLayout { Spacing = 10 };

        IncomeSourceField = CreateFieldLabel("wallet", "Fuente de ingreso");
        formStack.Children.Add(IncomeSourceField);
        IncomeSourceHint = CreateHint("¿De dónde proviene este dinero?");
        formStack.Children.Add(IncomeSourceHint);
        SourcePicker = CreatePicker("Sources", "SelectedSource");
        SourcePicker.Title = "Selecciona una fuente";
        formStack.Children.Add(SourcePicker);

        AmountField = CreateFieldLabel("coins", "Monto");
        formStack.Children.Add(AmountField);
        AmountHint = CreateHint("Ingresa el valor del ingreso.");
        formStack.Children.Add(AmountHint);
        AmountEntry = new Entry { Keyboard = Keyboard.Numeric, Placeholder = "0" };
        AmountEntry.SetBinding(Entry.TextProperty, new Binding("AmountText"));
        formStack.Children.Add(AmountEntry);

        CurrencyField = CreateFieldLabel("coins", "Moneda");
        formStack.Children.Add(CurrencyField);
        formStack.Children.Add(CreatePicker("Currencies", "SelectedCurrency"));

        DescriptionField = CreateFieldLabel("file-text", "Descripción");
        formStack.Children.Add(DescriptionField);
        DescriptionHint = CreateHint("Añade detalles o notas adicionales (opcional).");
        formStack.Children.Add(DescriptionHint);
        var descriptionEditor = new Editor
        {
            AutoSize = EditorAutoSizeOption.TextChanges,
            MaxLength = 200,
            MinimumHeightRequest = 72,
        };
        descriptionEditor.SetBinding(Editor.TextProperty, new Binding("Description"));
        formStack.Children.Add(descriptionEditor);
        var descriptionLength = new Label { FontSize = 11, HorizontalTextAlignment = TextAlignment.End };
        descriptionLength.SetBinding(Label.TextProperty, new Binding("DescriptionLength", stringFormat: "{0}/200"));
        descriptionLength.SetValue(Label.TextColorProperty, Resource("Gray500"));
        formStack.Children.Add(descriptionLength);

        IncomeDateField = CreateFieldLabel("calendar", "Fecha del ingreso");
        formStack.Children.Add(IncomeDateField);
        IncomeDateHint = CreateHint("Selecciona la fecha en que se recibió el ingreso.");
        formStack.Children.Add(IncomeDateHint);
        var dateRow = new Grid
        {
            ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto) },
            ColumnSpacing = 8,
        };
        var incomeDate = new DatePicker();
        incomeDate.SetBinding(DatePicker.DateProperty, new Binding("ReceivedAt"));
        dateRow.Children.Add(incomeDate);
        TodayButton = new Button { Text = "Hoy" };
        Grid.SetColumn(TodayButton, 1);
        TodayButton.SetValue(VisualElement.StyleProperty, Resource("MobileSecondaryButton"));
        TodayButton.SetBinding(Button.CommandProperty, new Binding("SetTodayCommand"));
        dateRow.Children.Add(TodayButton);
        formStack.Children.Add(dateRow);

        DestinationField = CreateFieldLabel("target", "Destino del ingreso (opcional)");
        formStack.Children.Add(DestinationField);
        DestinationHint = CreateHint("Asigna este ingreso a un objetivo financiero.");
        formStack.Children.Add(DestinationHint);
        var destinationTiles = new MobileWrapGrid();
        destinationTiles.SetBinding(MobileWrapGrid.ItemsSourceProperty, new Binding("DestinationChoices"));
        destinationTiles.SetValue(MobileWrapGrid.SpanProperty, 2);
        destinationTiles.SetValue(MobileWrapGrid.ItemTemplateProperty, new DataTemplate(CreateDestinationTile));
        formStack.Children.Add(destinationTiles);

        IncomeTypeField = CreateFieldLabel("refresh-cw", "Tipo de ingreso");
        IncomeTypeHint = CreateHint("¿Este ingreso se recibe de forma periódica?");
        formStack.Children.Add(CreateToggleRow(IncomeTypeField, IncomeTypeHint, "IsRecurring", LayoutOptions.Center));

        var frequencyColumn = new VerticalStackLayout { Spacing = 8 };
        frequencyColumn.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsRecurring"));
        FrequencyField = CreateFieldLabel("calendar", "Frecuencia");
        frequencyColumn.Children.Add(FrequencyField);
        frequencyColumn.Children.Add(CreatePicker("Frequencies", "SelectedFrequency"));
        formStack.Children.Add(frequencyColumn);

        PaymentMethodField = CreateFieldLabel("credit-card", "Método de pago");
        formStack.Children.Add(PaymentMethodField);
        PaymentMethodHint = CreateHint("¿Cómo recibiste este ingreso?");
        formStack.Children.Add(PaymentMethodHint);
        formStack.Children.Add(CreatePicker("Methods", "SelectedMethod"));

        ReserveField = CreateFieldLabel("shield", "¿Deseas reservar parte de este ingreso?");
        ReserveHint = CreateHint("El dinero seguirá en la misma cuenta; solo cambiará su disponibilidad.");
        ReserveHint.LineBreakMode = LineBreakMode.WordWrap;
        formStack.Children.Add(CreateToggleRow(ReserveField, ReserveHint, "ReserveInVaults", LayoutOptions.Start));

        var vaultAllocations = new VerticalStackLayout { Spacing = 8 };
        vaultAllocations.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("VaultAllocations"));
        vaultAllocations.SetBinding(VisualElement.IsVisibleProperty, new Binding("ReserveInVaults"));
        BindableLayout.SetItemTemplate(vaultAllocations, new DataTemplate(CreateVaultAllocationRow));
        formStack.Children.Add(vaultAllocations);

        var vaultTotal = new Label { FontSize = 13, FontAttributes = FontAttributes.Bold };
        vaultTotal.SetBinding(Label.TextProperty, new Binding("VaultTotalLabel", stringFormat: "Total a reservar: {0}"));
        vaultTotal.SetBinding(VisualElement.IsVisibleProperty, new Binding("ReserveInVaults"));
        vaultTotal.SetValue(Label.TextColorProperty, Resource("Ink"));
        formStack.Children.Add(vaultTotal);

        IncomeOriginField = CreateFieldLabel("landmark", "Origen del ingreso (opcional)");
        formStack.Children.Add(IncomeOriginField);
        IncomeOriginHint = CreateHint("Qué unidad de negocio genera este ingreso.");
        formStack.Children.Add(IncomeOriginHint);
        formStack.Children.Add(CreatePicker("Origins", "SelectedOrigin"));

        contentStack.Children.Add(CreateCard(formStack));

        var summaryStack = new VerticalStackLayout { Spacing = 6 };
        SummarySectionLabel = new Label { Text = "RESUMEN" };
        SummarySectionLabel.SetValue(VisualElement.StyleProperty, Resource("MobileSectionTitle"));
        summaryStack.Children.Add(SummarySectionLabel);
        var previewLabel = new Label { FontSize = 13, LineBreakMode = LineBreakMode.WordWrap };
        previewLabel.SetBinding(Label.TextProperty, new Binding("PreviewLabel"));
        previewLabel.SetValue(Label.TextColorProperty, Resource("InkMuted"));
        summaryStack.Children.Add(previewLabel);
        var correctRow = new HorizontalStackLayout { Spacing = 6 };
        var correctIcon = new MobileLucideIcon();
        correctIcon.SetValue(MobileLucideIcon.IconProperty, "check");
        correctIcon.SetValue(MobileLucideIcon.SizeProperty, 14d);
        correctIcon.SetValue(MobileLucideIcon.ColorProperty, Resource("GalnovexBrand"));
        correctRow.Children.Add(correctIcon);
        IncomeCorrectLabel = new Label
        {
            Text = "Ingreso correcto",
            FontSize = 12,
            FontAttributes = FontAttributes.Bold,
            VerticalOptions = LayoutOptions.Center,
        };
        IncomeCorrectLabel.SetValue(Label.TextColorProperty, Resource("GalnovexBrand"));
        correctRow.Children.Add(IncomeCorrectLabel);
        summaryStack.Children.Add(correctRow);
        contentStack.Children.Add(CreateCard(summaryStack));

        SaveIncomeButton = new Button { Text = "Guardar ingreso" };
        SaveIncomeButton.SetValue(VisualElement.StyleProperty, Resource("MobilePrimaryButton"));
        SaveIncomeButton.Clicked += OnSaveClicked;
        contentStack.Children.Add(SaveIncomeButton);

        var savingIndicator = new ActivityIndicator();
        savingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, new Binding("IsSaving"));
        savingIndicator.SetValue(ActivityIndicator.ColorProperty, Resource("GalnovexBrand"));
        contentStack.Children.Add(savingIndicator);

        Content = new ScrollView { Content = contentStack };

        var nameScope = Microsoft.Maui.Controls.Internals.NameScope.GetNameScope(this)
            ?? new Microsoft.Maui.Controls.Internals.NameScope();
        Microsoft.Maui.Controls.Internals.NameScope.SetNameScope(this, nameScope);
        foreach (var (name, element) in new (string, Element)[]
        {
            ("Root", Root),
            ("SectionEyebrowLabel", SectionEyebrowLabel),
            ("LeadLabel", LeadLabel),
            ("IncomeSourceField", IncomeSourceField),
            ("IncomeSourceHint", IncomeSourceHint),
            ("SourcePicker", SourcePicker),
            ("AmountField", AmountField),
            ("AmountHint", AmountHint),
            ("AmountEntry", AmountEntry),
            ("CurrencyField", CurrencyField),
            ("DescriptionField", DescriptionField),
            ("DescriptionHint", DescriptionHint),
            ("IncomeDateField", IncomeDateField),
            ("IncomeDateHint", IncomeDateHint),
            ("TodayButton", TodayButton),
            ("DestinationField", DestinationField),
            ("DestinationHint", DestinationHint),
            ("IncomeTypeField", IncomeTypeField),
            ("IncomeTypeHint", IncomeTypeHint),
            ("FrequencyField", FrequencyField),
            ("PaymentMethodField", PaymentMethodField),
            ("PaymentMethodHint", PaymentMethodHint),
            ("ReserveField", ReserveField),
            ("ReserveHint", ReserveHint),
            ("IncomeOriginField", IncomeOriginField),
            ("IncomeOriginHint", IncomeOriginHint),
            ("SummarySectionLabel", SummarySectionLabel),
            ("IncomeCorrectLabel", IncomeCorrectLabel),
            ("SaveIncomeButton", SaveIncomeButton),
        })
        {
            nameScope.RegisterName(name, element);
            element.StyleId ??= name;
        }
    }

    /// <summary>
    /// Looks in page resources first, then application resources. A missing key throws
    /// KeyNotFoundException, so any absent style or color key makes the page fail while it is being
    /// built.
    /// </summary>
    private object Resource(string key)
    {
        // Page resources take priority when both dictionaries define the key.
        if (Resources.TryGetValue(key, out var value))
            return value;
        if (Microsoft.Maui.Controls.Application.Current is not null && Microsoft.Maui.Controls.Application.Current.Resources.TryGetValue(key, out value))
            return value;
        throw new KeyNotFoundException($"StaticResource not found for key {key}");
    }

    /// <summary>
    /// The label is visible only while the bound string has a value, as judged by the
    /// "StringHasValue" converter. Otherwise it takes no space.
    /// </summary>
    private Label CreateMessageLabel(string path, string colorKey)
    {
        var label = new Label();
        label.SetBinding(Label.TextProperty, new Binding(path));
        label.SetValue(Label.TextColorProperty, Resource(colorKey));
        label.SetBinding(VisualElement.IsVisibleProperty,
            new Binding(path, converter: (IValueConverter)Resource("StringHasValue")));
        return label;
    }

    /// <summary>
    /// Static because it reads no resources. It only sets the icon and text properties on a new
    /// field label.
    /// </summary>
    private static MobileFormFieldLabel CreateFieldLabel(string icon, string text)
    {
        var field = new MobileFormFieldLabel();
        field.SetValue(MobileFormFieldLabel.IconProperty, icon);
        field.SetValue(MobileFormFieldLabel.TextProperty, text);
        return field;
    }

    /// <summary>
    /// Every hint is 12pt with the InkMuted colour. Callers change a hint afterwards when needed,
    /// as with ReserveHint's word wrapping.
    /// </summary>
    private Label CreateHint(string text)
    {
        var hint = new Label { Text = text, FontSize = 12 };
        hint.SetValue(Label.TextColorProperty, Resource("InkMuted"));
        return hint;
    }

    private static Picker CreatePicker(string itemsPath, string selectedPath)
    {
        // Items are displayed through their "Name" property, so every items source bound here must
        // expose Name.
        var picker = new Picker { ItemDisplayBinding = new Binding("Name") };
        // SelectedItem binds two-way by default, so choosing an item writes it back to the
        // selectedPath property.
        picker.SetBinding(Picker.ItemsSourceProperty, new Binding(itemsPath));
        picker.SetBinding(Picker.SelectedItemProperty, new Binding(selectedPath));
        return picker;
    }

    /// <summary>
    /// Used for the recurring-income and reserve toggles. toggleOptions sets the switch's vertical
    /// alignment: Center for IncomeType and Start for Reserve, whose hint wraps over several lines.
    /// </summary>
    private Grid CreateToggleRow(View field, View hint, string togglePath, LayoutOptions toggleOptions)
    {
        var row = new Grid
        {
            ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto) },
            ColumnSpacing = 8,
        };
        var textColumn = new VerticalStackLayout { Spacing = 2 };
        textColumn.Children.Add(field);
        textColumn.Children.Add(hint);
        row.Children.Add(textColumn);
        // The switch sits in the Auto column on the right. The star column holds the label and
        // hint so long hints wrap instead of pushing the switch off screen.
        var toggle = new Switch { VerticalOptions = toggleOptions };
        Grid.SetColumn(toggle, 1);
        // IsToggled binds two-way by default, so flipping the switch updates the flag that shows
        // or hides the frequency column or the vault rows and total.
        toggle.SetBinding(Switch.IsToggledProperty, new Binding(togglePath));
        toggle.SetValue(Switch.OnColorProperty, Resource("GalnovexBrand"));
        row.Children.Add(toggle);
        return row;
    }

    private Border CreateCard(View content)
    {
        // Padding is a local value, so it overrides any Padding set by the MobileCard style
        // applied next.
        var card = new Border { Padding = new Thickness(16), Content = content };
        card.SetValue(VisualElement.StyleProperty, Resource("MobileCard"));
        return card;
    }
}
