namespace Galnovex.Mobile.Views;

/// <summary>The asset-type cards and KPI tiles come from the C# templates; the XAML ones are placeholders.</summary>
public partial class MobileAssetTypesPage
{
    private void UseCodeTemplates()
    {
        BindableLayout.SetItemTemplate(KpisHost, new DataTemplate(new MobileAssetTypeTile().LoadDataTemplate));
        BindableLayout.SetItemTemplate(TypesHost, new DataTemplate(() => new AssetTypeCardTemplate().LoadDataTemplate(this)));
    }

    private void OnTypePressed(object? sender, TappedEventArgs e) => OnItemTapped(sender, e);
}
