/*
 * Drives the asset screens through a ScreenHost the way a user would. A new asset type is created
 * in the setup catalog form and an asset is created, edited and archived with it while the assets,
 * asset-types and liabilities boards are checked. The asset form's validation messages and the
 * help center search are covered too. Board loads a module board by key and Kpi reads one of its
 * KPI values by label.
 */
using Galnovex.Application.Localization.UiStrings;
using Galnovex.Mobile.Shared.ViewModels;
using Galnovex.Tests.Host;

namespace Galnovex.Tests.Screens;

/// <summary>Assets and the module board as a user drives them: asset form, asset types, the assets and liabilities boards, help center.</summary>
[Collection(nameof(AppStartCollection))]
public sealed class AssetBoardTests
{
    [Fact]
    public void An_asset_of_a_new_type_shows_on_the_assets_and_liabilities_boards_and_can_be_archived()
    {
        using var app = new ScreenHost();
        var type = app.Get<MobileSetupCatalogFormViewModel>();
        // The setup catalog form is pointed at the asset-types catalog before it loads.
        type.CatalogKey = "asset-types";
        app.Run(() => type.LoadCommand.ExecuteAsync(null));
        type.Name = "Arte";
        type.GeneratesIncome = true;
        app.Run(() => type.SaveCommand.ExecuteAsync(null));
        Assert.Null(type.ErrorMessage);

        var types = Board(app, "asset-types");
        var arte = Assert.Single(types.Items, i => i.Title == "Arte");
        Assert.True(arte.MetaGeneratesIncome);
        // Arte joins the ten other listed types.
        Assert.Equal(11, types.Items.Count);

        var form = app.Get<MobileAssetFormViewModel>();
        app.Run(() => form.LoadCommand.ExecuteAsync(null));
        form.Name = "Cuadro";
        // SelectedType must be an entry from the AssetTypes that LoadCommand filled; it is found
        // by the new type's id.
        form.SelectedType = Assert.Single(form.AssetTypes, t => t.Id == arte.Id);
        // Value typed with dotted thousands; the edit form later shows it back without separators
        // as 2500000.
        form.CurrentValueText = "2.500.000";
        app.Run(() => form.SaveCommand.ExecuteAsync(null));
        Assert.Null(form.ErrorMessage);
        Assert.Equal(MobileViewModelUiStrings.AssetCreated, form.SuccessMessage);

        var assets = Board(app, "asset-items");
        var item = Assert.Single(assets.Items);
        Assert.Equal(("Cuadro", "Arte"), (item.Title, item.Subtitle));
        Assert.Contains("2.500.000", Kpi(assets, "Valor total"));
        // The type's row counts the assets that use it.
        Assert.Equal(1, Board(app, "asset-types").Items.Single(i => i.Id == arte.Id).MetaAssetsCount);

        var liabilities = Board(app, "liabilities");
        // With no liabilities recorded, both total assets and net worth come to the asset's
        // 2.500.000.
        Assert.Contains("2.500.000", Kpi(liabilities, MobileHomeUiStrings.TotalAssets));
        Assert.Contains("2.500.000", Kpi(liabilities, MobileHomeUiStrings.NetWorth));
        app.Run(() => liabilities.ExportCommand.ExecuteAsync(null));
        Assert.Null(liabilities.ErrorMessage);
        // The export reports the written file in FlashMessage, ending in .pdf.
        Assert.EndsWith(".pdf", liabilities.FlashMessage);

        // Toggling archives the active asset; its value then leaves the total, hence $0.
        app.Run(() => assets.ToggleManagedStatusAsync(item));
        Assert.Null(assets.ErrorMessage);
        Assert.Equal("archived", Assert.Single(assets.Items).StatusKey);
        Assert.Contains("$0", Kpi(assets, "Valor total"));
        // Filters are picked by their Subtitle key: "others" hides the archived asset and
        // "archived" shows it.
        assets.SelectedAssetFilter = assets.AssetFilters.Single(f => f.Subtitle == "others");
        assets.ChangeAssetFilterCommand.Execute(null);
        Assert.True(assets.IsEmpty);
        assets.SelectedAssetFilter = assets.AssetFilters.Single(f => f.Subtitle == "archived");
        assets.ChangeAssetFilterCommand.Execute(null);
        Assert.Single(assets.Items);

        var edit = app.Get<MobileAssetFormViewModel>();
        edit.EditingId = item.Id;
        app.Run(() => edit.LoadCommand.ExecuteAsync(null));
        Assert.Equal(("Cuadro", arte.Id, "2500000"), (edit.Name, edit.SelectedType?.Id, edit.CurrentValueText));
        app.Run(() => edit.DeleteCommand.ExecuteAsync(null));
        Assert.Empty(Board(app, "asset-items").Items);

        foreach (var (name, typeName) in new[] { ("ETF global", "Acciones"), ("Lote", "Bien Raíz") })
        {
            var add = app.Get<MobileAssetFormViewModel>();
            app.Run(() => add.LoadCommand.ExecuteAsync(null));
            (add.Name, add.CurrentValueText) = (name, "1000");
            add.SelectedType = add.AssetTypes.Single(t => t.Name == typeName);
            app.Run(() => add.SaveCommand.ExecuteAsync(null));
            Assert.Null(add.ErrorMessage);
        }
        assets = Board(app, "asset-items");
        // The stocks filter keeps only the asset whose type is Acciones.
        assets.SelectedAssetFilter = assets.AssetFilters.Single(f => f.Name == MobileModuleUiStrings.FilterStocks);
        assets.ChangeAssetFilterCommand.Execute(null);
        Assert.Equal("ETF global", Assert.Single(assets.Items).Title);
    }

