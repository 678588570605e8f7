/*
 * Builds the fund form screen in code, binding each entry, picker, switch and action button to
 * view model paths such as Name, PercentText and SelectedStatus. The page registers itself under
 * the name Root, which the colour swatch template looks up to reach SelectColorCommand. Styles and
 * colours come from FindResource, so a missing key aborts the build.
 */
using Galnovex.Mobile.Controls;
using Microsoft.Maui.Controls.Internals;

namespace Galnovex.Mobile.Views;

[QueryProperty(nameof(FundIdText), "fundId")]
public partial class MobileFundFormPage : ContentPage
{
    /// <summary>
    /// Builds the whole screen in code. Named elements are registered in the page's name scope.
    /// StyleId is set only where it is still null.
    /// </summary>
    private void InitializeComponent()
    {
        INameScope nameScope = NameScope.GetNameScope(this) ?? new NameScope();
        NameScope.SetNameScope(this, nameScope);

        void Register(Element element, string name)
        {
            nameScope.RegisterName(name, element);
            element.StyleId ??= name;
        }

        Register(this, "Root");
        Root = this;

        SetBinding(TitleProperty, new Binding("PageTitle"));
        SetValue(BackgroundColorProperty, FindResource("Gray100"));

        var scrollView = new ScrollView();
        var content = new VerticalStackLayout
        {
            Padding = new Thickness(20, 16, 20, 40),
            Spacing = 14
        };

        SectionEyebrowLabel = new Label { Text = "FONDOS DE CAPITAL" };
        Register(SectionEyebrowLabel, "SectionEyebrowLabel");
        SectionEyebrowLabel.SetValue(StyleProperty, FindResource("MobileSectionTitle"));
        content.Children.Add(SectionEyebrowLabel);

        var titleLabel = new Label();
        titleLabel.SetBinding(Label.TextProperty, new Binding("PageTitle"));
        titleLabel.SetValue(StyleProperty, FindResource("MobileScreenTitle"));
        content.Children.Add(titleLabel);

        var loadingIndicator = new ActivityIndicator();
        loadingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, new Binding("IsLoading"));
        loadingIndicator.SetValue(ActivityIndicator.ColorProperty, FindResource("GalnovexBrand"));
        content.Children.Add(loadingIndicator);

        var errorLabel = new Label();
        errorLabel.SetBinding(Label.TextProperty, new Binding("ErrorMessage"));
        errorLabel.SetValue(Label.TextColorProperty, FindResource("Danger"));
        errorLabel.SetBinding(IsVisibleProperty, new Binding("ErrorMessage", converter: (IValueConverter)FindResource("StringHasValue")));
        content.Children.Add(errorLabel);

        var successLabel = new Label();
        successLabel.SetBinding(Label.TextProperty, new Binding("SuccessMessage"));
        successLabel.SetValue(Label.TextColorProperty, FindResource("Success"));
        successLabel.SetBinding(IsVisibleProperty, new Binding("SuccessMessage", converter: (IValueConverter)FindResource("StringHasValue")));
        content.Children.Add(successLabel);

        var strategyCard = new Border();
        strategyCard.SetValue(StyleProperty, FindResource("MobileCard"));
        strategyCard.Padding = new Thickness(16);
        var strategyStack = new VerticalStackLayout { Spacing = 10 };

        StrategyTitleLabel = new Label
        {
            FontSize = 15,
            FontAttributes = FontAttributes.Bold
        };
        Register(StrategyTitleLabel, "StrategyTitleLabel");
        StrategyTitleLabel.SetValue(Label.TextColorProperty, FindResource("Ink"));
        strategyStack.Children.Add(StrategyTitleLabel);

