/*
 * Drives the money vault screens on a fresh app per test, using AddIncome and Screen brought in
 * from CapitalTests by a static using. Each test adds 1,000,000 of income, creates a vault through
 * the form, and moves money with the movement view model. The first test then opens the vaults
 * page in the shell and reads its rendered text. The second test goes through validation errors, a
 * release larger than the balance, and archiving.
 */
using Galnovex.Mobile.Navigation;
using Galnovex.Mobile.Shared.ViewModels;
using Galnovex.Tests.Host;
using static Galnovex.Tests.Screens.CapitalTests;

namespace Galnovex.Tests.Screens;

/// <summary>Money vaults as a user drives them: the vault form, a vault movement, the vaults list.</summary>
[Collection(nameof(AppStartCollection))]
public sealed class VaultTests
{
    [Fact]
    public void A_vault_with_a_target_receives_money_and_the_list_shows_reserved_and_completion()
    {
        using var app = new ScreenHost();
        AddIncome(app, "1000000");
        SaveVault(app, "Viaje", "500000");

        var move = app.Get<MobileVaultMovementViewModel>();
        app.Run(() => move.LoadCommand.ExecuteAsync(null));
        // With only one vault saved, the movement form preselects it.
        Assert.Equal("Viaje", move.SelectedVault?.Name);
        move.AmountText = "200000";
        app.Run(() => move.SaveCommand.ExecuteAsync(null));
        Assert.Null(move.ErrorMessage);
        // Reserving 200,000 shows as the vault's subtitle.
        Assert.Equal("$200.000 COP", move.SelectedVault?.Subtitle);

        app.Run(() => { app.Get<MobileSessionHost>().ShowMain(); return Task.CompletedTask; });
        app.Idle();
        // The main shell must be shown before routing to the vaults page by its route name.
        app.Run(() => Shell.Current.GoToAsync("mobile-money-vaults"));
        app.Idle();
        var screen = Screen(app);
        // Progress of 40% is the 200,000 reserved out of the 500,000 target.
        Assert.Contains("tap: Viaje Media $200.000 COP Activa Progreso 40% de $500.000 COP", screen);
        Assert.Contains("40% completado", screen);
        Assert.Contains("1 activa", screen);
    }

    [Fact]
    public void Moving_more_than_there_is_is_refused_and_an_archived_vault_leaves_the_movement_list()
    {
        using var app = new ScreenHost();
        AddIncome(app, "1000000");
        var form = app.Get<MobileVaultFormViewModel>();
        app.Run(() => form.LoadAsync(null));
        app.Run(() => form.SaveCommand.ExecuteAsync(null));
        // Saving an empty form is refused for the missing name.
        Assert.Equal("Indica el nombre de la bóveda.", form.ErrorMessage);
        SaveVault(app, "Viaje", "500000");
        // Trimmed and compared without regard to case, this name matches the existing vault, so it
        // is refused as a duplicate.
        form.Name = " viaje ";
        app.Run(() => form.SaveCommand.ExecuteAsync(null));
        Assert.Equal("Ya existe una bóveda con ese nombre.", form.ErrorMessage);

        var move = app.Get<MobileVaultMovementViewModel>();
        app.Run(() => move.LoadCommand.ExecuteAsync(null));
        move.AmountText = "0";
        app.Run(() => move.SaveCommand.ExecuteAsync(null));
        // An amount of 0 is refused.
        Assert.Equal("Elige una bóveda e indica un monto mayor a cero.", move.ErrorMessage);
        move.SelectedKind = move.Kinds.Single(k => k.Subtitle == "release");
        move.AmountText = "1000";
        app.Run(() => move.SaveCommand.ExecuteAsync(null));
        // Releasing from a vault with nothing reserved is refused.
        Assert.Equal("No hay saldo reservado suficiente para liberar.", move.ErrorMessage);
        move.SelectedKind = move.Kinds[0];
        move.AmountText = "1200000";
        app.Run(() => move.SaveCommand.ExecuteAsync(null));
        // Reserving 1,200,000 exceeds the 1,000,000 that is free, and the message names the free
        // amount.
        Assert.Equal("No hay dinero libre suficiente para reservar. Libre: 1000000.", move.ErrorMessage);
        move.AmountText = "300000";
        // This reservation of 300,000 succeeds, so the 900,000 release below takes only those
        // 300,000 and leaves the subtitle at zero.
        app.Run(() => move.SaveCommand.ExecuteAsync(null));
        // A release asks for more than the vault holds: the rule releases only what is there.
        move.SelectedKind = move.Kinds[1];
        move.AmountText = "900000";
        app.Run(() => move.SaveCommand.ExecuteAsync(null));
        Assert.Equal((null, "$0 COP"), (move.ErrorMessage, move.SelectedVault?.Subtitle));

        var board = app.Get<MobileModuleBoardViewModel>();
        board.ModuleKey = "money-vaults";
        app.Run(() => board.LoadCommand.ExecuteAsync(null));
        var vault = Assert.Single(board.Items);
        var edit = app.Get<MobileVaultFormViewModel>();
        // Loading by the board item's id opens the form in edit mode, with archive offered.
        app.Run(() => edit.LoadAsync(vault.Id));
        Assert.Equal(("Viaje", "500000", true), (edit.Name, edit.TargetText, edit.ShowArchive));
        app.Run(() => edit.ArchiveCommand.ExecuteAsync(null));
        Assert.True(edit.ShowRestore);

        app.Run(() => board.LoadCommand.ExecuteAsync(null));
        // Once archived, the vault is still listed on the board with the status archived, the
        // active count drops to 0, and the movement form offers no vault.
        Assert.Equal(("archived", "0 activas"), (Assert.Single(board.Items).StatusKey, board.VaultActiveCountLabel));
        app.Run(() => move.LoadCommand.ExecuteAsync(null));
        Assert.Empty(move.Vaults);
    }

    /// <summary>Creates a vault through the vault form.</summary>
    private static void SaveVault(ScreenHost app, string name, string target)
    {
        var form = app.Get<MobileVaultFormViewModel>();
        // LoadAsync with null opens the form for a new vault.
        app.Run(() => form.LoadAsync(null));
        (form.Name, form.TargetText) = (name, target);
        app.Run(() => form.SaveCommand.ExecuteAsync(null));
        Assert.Null(form.ErrorMessage);
    }
}