    [Fact]
    public void The_asset_form_refuses_missing_name_type_or_value()
    {
        using var app = new ScreenHost();
        var form = app.Get<MobileAssetFormViewModel>();
        app.Run(() => form.LoadCommand.ExecuteAsync(null));
        // Saving a blank form reports one problem at a time, in the order name, type, value.
        app.Run(() => form.SaveCommand.ExecuteAsync(null));
        Assert.Equal(MobileViewModelUiStrings.AssetNameRequired, form.ErrorMessage);
        form.Name = "Moto";
        app.Run(() => form.SaveCommand.ExecuteAsync(null));
        Assert.Equal(MobileViewModelUiStrings.AssetTypeRequired, form.ErrorMessage);
        form.SelectedType = form.AssetTypes.First(t => t.Name == "Vehículo");
        // Text that is not a number counts as a missing value.
        form.CurrentValueText = "mucho";
        app.Run(() => form.SaveCommand.ExecuteAsync(null));
        Assert.Equal(MobileViewModelUiStrings.AssetValueRequired, form.ErrorMessage);
        Assert.Empty(Board(app, "asset-items").Items);
    }

    [Fact]
    public void The_help_center_search_finds_an_article_and_says_when_nothing_matches()
    {
        using var app = new ScreenHost();
        var help = Board(app, "help");
        Assert.True(help.ShowHelpLayout && help.ShowHelpArticle);
        Assert.NotEmpty(help.HelpCategories);

        // The query narrows the categories to one, and selecting it opens the article that carries
        // a Deudas block.
        help.HelpQuery = "deudas";
        var category = Assert.Single(help.HelpCategories);
        help.SelectHelpCategory(category.Key);
        Assert.Equal(category.Title, help.HelpArticleTitle);
        Assert.Contains(help.HelpArticleBlocks, b => b.Title == "Deudas");

        // A query with no match hides the article, and the empty text repeats the query.
        help.HelpQuery = "zzzz";
        Assert.False(help.HelpHasResults || help.ShowHelpArticle);
        Assert.Contains("zzzz", help.HelpEmptyText);
    }

    /// <summary>
    /// Each call sets the module key and reloads, so the board reflects the data at that moment.
    /// </summary>
    private static MobileModuleBoardViewModel Board(ScreenHost app, string key)
    {
        var board = app.Get<MobileModuleBoardViewModel>();
        board.ModuleKey = key;
        app.Run(() => board.LoadCommand.ExecuteAsync(null));
        Assert.Null(board.ErrorMessage);
        return board;
    }

    /// <summary>
    /// Single fails when the label is missing or appears twice.
    /// </summary>
    private static string Kpi(MobileModuleBoardViewModel board, string label) => board.Kpis.Single(k => k.Label == label).Value;
}
