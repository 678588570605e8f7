/*
 * Code-behind for a page that manages a list of financial origin entries. Each click handler
 * checks that BindingContext is a MobileFinancialOriginsViewModel, may ask the user through a
 * prompt or confirmation dialog, and then awaits the matching async command on that view model.
 * Create and rename store the entered text in a view model property before running the command.
 * The row handlers find their target item in the sender's CommandParameter.
 */
using CommunityToolkit.Mvvm.Input;
using Galnovex.Mobile.Utilities;
using Microsoft.Maui.Controls;

namespace Galnovex.Mobile.Views;

public partial class MobileFinancialOriginsPage : ContentPage
{
    public MobileFinancialOriginsPage()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Opens a name prompt with an empty starting value. The validator returns an error message for
    /// blank or whitespace-only input and null to accept it. Only a non-null result leads to
    /// creating an entry.
    /// </summary>
    private async void OnCreateClicked(object sender, EventArgs e)
    {
        // If the page is bound to some other type, the click is ignored without any dialog.
        if (BindingContext is not ViewModels.MobileFinancialOriginsViewModel viewModel)
        {
            return;
        }

        var resultValue = await this.PromptDesktopValueAsync(
            title: viewModel.CatalogCreateTitle,
            message: "Nombre del nuevo origen.",
            accept: viewModel.CatalogCreateLabel,
            initialValue: string.Empty,
            placeholder: "Ej. Ingresos por renta",
            validate: value => string.IsNullOrWhiteSpace(value) ? "El nombre es obligatorio." : null);

        if (resultValue is not null)
        {
            // This must be set before the command runs, because the command is executed with a
            // null parameter and the name is passed only through CatalogNewNameText.
            viewModel.CatalogNewNameText = resultValue;
            await viewModel.CreateCatalogCommand.ExecuteAsync(null);
        }
    }

    private async void OnRenameCatalogClicked(object sender, EventArgs e)
    {
        // The sender must be a Button or MenuFlyoutItem whose CommandParameter is an option item.
        // Any other sender gives null, and the click does nothing.
        var catalogOption = sender switch
        {
            Button { CommandParameter: ViewModels.MobileFinancialOriginCatalogOptionItemViewModel option } => option,
            MenuFlyoutItem { CommandParameter: ViewModels.MobileFinancialOriginCatalogOptionItemViewModel optionFromMenu } => optionFromMenu,
            _ => null
        };

        if (catalogOption is not null)
        {
            if (BindingContext is not ViewModels.MobileFinancialOriginsViewModel viewModel)
            {
                return;
            }

            var resultValue = await this.PromptDesktopValueAsync(
                title: viewModel.CatalogRenameTitle,
                message: "Actualiza el nombre del origen.",
                accept: viewModel.CatalogRenameLabel,
                initialValue: catalogOption.Description ?? string.Empty,
                placeholder: "Nombre del origen",
                validate: value => string.IsNullOrWhiteSpace(value) ? "El nombre es obligatorio." : null);

            if (resultValue is not null)
            {
                // The new name goes through CatalogRenameText, while the option being renamed is
                // passed as the command parameter, so both are needed.
                viewModel.CatalogRenameText = resultValue;
                await viewModel.RenameCatalogCommand.ExecuteAsync(catalogOption);
            }
        }
    }

    private async void OnDeleteCatalogClicked(object sender, EventArgs e)
    {
        var catalogOption = sender switch
        {
            Button { CommandParameter: ViewModels.MobileFinancialOriginCatalogOptionItemViewModel option } => option,
            MenuFlyoutItem { CommandParameter: ViewModels.MobileFinancialOriginCatalogOptionItemViewModel optionFromMenu } => optionFromMenu,
            _ => null
        };

        if (catalogOption is not null)
        {
            if (BindingContext is not ViewModels.MobileFinancialOriginsViewModel viewModel)
            {
                return;
            }

            // The message shows the option's description, or "seleccionado" when it is null. The
            // delete command runs only when this returns true.
            var shouldDelete = await this.ConfirmDestructiveActionAsync(
                title: viewModel.CatalogDeleteTitle,
                message: $"Se inactivará el origen '{catalogOption.Description ?? "seleccionado"}' de la lista. Esta acción no se puede deshacer.",
                accept: viewModel.CatalogDeleteLabel,
                cancel: "Cancelar");

            if (shouldDelete)
            {
                await viewModel.DeleteCatalogCommand.ExecuteAsync(catalogOption);
            }
        }
    }

    /// <summary>
    /// Moving up shows no dialog and hands the option straight to MoveCatalogUpCommand. It is
    /// skipped when the binding context is not the expected view model.
    /// </summary>
    private async void OnMoveUpCatalogClicked(object sender, EventArgs e)
    {
        var catalogOption = sender switch
        {
            Button { CommandParameter: ViewModels.MobileFinancialOriginCatalogOptionItemViewModel option } => option,
            MenuFlyoutItem { CommandParameter: ViewModels.MobileFinancialOriginCatalogOptionItemViewModel optionFromMenu } => optionFromMenu,
            _ => null
        };

        if (catalogOption is not null)
        {
            if (BindingContext is ViewModels.MobileFinancialOriginsViewModel viewModel)
            {
                await viewModel.MoveCatalogUpCommand.ExecuteAsync(catalogOption);
            }
        }
    }

    /// <summary>
    /// Mirrors the move-up handler but runs MoveCatalogDownCommand, again with no dialog.
    /// </summary>
    private async void OnMoveDownCatalogClicked(object sender, EventArgs e)
    {
        var catalogOption = sender switch
        {
            Button { CommandParameter: ViewModels.MobileFinancialOriginCatalogOptionItemViewModel option } => option,
            MenuFlyoutItem { CommandParameter: ViewModels.MobileFinancialOriginCatalogOptionItemViewModel optionFromMenu } => optionFromMenu,
            _ => null
        };

        if (catalogOption is not null)
        {
            if (BindingContext is ViewModels.MobileFinancialOriginsViewModel viewModel)
            {
                await viewModel.MoveCatalogDownCommand.ExecuteAsync(catalogOption);
            }
        }
    }
}