        var strategyButtons = new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection(
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star)),
            ColumnSpacing = 8
        };

        TemplateButton = new Button();
        Register(TemplateButton, "TemplateButton");
        TemplateButton.SetValue(StyleProperty, FindResource("MobileSecondaryButton"));
        TemplateButton.Clicked += OnTemplateClicked;
        strategyButtons.Children.Add(TemplateButton);

        DistributionButton = new Button();
        Register(DistributionButton, "DistributionButton");
        Grid.SetColumn(DistributionButton, 1);
        DistributionButton.SetValue(StyleProperty, FindResource("MobileSecondaryButton"));
        DistributionButton.Clicked += OnDistributionClicked;
        strategyButtons.Children.Add(DistributionButton);

        strategyStack.Children.Add(strategyButtons);
        strategyCard.Content = strategyStack;
        content.Children.Add(strategyCard);

        var formCard = new Border();
        formCard.SetValue(StyleProperty, FindResource("MobileCard"));
        formCard.Padding = new Thickness(16);
        var formStack = new VerticalStackLayout { Spacing = 10 };

        NameField = CreateFieldLabel("file-text", "Nombre");
        Register(NameField, "NameField");
        formStack.Children.Add(NameField);

        var nameEntry = new Entry();
        nameEntry.SetBinding(Entry.TextProperty, new Binding("Name"));
        formStack.Children.Add(nameEntry);

        DescriptionField = CreateFieldLabel("file-text", "Descripción");
        Register(DescriptionField, "DescriptionField");
        formStack.Children.Add(DescriptionField);

        var descriptionEditor = new Editor
        {
            AutoSize = EditorAutoSizeOption.TextChanges,
            MinimumHeightRequest = 64
        };
        descriptionEditor.SetBinding(Editor.TextProperty, new Binding("Description"));
        formStack.Children.Add(descriptionEditor);

        DefaultAllocationField = CreateFieldLabel("percent", "% asignación por defecto");
        Register(DefaultAllocationField, "DefaultAllocationField");
        formStack.Children.Add(DefaultAllocationField);

        var percentEntry = new Entry { Keyboard = Keyboard.Numeric };
        percentEntry.SetBinding(Entry.TextProperty, new Binding("PercentText"));
        formStack.Children.Add(percentEntry);

        IconField = CreateFieldLabel("sparkles", "Icono");
        Register(IconField, "IconField");
        formStack.Children.Add(IconField);

        var iconGrid = new MobileWrapGrid();
        iconGrid.SetBinding(MobileWrapGrid.ItemsSourceProperty, new Binding("IconChoices"));
        iconGrid.SetValue(MobileWrapGrid.SpanProperty, 5);
        iconGrid.SetValue(MobileWrapGrid.ItemTemplateProperty, new DataTemplate(LoadIconChoiceTemplate));
        formStack.Children.Add(iconGrid);

        ColorField = CreateFieldLabel("sparkles", "Color");
        Register(ColorField, "ColorField");
        formStack.Children.Add(ColorField);

        var colorGrid = new MobileWrapGrid();
        colorGrid.SetBinding(MobileWrapGrid.ItemsSourceProperty, new Binding("ColorChoices"));
        colorGrid.SetValue(MobileWrapGrid.SpanProperty, 6);
        colorGrid.SetValue(MobileWrapGrid.ItemTemplateProperty, new DataTemplate(LoadColorChoiceTemplate));
        formStack.Children.Add(colorGrid);

        StatusField = CreateFieldLabel("shield", "Estado");
        Register(StatusField, "StatusField");
        formStack.Children.Add(StatusField);
        formStack.Children.Add(CreatePicker("Statuses", "SelectedStatus"));

        PriorityField = CreateFieldLabel("sliders", "Prioridad");
        Register(PriorityField, "PriorityField");
        formStack.Children.Add(PriorityField);
        formStack.Children.Add(CreatePicker("Priorities", "SelectedPriority"));

        MainGoalField = CreateFieldLabel("target", "Objetivo principal");
        Register(MainGoalField, "MainGoalField");
        formStack.Children.Add(MainGoalField);
        formStack.Children.Add(CreatePicker("Goals", "SelectedGoal"));

        var autoAssignGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection(
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto))
        };

        AllowsAutoAssignmentsLabel = new Label { Text = "Permite asignaciones automáticas" };
        Register(AllowsAutoAssignmentsLabel, "AllowsAutoAssignmentsLabel");
        AllowsAutoAssignmentsLabel.SetValue(StyleProperty, FindResource("MobileFieldLabel"));
        AllowsAutoAssignmentsLabel.VerticalOptions = LayoutOptions.Center;
        AllowsAutoAssignmentsLabel.LineBreakMode = LineBreakMode.WordWrap;
        autoAssignGrid.Children.Add(AllowsAutoAssignmentsLabel);

        var autoAssignSwitch = new Switch();
        Grid.SetColumn(autoAssignSwitch, 1);
        autoAssignSwitch.SetBinding(Switch.IsToggledProperty, new Binding("AllowsAutomaticAssignments"));
        autoAssignSwitch.SetValue(Switch.OnColorProperty, FindResource("GalnovexBrand"));
        autoAssignGrid.Children.Add(autoAssignSwitch);

        formStack.Children.Add(autoAssignGrid);

        NotesField = CreateFieldLabel("file-text", "Notas");
        Register(NotesField, "NotesField");
        formStack.Children.Add(NotesField);

        var notesEditor = new Editor
        {
            AutoSize = EditorAutoSizeOption.TextChanges,
            MinimumHeightRequest = 64
        };
        notesEditor.SetBinding(Editor.TextProperty, new Binding("Notes"));
        formStack.Children.Add(notesEditor);

        formCard.Content = formStack;
        content.Children.Add(formCard);

        SaveFundButton = new Button { Text = "Guardar fondo" };
        Register(SaveFundButton, "SaveFundButton");
        SaveFundButton.SetValue(StyleProperty, FindResource("MobilePrimaryButton"));
        SaveFundButton.Clicked += OnSaveClicked;
        content.Children.Add(SaveFundButton);

        ArchiveButton = CreateCommandButton("Archivar", "ArchiveCommand", "ShowArchive");
        Register(ArchiveButton, "ArchiveButton");
        content.Children.Add(ArchiveButton);

        RestoreButton = CreateCommandButton("Restaurar", "RestoreCommand", "ShowRestore");
        Register(RestoreButton, "RestoreButton");
        content.Children.Add(RestoreButton);

        DeleteButton = CreateCommandButton("Eliminar", "DeleteCommand", "ShowDelete");
        Register(DeleteButton, "DeleteButton");
        content.Children.Add(DeleteButton);

        var savingIndicator = new ActivityIndicator();
        savingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, new Binding("IsSaving"));
        savingIndicator.SetValue(ActivityIndicator.ColorProperty, FindResource("GalnovexBrand"));
        content.Children.Add(savingIndicator);

        scrollView.Content = content;
        Content = scrollView;
    }

    private static MobileFormFieldLabel CreateFieldLabel(string icon, string text)
    {
        // The icon and text are fixed values rather than bindings, and callers register the
        // returned label by name.
        var label = new MobileFormFieldLabel();
        label.SetValue(MobileFormFieldLabel.IconProperty, icon);
        label.SetValue(MobileFormFieldLabel.TextProperty, text);
        return label;
    }

    /// <summary>
    /// Pickers show each item's Name property and bind the selection two ways to the view model
    /// path.
    /// </summary>
    private static Picker CreatePicker(string itemsPath, string selectedPath)
    {
        var picker = new Picker();
        picker.SetBinding(Picker.ItemsSourceProperty, new Binding(itemsPath));
        picker.ItemDisplayBinding = new Binding("Name");
        picker.SetBinding(Picker.SelectedItemProperty, new Binding(selectedPath));
        return picker;
    }

    private Button CreateCommandButton(string text, string commandPath, string visibilityPath)
    {
        var button = new Button { Text = text };
        button.SetValue(StyleProperty, FindResource("MobileSecondaryButton"));
        // The command and the visibility come from separate view model paths, so the view model
        // decides which of the archive, restore and delete buttons appear.
        button.SetBinding(Button.CommandProperty, new Binding(commandPath));
        button.SetBinding(IsVisibleProperty, new Binding(visibilityPath));
        return button;
    }

    /// <summary>
    /// Looks in the page's own resources first, then the application's, so a page-level key
    /// overrides an app-wide one. A missing key throws instead of returning null, which stops the
    /// layout build at once.
    /// </summary>
    private object FindResource(string key)
    {
        if (Resources.TryGetValue(key, out var value))
        {
            return value;
        }

        // Application.Current is checked first, so a page built outside a running app reaches the
        // throw instead of a null dereference.
        if (Microsoft.Maui.Controls.Application.Current is not null && Microsoft.Maui.Controls.Application.Current.Resources.TryGetValue(key, out value))
        {
            return value;
        }

        throw new KeyNotFoundException($"StaticResource not found for key {key}");
    }
}
