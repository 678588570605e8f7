/*
 * Drives the setup catalogs through their view models rather than the printed screen. Form
 * resolves the shared catalog form, sets the catalog key and item id (0 for a new item), and loads
 * it. Board resolves a board for a module key and loads it. Both helpers assert that no error was
 * reported. Every save is checked by loading a fresh board, so the assertions see stored data
 * rather than the form's own state.
 */
using Galnovex.Application.Localization.UiStrings;
using Galnovex.Mobile.Navigation;
using Galnovex.Mobile.Shared.ViewModels;
using Galnovex.Tests.Host;
using static Galnovex.Tests.Screens.CapitalTests;

namespace Galnovex.Tests.Screens;

/// <summary>The setup catalogs as a user drives them: each list page's board view model and the shared catalog form.</summary>
[Collection(nameof(AppStartCollection))]
public sealed class CatalogTests
{
    [Fact]
    public void Each_catalog_takes_a_new_item_through_the_form_and_lists_it()
    {
        using var app = new ScreenHost();
        // Each pair is a catalog key and a new item name for it.
        foreach (var (key, name) in new[]
                 {
                     ("financial-purposes", "Libertad financiera"), ("financial-origins", "Salario empresa"), ("payment-methods", "Nequi"),
                     ("expense-categories", "Mascotas exóticas"), ("suppliers", "Ferretería Central"), ("income-sources", "Arriendos"),
                 })
        {
            var form = Form(app, key);
            form.Name = name;
            app.Run(() => form.SaveCommand.ExecuteAsync(null));
            Assert.Null(form.ErrorMessage);
            // Saving fills ItemId with the new item's id, which the later edit uses to reopen the
            // item.
            Assert.True(form.ItemId > 0);

            // New items are listed as active.
            var item = Assert.Single(Board(app, key).Items, i => i.Title == name);
            Assert.Equal((form.ItemId, "active"), (item.Id, item.StatusKey));
        }

        var purposes = Board(app, "financial-purposes");
        // Board counts are strings: one active purpose after the single save.
        Assert.Equal(("Finalidades financieras", "1", "Activo"), (purposes.Title, purposes.PurposeActiveCount, purposes.Items[0].Badge));
    }

    [Fact]
    public void Pulling_the_purposes_page_reloads_it_and_stops_the_spinner()
    {
        using var app = new ScreenHost();
        // The main shell must be shown before the purposes route can be opened.
        app.Run(() => { app.Get<MobileSessionHost>().ShowMain(); return Task.CompletedTask; });
        app.Idle();
        app.Run(() => Shell.Current.GoToAsync("mobile-financial-purposes"));
        app.Idle();
        // The item is saved after the page loaded, so the page only shows it once it reloads.
        var form = Form(app, "financial-purposes");
        form.Name = "Libertad financiera";
        app.Run(() => form.SaveCommand.ExecuteAsync(null));

        // The page's content is a RefreshView, and setting IsRefreshing stands for the user's
        // pull.
        var refresh = app.App.Ui.Invoke(() => (RefreshView)((ContentPage)Shell.Current.CurrentPage).Content);
        app.App.Ui.Invoke(() => refresh.IsRefreshing = true);
        app.Idle();
        // Reloading clears IsRefreshing, which stops the spinner.
        Assert.False(app.App.Ui.Invoke(() => refresh.IsRefreshing));
        Assert.Contains("Libertad financiera", Screen(app));
    }

