/*
 * Builds the setup-catalog form in code, binding every control to a path on the page's
 * BindingContext. InitializeComponent stacks the header, loading and message indicators, a card of
 * optional sections and the save button inside a scroll view. The static helpers below build each
 * section, field label, input, wrap grid and switch row the same way. Each optional section shows
 * or hides as its Show… flag on the view model changes.
 */
using Galnovex.Mobile.Controls;

namespace Galnovex.Mobile.Views;

[QueryProperty(nameof(CatalogKey), "key")]
[QueryProperty(nameof(ItemIdText), "id")]
public partial class MobileSetupCatalogFormPage : ContentPage
{
	/// <summary>
	/// These fields hold the controls built by InitializeComponent, and Root holds the page itself;
	/// all of them stay null until that method runs.
	/// </summary>
	private MobileSetupCatalogFormPage Root;
	private Label LeadLabel;
	private MobileFormFieldLabel NameField;
	private Entry NameEntry;
	private MobileFormFieldLabel DescriptionField;
	private MobileFormFieldLabel NotesField;
	private MobileFormFieldLabel OriginTypeField;
	private MobileFormFieldLabel OriginCurrencyField;
	private MobileFormFieldLabel PaymentTypeField;
	private MobileFormFieldLabel SupplierTypeField;
	private MobileFormFieldLabel PhoneField;
	private MobileFormFieldLabel EmailField;
	private MobileFormFieldLabel IconField;
	private MobileFormFieldLabel ColorField;
	private MobileFormFieldLabel StatusField;
	private Label ActiveLabel;
	private MobileFormFieldLabel AssetCategoryField;
	private MobileFormFieldLabel SortOrderField;
	private Label GeneratesIncomeLabel;
	private Label IncludesNetWorthLabel;
	private Label DepreciableLabel;
	private Label LiquidLabel;
	private Button SaveButton;

	/// <summary>
	/// The view-model constructor chains here through this(), so the tree exists before
	/// BindingContext is assigned.
	/// </summary>
	public MobileSetupCatalogFormPage()
	{
		InitializeComponent();
	}

