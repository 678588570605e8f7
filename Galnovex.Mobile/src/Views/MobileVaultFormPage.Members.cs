/*
 * Holds the vault form's state and element fields, while the view itself is assembled in another
 * part of the class. The vault id arrives as query text. The first appearing with a
 * MobileVaultFormViewModel as binding context loads that vault, and only once. Three nested
 * template classes supply the view's icon tiles, fund rows and colour swatches.
 */
using Galnovex.Mobile.Controls;
using Galnovex.Mobile.Shared.ViewModels;
using Microsoft.Maui.Controls.Shapes;

namespace Galnovex.Mobile.Views;

/// <summary>The vault form's named elements, query id and templates; the view is built in MobileVaultFormPage.xaml.cs.</summary>
public partial class MobileVaultFormPage
{
    private long? _vaultId;
    /// <summary>
    /// Set just before the first load, so later appearings, such as coming back from another page,
    /// keep the edited form instead of reloading it.
    /// </summary>
    private bool _loaded;

    /// <summary>
    /// These element fields stay null until the view-building code assigns them.
    /// </summary>
    private MobileVaultFormPage Root = null!;
    private Label SectionEyebrowLabel = null!, LeadLabel = null!, LinkedFundsHint = null!;
    private Button AddFundButton = null!, ArchiveButton = null!, RestoreButton = null!, DeleteButton = null!;
    private MobileFormFieldLabel NameField = null!, DescriptionField = null!, IconField = null!, ColorField = null!, TargetField = null!,
        CurrencyField = null!, AutoReserveField = null!, LinkedFundsField = null!, StatusField = null!, PriorityField = null!;

    public string? VaultIdText
    {
        get => _vaultId?.ToString();
        // Text that does not parse clears the id: "7" gives 7, while "abc" or null gives null, and
        // that null is passed to LoadAsync as is.
        set => _vaultId = long.TryParse(value, out var id) ? id : null;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // Without the expected view model nothing loads and _loaded stays false, so a later
        // appearing tries again.
        if (_loaded || BindingContext is not MobileVaultFormViewModel viewModel)
            return;
        _loaded = true;
        await viewModel.LoadAsync(_vaultId);
    }

    /// <summary>Icon tile template (IconTileTemplate in MobileVaultFormPage.IconTileTemplate.cs).</summary>
    private sealed class IconChoiceTemplate
    {
        public MobileVaultFormPage root = null!;

        public object LoadDataTemplate() => new IconTileTemplate().LoadDataTemplate();
    }

    /// <summary>Fund allocation row template (FundRowDataTemplate in MobileVaultFormPage.FundAllocationRowTemplate.xaml.cs).</summary>
    private sealed class FundAllocationTemplate
    {
        public MobileVaultFormPage root = null!;

        public object LoadDataTemplate() => new FundRowDataTemplate().LoadDataTemplate();
    }

    /// <summary>Round colour swatch; a tap runs the page's SelectColorCommand.</summary>
    private sealed class ColorChoiceTemplate
    {
        public MobileVaultFormPage root = null!;

        public object LoadDataTemplate()
        {
            // The converter must be registered as "HexToColor" in the application resources; both
            // the stroke and the fill are bound through it.
            var hexToColor = (IValueConverter)Microsoft.Maui.Controls.Application.Current!.Resources["HexToColor"];
            // A 36-unit square with a corner radius of 18 draws a circle.
            var swatch = new Border
            {
                WidthRequest = 36,
                HeightRequest = 36,
                StrokeThickness = 2,
                StrokeShape = new RoundRectangle { CornerRadius = 18 },
            };
            swatch.SetBinding(Border.StrokeProperty, new Binding("StrokeHex", converter: hexToColor));
            swatch.SetBinding(VisualElement.BackgroundColorProperty, new Binding("Color", converter: hexToColor));
            var tap = new TapGestureRecognizer();
            // The command is looked up on the page's binding context, not on the item's, so every
            // swatch calls the same SelectColorCommand with the bound item itself as the
            // parameter.
            tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.SelectColorCommand", source: root));
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            swatch.GestureRecognizers.Add(tap);
            return swatch;
        }
    }
}