    [Fact]
    public void A_catalog_item_is_renamed_and_deactivated()
    {
        using var app = new ScreenHost();
        var form = Form(app, "payment-methods");
        form.Name = "Nequi";
        // Payment types are keyed by subtitle, and the board shows the label for "wallet" as
        // "Billetera digital".
        form.SelectedPaymentType = form.PaymentTypes.Single(t => t.Subtitle == "wallet");
        app.Run(() => form.SaveCommand.ExecuteAsync(null));

        // Passing the saved id loads the existing item into the form for editing.
        var edit = Form(app, "payment-methods", form.ItemId);
        Assert.Equal(("Nequi", "wallet"), (edit.Name, edit.SelectedPaymentType?.Subtitle));
        edit.Name = "Nequi personal";
        app.Run(() => edit.SaveCommand.ExecuteAsync(null));
        Assert.Equal(MobileViewModelUiStrings.PaymentMethodUpdated, edit.SuccessMessage);

        var board = Board(app, "payment-methods");
        var method = Assert.Single(board.Items);
        Assert.Equal(("Nequi personal", "Billetera digital"), (method.Title, method.Detail));
        // For payment methods, toggling moves an active item to "archived" and updates both
        // counts.
        app.Run(() => board.ToggleManagedStatusAsync(method));
        Assert.Null(board.ErrorMessage);
        Assert.Equal(("archived", "0", "1"), (Assert.Single(board.Items).StatusKey, board.PaymentActiveCount, board.PaymentInactiveCount));

        var supplier = Form(app, "suppliers");
        supplier.Name = "Papelería Sol";
        // A supplier can be saved as inactive from the start, and toggling makes it active again.
        supplier.SelectedStatus = supplier.StatusOptions.Single(s => s.Subtitle == "inactive");
        app.Run(() => supplier.SaveCommand.ExecuteAsync(null));
        var suppliers = Board(app, "suppliers");
        Assert.Equal("inactive", Assert.Single(suppliers.Items).StatusKey);
        Assert.Equal("1", suppliers.SupplierInactiveCount);
        app.Run(() => suppliers.ToggleManagedStatusAsync(suppliers.Items[0]));
        Assert.Equal(("active", "Papelería Sol"), (Assert.Single(suppliers.Items).StatusKey, suppliers.Items[0].Title));
    }

    [Fact]
    public void A_blank_name_is_refused_with_the_forms_message()
    {
        using var app = new ScreenHost();
        var form = Form(app, "suppliers");
        // A whitespace-only name is refused, no success message is set, and nothing is stored.
        form.Name = "   ";
        app.Run(() => form.SaveCommand.ExecuteAsync(null));
        Assert.Equal("El nombre es obligatorio.", form.ErrorMessage);
        Assert.Null(form.SuccessMessage);
        Assert.True(Board(app, "suppliers").IsEmpty);
    }

    [Fact]
    public void A_subcategory_is_created_under_a_category_which_also_moves_and_duplicates()
    {
        using var app = new ScreenHost();
        var board = Board(app, "expense-categories");
        // The KPI values are strings; the subcategory count is parsed so it can be compared after
        // adding one.
        var (categories, subcategories) = (board.CategoryKpi1Value, int.Parse(board.CategoryKpi2Value));
        var first = board.Items[0];
        // The first category is locked, yet subcategories can still be added under it, and it can
        // be moved and duplicated.
        Assert.True(first.IsLocked);

        app.Run(() => board.CreateSubcategoryAsync(first.Id, "Alquiler vacacional"));
        Assert.Equal(MobileViewModelUiStrings.SubcategoryCreated, board.FlashMessage);
        Assert.Contains("Alquiler vacacional", board.Items[0].Detail);
        Assert.Equal((subcategories + 1).ToString(), board.CategoryKpi2Value);

        // Moving the first category down swaps it with the second.
        app.Run(() => board.MoveCategoryAsync(board.Items[0], "down"));
        Assert.Equal(first.Id, board.Items[1].Id);

        // The copy gets the " (copia)" suffix, raises the category count by one, keeps the new
        // subcategory, and is not locked.
        app.Run(() => board.DuplicateManagedItemAsync(board.Items[1]));
        Assert.Null(board.ErrorMessage);
        Assert.Equal((int.Parse(categories) + 1).ToString(), board.CategoryKpi1Value);
        var copy = Assert.Single(board.Items, i => i.Title == first.Title + " (copia)");
        Assert.Contains("Alquiler vacacional", copy.Detail);
        Assert.False(copy.IsLocked);
    }

    private static MobileSetupCatalogFormViewModel Form(ScreenHost app, string key, long id = 0)
    {
        // An id of 0 loads the form for a new item.
        var form = app.Get<MobileSetupCatalogFormViewModel>();
        (form.CatalogKey, form.ItemId) = (key, id);
        app.Run(() => form.LoadCommand.ExecuteAsync(null));
        Assert.Null(form.ErrorMessage);
        return form;
    }

    private static MobileModuleBoardViewModel Board(ScreenHost app, string key)
    {
        var board = app.Get<MobileModuleBoardViewModel>();
        // The module key picks which catalog the board lists.
        board.ModuleKey = key;
        app.Run(() => board.LoadCommand.ExecuteAsync(null));
        Assert.Null(board.ErrorMessage);
        return board;
    }
}