	/// <summary>
	/// Builds the whole tree in code; every binding path resolves against the BindingContext set
	/// elsewhere, so a renamed view-model property fails silently.
	/// </summary>
	private void InitializeComponent()
	{
		Root = this;

		this.SetBinding(TitleProperty, "PageTitle");
		SetValue(BackgroundColorProperty, Resource("Gray100"));

		var content = new VerticalStackLayout
		{
			Padding = new Thickness(20, 16, 20, 40),
			Spacing = 14
		};

		var eyebrowLabel = new Label();
		eyebrowLabel.SetBinding(Label.TextProperty, "Eyebrow");
		eyebrowLabel.SetValue(StyleProperty, Resource("MobileSectionTitle"));
		content.Children.Add(eyebrowLabel);

		var titleLabel = new Label();
		titleLabel.SetBinding(Label.TextProperty, "PageTitle");
		titleLabel.SetValue(StyleProperty, Resource("MobileScreenTitle"));
		content.Children.Add(titleLabel);

		LeadLabel = new Label
		{
			Text = "Mismos campos y persistencia que Desktop.",
			FontSize = 13,
			LineBreakMode = LineBreakMode.WordWrap
		};
		LeadLabel.SetValue(Label.TextColorProperty, Resource("InkMuted"));
		content.Children.Add(LeadLabel);

		var loadingIndicator = new ActivityIndicator();
		loadingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsLoading");
		loadingIndicator.SetValue(ActivityIndicator.ColorProperty, Resource("GalnovexBrand"));
		content.Children.Add(loadingIndicator);

		var errorLabel = new Label();
		errorLabel.SetBinding(Label.TextProperty, "ErrorMessage");
		errorLabel.SetValue(Label.TextColorProperty, Resource("Danger"));
		errorLabel.SetBinding(IsVisibleProperty, new Binding("ErrorMessage", converter: (IValueConverter)Resource("StringHasValue")));
		content.Children.Add(errorLabel);

		var successLabel = new Label();
		successLabel.SetBinding(Label.TextProperty, "SuccessMessage");
		successLabel.SetValue(Label.TextColorProperty, Resource("Success"));
		successLabel.SetBinding(IsVisibleProperty, new Binding("SuccessMessage", converter: (IValueConverter)Resource("StringHasValue")));
		content.Children.Add(successLabel);

		var card = new Border { Padding = new Thickness(16) };
		card.SetValue(StyleProperty, Resource("MobileCard"));

		var cardContent = new VerticalStackLayout { Spacing = 10 };

		NameField = CreateFieldLabel("file-text", "Nombre *");
		cardContent.Children.Add(NameField);

		NameEntry = new Entry { Placeholder = "Nombre" };
		NameEntry.SetBinding(Entry.TextProperty, "Name");
		cardContent.Children.Add(NameEntry);

		var descriptionSection = CreateSection("ShowDescription");
		DescriptionField = CreateFieldLabel("file-text", "Descripción");
		descriptionSection.Children.Add(DescriptionField);
		descriptionSection.Children.Add(CreateEditor("Description"));
		cardContent.Children.Add(descriptionSection);

		var notesSection = CreateSection("ShowNotes");
		NotesField = CreateFieldLabel("file-text", "Notas");
		notesSection.Children.Add(NotesField);
		notesSection.Children.Add(CreateEditor("Notes"));
		cardContent.Children.Add(notesSection);

		var originSection = CreateSection("ShowOriginFields");
		OriginTypeField = CreateFieldLabel("landmark", "Tipo");
		originSection.Children.Add(OriginTypeField);
		originSection.Children.Add(CreatePicker("OriginTypes", "SelectedOriginType"));
		OriginCurrencyField = CreateFieldLabel("coins", "Moneda");
		originSection.Children.Add(OriginCurrencyField);
		originSection.Children.Add(CreatePicker("Currencies", "SelectedCurrency"));
		cardContent.Children.Add(originSection);

		var paymentSection = CreateSection("ShowPaymentFields");
		PaymentTypeField = CreateFieldLabel("credit-card", "Tipo");
		paymentSection.Children.Add(PaymentTypeField);
		paymentSection.Children.Add(CreatePicker("PaymentTypes", "SelectedPaymentType"));
		cardContent.Children.Add(paymentSection);

		var supplierSection = CreateSection("ShowSupplierFields");
		SupplierTypeField = CreateFieldLabel("briefcase", "Tipo");
		supplierSection.Children.Add(SupplierTypeField);
		supplierSection.Children.Add(CreatePicker("SupplierTypes", "SelectedSupplierType"));
		PhoneField = CreateFieldLabel("phone", "Teléfono");
		supplierSection.Children.Add(PhoneField);
		supplierSection.Children.Add(CreateEntry("Phone", Keyboard.Telephone));
		EmailField = CreateFieldLabel("mail", "Email");
		supplierSection.Children.Add(EmailField);
		supplierSection.Children.Add(CreateEntry("Email", Keyboard.Email));
		cardContent.Children.Add(supplierSection);

		var iconColorSection = CreateSection("ShowIconColor");
		IconField = CreateFieldLabel("sparkles", "Icono");
		iconColorSection.Children.Add(IconField);
		iconColorSection.Children.Add(CreateWrapGrid("IconChoices", 5, new DataTemplate(LoadIconChoiceTemplate)));
		ColorField = CreateFieldLabel("sparkles", "Color");
		iconColorSection.Children.Add(ColorField);
		iconColorSection.Children.Add(CreateWrapGrid("ColorChoices", 6, new DataTemplate(LoadColorChoiceTemplate)));
		cardContent.Children.Add(iconColorSection);

		var statusSection = CreateSection("ShowStatusPicker");
		StatusField = CreateFieldLabel("shield", "Estado");
		statusSection.Children.Add(StatusField);
		statusSection.Children.Add(CreatePicker("StatusOptions", "SelectedStatus"));
		cardContent.Children.Add(statusSection);

		ActiveLabel = CreateSwitchLabel("Activa");
		var activeRow = CreateSwitchRow(ActiveLabel, "IsActive");
		activeRow.SetBinding(IsVisibleProperty, "ShowActiveSwitch");
		cardContent.Children.Add(activeRow);

		var assetSection = CreateSection("ShowAssetFlags");
		AssetCategoryField = CreateFieldLabel("layers", "Categoría");
		assetSection.Children.Add(AssetCategoryField);
		assetSection.Children.Add(CreatePicker("AssetCategories", "SelectedAssetCategory"));
		SortOrderField = CreateFieldLabel("sliders", "Orden");
		assetSection.Children.Add(SortOrderField);
		assetSection.Children.Add(CreateEntry("SortOrderText", Keyboard.Numeric));
		GeneratesIncomeLabel = CreateSwitchLabel("Genera ingreso");
		assetSection.Children.Add(CreateSwitchRow(GeneratesIncomeLabel, "GeneratesIncome"));
		IncludesNetWorthLabel = CreateSwitchLabel("Incluye en patrimonio neto");
		IncludesNetWorthLabel.LineBreakMode = LineBreakMode.WordWrap;
		assetSection.Children.Add(CreateSwitchRow(IncludesNetWorthLabel, "IncludesInNetWorth"));
		DepreciableLabel = CreateSwitchLabel("Depreciable");
		assetSection.Children.Add(CreateSwitchRow(DepreciableLabel, "IsDepreciable"));
		LiquidLabel = CreateSwitchLabel("Líquido");
		assetSection.Children.Add(CreateSwitchRow(LiquidLabel, "IsLiquid"));
		cardContent.Children.Add(assetSection);

		card.Content = cardContent;
		content.Children.Add(card);

		SaveButton = new Button { Text = "Guardar" };
		SaveButton.SetValue(StyleProperty, Resource("MobilePrimaryButton"));
		SaveButton.Clicked += OnSaveClicked;
		content.Children.Add(SaveButton);

		var savingIndicator = new ActivityIndicator();
		savingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsSaving");
		savingIndicator.SetValue(ActivityIndicator.ColorProperty, Resource("GalnovexBrand"));
		content.Children.Add(savingIndicator);

		Content = new ScrollView { Content = content };
	}

