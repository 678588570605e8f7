/*
 * Loads a setup-catalog module into a shared board view model and turns a tapped entry into an
 * action sheet that leads to the edit form, a status toggle or a confirmed delete. The ModuleKey
 * set by LoadAsync is the key that later edit navigation reads.
 */
using Galnovex.Application.Localization.UiStrings;
using Galnovex.Mobile.Navigation;
using Galnovex.Mobile.Shared.Models;
using Galnovex.Mobile.Shared.ViewModels;

namespace Galnovex.Mobile.Views;

/// <summary>
/// What the setup-catalog pages (origins, purposes, payment methods, suppliers) share: load their
/// module into the board view model and the edit / archive / delete sheet of a tapped entry.
/// </summary>
internal static class MobileCatalogPageActions
{
    public static Task LoadAsync(MobileModuleBoardViewModel vm, string moduleKey)
    {
        vm.ModuleKey = moduleKey;
        return vm.LoadCommand.ExecuteAsync(null);
    }

    public static async Task OnItemTappedAsync(Page page, MobileModuleBoardViewModel vm, object? parameter)
    {
        if (parameter is not MobileBoardListItem item)
            return;
        // Both "archived" and "inactive" count as archived, so such entries are offered Activate
        // in place of Archive.
        var archived = item.StatusKey is "archived" or "inactive";
        var status = archived ? MobileModuleUiStrings.ActionActivate : MobileModuleUiStrings.ActionArchive;
        // Delete is passed as the destructive button, apart from Edit and the status action.
        var action = await page.DisplayActionSheet(item.Title, CommonUiStrings.Cancel, CommonUiStrings.Delete, CommonUiStrings.Edit, status);
        // Cancel or dismissing the sheet matches no branch, and Delete runs only after the alert
        // is accepted.
        if (action == CommonUiStrings.Edit)
            await MobileNavigator.GoToSetupCatalogFormAsync(vm.ModuleKey, item.Id);
        else if (action == status)
            await vm.ToggleManagedStatusAsync(item);
        else if (action == CommonUiStrings.Delete
                 && await page.DisplayAlert(CommonUiStrings.Delete, string.Format(MobileModuleUiStrings.DeleteGenericMessage, item.Title), CommonUiStrings.Delete, CommonUiStrings.Cancel))
            await vm.DeleteManagedItemAsync(item);
    }
}
