using Galnovex.Mobile.Shared.ViewModels;

namespace Galnovex.Mobile.Views;

/// <summary>The setup-catalog form's view model, "key"/"id" query values, load, save and the icon/colour swatch templates.</summary>
public partial class MobileSetupCatalogFormPage
{
    private readonly MobileSetupCatalogFormViewModel _viewModel = null!;

    public MobileSetupCatalogFormPage(MobileSetupCatalogFormViewModel viewModel)
        : this()
    {
        _viewModel = viewModel;
        BindingContext = viewModel;
    }

    public string CatalogKey { get; set; } = "";

    public string ItemIdText { get; set; } = "";

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        _viewModel.CatalogKey = Uri.UnescapeDataString(CatalogKey);
        _viewModel.ItemId = long.TryParse(ItemIdText, out var id) && id > 0 ? id : 0;
        await _viewModel.LoadCommand.ExecuteAsync(null);
    }

    /// <summary>Goes back once the save reported success; a failed save stays to show its error.</summary>
    private async void OnSaveClicked(object? sender, EventArgs e)
    {
        await _viewModel.SaveCommand.ExecuteAsync(null);
        if (!string.IsNullOrWhiteSpace(_viewModel.SuccessMessage))
            await Shell.Current.GoToAsync("..");
    }

    private static object LoadIconChoiceTemplate() => new IconChoiceTemplate().LoadDataTemplate();

    private static object LoadColorChoiceTemplate() => new ColorChoiceTemplate().LoadDataTemplate();
}
