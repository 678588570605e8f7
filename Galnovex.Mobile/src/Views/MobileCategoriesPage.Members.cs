using Galnovex.Mobile.Shared.Models;

namespace Galnovex.Mobile.Views;

/// <summary>The category card and its "Acciones" button both open the category's action sheet.</summary>
public partial class MobileCategoriesPage
{
    private async void OnCategoryClicked(object? sender, EventArgs e)
    {
        if ((sender as BindableObject)?.BindingContext is MobileBoardListItem item)
            await HandleCategoryItemAsync(item);
    }

    private void OnCategoryActionsClicked(object? sender, EventArgs e) => OnCategoryClicked(sender, e);
}