	/// <summary>
	/// Throws if the key is missing from the application resources, so every style, colour and
	/// converter key used here must be defined there before this page is built.
	/// </summary>
	private static object Resource(string key) => Microsoft.Maui.Controls.Application.Current!.Resources[key];

	private static VerticalStackLayout CreateSection(string visibilityPath)
	{
		var section = new VerticalStackLayout { Spacing = 8 };
		// Each optional block shows or hides as one unit, so the label and its input always appear
		// together.
		section.SetBinding(IsVisibleProperty, visibilityPath);
		return section;
	}

	private static MobileFormFieldLabel CreateFieldLabel(string icon, string text)
	{
		var label = new MobileFormFieldLabel();
		label.SetValue(MobileFormFieldLabel.IconProperty, icon);
		label.SetValue(MobileFormFieldLabel.TextProperty, text);
		return label;
	}

	/// <summary>
	/// The editor grows as text is added, and its minimum height of 64 keeps an empty editor from
	/// collapsing.
	/// </summary>
	private static Editor CreateEditor(string textPath)
	{
		var editor = new Editor
		{
			AutoSize = EditorAutoSizeOption.TextChanges,
			MinimumHeightRequest = 64
		};
		editor.SetBinding(Editor.TextProperty, textPath);
		return editor;
	}

	/// <summary>
	/// Only the soft keyboard differs between entries: Telephone for Phone, Email for Email and
	/// Numeric for SortOrderText. The bound text stays a string in every case.
	/// </summary>
	private static Entry CreateEntry(string textPath, Keyboard keyboard)
	{
		var entry = new Entry { Keyboard = keyboard };
		entry.SetBinding(Entry.TextProperty, textPath);
		return entry;
	}

	private static Picker CreatePicker(string itemsPath, string selectedPath)
	{
		// Picker items must expose a Name property; without it the list shows blank or type names.
		var picker = new Picker { ItemDisplayBinding = new Binding("Name") };
		picker.SetBinding(Picker.ItemsSourceProperty, itemsPath);
		picker.SetBinding(Picker.SelectedItemProperty, selectedPath);
		return picker;
	}

	/// <summary>
	/// Span is set once as a value rather than bound: 5 for icon tiles and 6 for colour swatches.
	/// </summary>
	private static MobileWrapGrid CreateWrapGrid(string itemsPath, int span, DataTemplate itemTemplate)
	{
		var grid = new MobileWrapGrid();
		grid.SetBinding(MobileWrapGrid.ItemsSourceProperty, itemsPath);
		grid.SetValue(MobileWrapGrid.SpanProperty, span);
		grid.SetValue(MobileWrapGrid.ItemTemplateProperty, itemTemplate);
		return grid;
	}

	/// <summary>
	/// Text and VerticalOptions are set directly on the label, so they take precedence over any
	/// setter for the same properties in the MobileFieldLabel style.
	/// </summary>
	private static Label CreateSwitchLabel(string text)
	{
		var label = new Label
		{
			Text = text,
			VerticalOptions = LayoutOptions.Center
		};
		label.SetValue(StyleProperty, Resource("MobileFieldLabel"));
		return label;
	}

	/// <summary>
	/// The Star column gives the label all the width the Auto switch column leaves. Every switch
	/// therefore lines up at the right edge, whatever the length of its label.
	/// </summary>
	private static Grid CreateSwitchRow(Label label, string toggledPath)
	{
		var row = new Grid
		{
			ColumnDefinitions = new ColumnDefinitionCollection(
				new ColumnDefinition(GridLength.Star),
				new ColumnDefinition(GridLength.Auto))
		};
		row.Children.Add(label);

		var toggle = new Switch();
		// The label stays in column 0 by default; only the switch needs an explicit column.
		Grid.SetColumn(toggle, 1);
		toggle.SetBinding(Switch.IsToggledProperty, toggledPath);
		toggle.SetValue(Switch.OnColorProperty, Resource("GalnovexBrand"));
		row.Children.Add(toggle);

		return row;
	}
}
