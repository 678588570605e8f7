/*
 * Drives the capital screens on a fresh ScreenHost per test, sometimes through view models
 * directly and sometimes by tapping on the printed screen through the Do and Answer helpers.
 * SaveFund and AddIncome set up the funds and one pending income utility, and that utility is then
 * split across the funds. The results are checked on the Funds tab, the history, the capital
 * module and the home view model. Every screen action is followed by app.Idle, so the next Screen
 * print reflects settled state.
 */
using Galnovex.Application.Abstractions;
using Galnovex.Domain.Finance;
using Galnovex.Mobile.Navigation;
using Galnovex.Mobile.Shared.ViewModels;
using Galnovex.Tests.Host;

namespace Galnovex.Tests.Screens;

/// <summary>Capital as a user drives it: fund form, Funds tab, assigning an income's utility, the capital module.</summary>
[Collection(nameof(AppStartCollection))]
public sealed class CapitalTests
{
    [Fact]
    public void An_incomes_utility_is_assigned_60_40_and_the_funds_tab_shows_the_amounts()
    {
        using var app = new ScreenHost();
        // The two funds are set to 60 and 40 percent. The 1,000,000 income then splits into
        // 600,000 and 400,000, which the later asserts look for.
        SaveFund(app, "Ahorro", "60");
        SaveFund(app, "Gastos fijos", "40");
        AddIncome(app, "1000000");
        // ShowMain goes through app.Run and is then followed by Idle, so the main tabs are printed
        // before the first tap looks for "Fondos".
        app.Run(() => { app.Get<MobileSessionHost>().ShowMain(); return Task.CompletedTask; });
        app.Idle();

        Do(app, "tap", "tap: Fondos");
        Assert.Contains("1 utilidad(es)", Screen(app));
        Do(app, "tap", "button: Asignar");
        // There is one toggle per fund. Do always picks the last line that still contains
        // "checkbox: off", so the second toggle relies on the first checkbox no longer matching.
        Do(app, "toggle", "checkbox: off");
        Do(app, "toggle", "checkbox: off");
        Do(app, "tap", "button: Continuar");
        // Each fund's stored percentage is shown with two decimals on the confirmation step.
        Assert.Contains("60.00% del total", Screen(app));
        Assert.Contains("40.00% del total", Screen(app));
        Do(app, "tap", "button: Continuar");
        Do(app, "tap", "button: Confirmar");

        // Back on the Funds tab: the split is in the fund cards and nothing is left pending.
        var lines = Screen(app).Split('\n');
        // The print is split into lines so that each fund name and its amount must appear on the
        // same card line, not just anywhere on the screen.
        Assert.Contains(lines, l => l.Contains("Ahorro") && l.Contains("$600.000 COP"));
        Assert.Contains(lines, l => l.Contains("Gastos fijos") && l.Contains("$400.000 COP"));
        Assert.DoesNotContain(lines, l => l.Contains("utilidad(es)"));
        Do(app, "tap", "tap: Historial");
        Assert.Contains("Ahorro · $600.000 COP", Screen(app));

        var module = app.Get<MobileCapitalModuleViewModel>();
        app.Run(() => module.LoadCommand.ExecuteAsync(null));
        // The capital module is loaded directly, and its timeline holds two entries after the
        // single assignment across two funds.
        Assert.Equal(2, module.Timeline.Count);

        // Home shows the same assigned capital and fund balances.
        var home = app.Get<MobileHomeViewModel>();
        app.Run(() => home.LoadCommand.ExecuteAsync(null));
        // The assigned total is the whole income: 600,000 + 400,000 = 1,000,000.
        Assert.Equal("$1.000.000 COP", home.AssignedLabel);
        // Order() sorts the (label, amount) tuples, so the check does not depend on the order in
        // which home lists the funds.
        Assert.Equal([("Ahorro", "$600.000 COP"), ("Gastos fijos", "$400.000 COP")],
            home.Funds.Select(f => (f.Label, f.AmountLabel)).Order());
    }

    [Fact]
    public void A_fund_is_deleted_and_restored_from_its_card_and_the_form_keeps_what_was_stored()
    {
        using var app = new ScreenHost();
        var form = app.Get<MobileFundFormViewModel>();
        // LoadAsync(null) opens a blank form for a new fund.
        app.Run(() => form.LoadAsync(null));
        form.PercentText = "60";
        app.Run(() => form.SaveCommand.ExecuteAsync(null));
        // The percentage 60 is valid, so this refusal comes only from the empty name.
        Assert.Equal("Indica el nombre del fondo.", form.ErrorMessage);
        form.Name = "Ahorro";
        // 120 falls outside the 0 to 100 range and is refused with the range message.
        form.PercentText = "120";
        app.Run(() => form.SaveCommand.ExecuteAsync(null));
        Assert.Equal("El porcentaje debe estar entre 0 y 100.", form.ErrorMessage);
        form.PercentText = "60";
        form.Notes = "Para emergencias";
        form.AllowsAutomaticAssignments = false;
        form.SelectIconCommand.Execute(form.IconChoices.First(c => c.Key == "coins"));
        app.Run(() => form.SaveCommand.ExecuteAsync(null));
        Assert.Null(form.ErrorMessage);

        var tab = app.Get<MobileCapitalViewModel>();
        app.Run(() => tab.LoadCommand.ExecuteAsync(null));
        // Exactly one fund was saved. Its Id is read from the tab and used to reopen the form in
        // edit mode.
        var id = Assert.Single(tab.Funds).Id;
        var edit = app.Get<MobileFundFormViewModel>();
        app.Run(() => edit.LoadAsync(id));
        Assert.Equal(("Ahorro", "60", "Para emergencias", false, "coins"),
            (edit.Name, edit.PercentText, edit.Notes, edit.AllowsAutomaticAssignments, edit.IconChoices.Single(c => c.IsSelected).Key));

        app.Run(() => { app.Get<MobileSessionHost>().ShowMain(); return Task.CompletedTask; });
        app.Idle();
        Do(app, "tap", "tap: Fondos");
        Do(app, "tap", "tap: Ahorro");
        Answer(app, 3); // Editar, Archivar, Eliminar
        Answer(app, 1); // confirm
        // After the third choice in the sheet and its confirmation, the card is still listed and
        // shown as archived.
        Assert.Contains("Archivado", Screen(app));
        Do(app, "tap", "tap: Ahorro");
        Answer(app, 3); // Editar, Restaurar, Eliminar
        Answer(app, 1);
        // A second delete of the archived fund is refused with this message, and the card stays
        // available for restoring.
        Assert.Contains("El fondo no existe o ya fue eliminado.", Screen(app));
        Do(app, "tap", "tap: Ahorro");
        // Choice 2 is the restore action in the archived fund's sheet. After it, the card's line
        // ends in "Activo".
        Answer(app, 2);
        Assert.Contains(Screen(app).Split('\n'), l => l.Contains("Ahorro") && l.EndsWith("Activo"));
    }

    [Fact]
    public void A_split_over_100_percent_or_of_nothing_is_refused_with_the_rules_message()
    {
        using var app = new ScreenHost();
        SaveFund(app, "Ahorro", "60");
        SaveFund(app, "Gastos fijos", "40");
        // A 500,000 income leaves one pending utility, and the last assert expects it to split
        // into two halves of 250,000.
        AddIncome(app, "500000");
        var tab = app.Get<MobileCapitalViewModel>();
        app.Run(() => tab.LoadCommand.ExecuteAsync(null));
        var vm = app.Get<MobileAssignCapitalViewModel>();
        // FirstPendingUtilityId is set because AddIncome created a pending utility. The
        // null-forgiving operator takes that as given.
        app.Run(() => vm.SetContextCommand.ExecuteAsync(tab.FirstPendingUtilityId!.Value));
        // Next with no fund selected is refused and stays on the selection step.
        vm.NextStepCommand.Execute(null);
        Assert.Equal("Selecciona al menos un fondo.", vm.ErrorMessage);

        foreach (var fund in vm.Funds)
            fund.IsSelected = true;
        vm.NextStepCommand.Execute(null);
        (vm.Funds[0].AssignedPercentage, vm.Funds[1].AssignedPercentage) = (70, 50);
        // 70 + 50 = 120, which is over 100, so the percentage step refuses to continue.
        vm.NextStepCommand.Execute(null);
        // The step stays at 2, and the message is the shared rules tooltip.
        Assert.Equal((2, DistributionPercentageRules.GetAssignmentBlockedTooltip()), (vm.Step, vm.ErrorMessage));
        // Confirm checks the same rule again and returns Invalid without saving.
        Assert.Equal(CapitalAssignmentConfirmResult.Invalid, app.Run(vm.ConfirmWithOptionalAdjustmentAsync));
        Assert.Equal(DistributionPercentageRules.GetAssignmentBlockedTooltip(), vm.ErrorMessage);
        (vm.Funds[0].AssignedPercentage, vm.Funds[1].AssignedPercentage) = (0, 0);
        // With 0 + 0 the total is no longer over 100, but no fund is above zero, so a different
        // message is shown.
        Assert.Equal(CapitalAssignmentConfirmResult.Invalid, app.Run(vm.ConfirmWithOptionalAdjustmentAsync));
        Assert.Equal("Debes asignar al menos un fondo con porcentaje mayor a cero.", vm.ErrorMessage);
        app.Run(() => tab.LoadCommand.ExecuteAsync(null));
        // The refused confirms stored nothing, so the utility is still pending after a reload.
        Assert.True(tab.HasPendingUtilities);

        // Splitting equally across the two selected funds of 500,000 gives 250,000 each, as
        // asserted below.
        vm.SplitEquallyCommand.Execute(null);
        Assert.Equal(CapitalAssignmentConfirmResult.Saved, app.Run(vm.ConfirmWithOptionalAdjustmentAsync));
        app.Run(() => tab.LoadCommand.ExecuteAsync(null));
        Assert.False(tab.HasPendingUtilities);
        Assert.All(tab.Funds, f => Assert.Equal("$250.000 COP", f.AssignedLabel));
    }

    /// <summary>Saves a fund through the fund form.</summary>
    internal static void SaveFund(ScreenHost app, string name, string percent)
    {
        var form = app.Get<MobileFundFormViewModel>();
        app.Run(() => form.LoadAsync(null));
        (form.Name, form.PercentText) = (name, percent);
        app.Run(() => form.SaveCommand.ExecuteAsync(null));
        Assert.Null(form.ErrorMessage);
    }

    /// <summary>Adds an income source (as the start guide does) and an income through the income form.</summary>
    internal static void AddIncome(ScreenHost app, string amount)
    {
        // An income source is registered first, under the resolved user id, because the income
        // form refuses to save when no source exists.
        app.Run(async () => await app.Get<IOnboardingWizardStore>().UpsertIncomeSourceAsync(await app.Get<ILedgerUserId>().ResolveAsync(), null, "Salario"));
        var income = app.Get<MobileIncomeFormViewModel>();
        app.Run(() => income.LoadAsync(null, null));
        income.AmountText = amount;
        app.Run(() => income.SaveCommand.ExecuteAsync(null));
        Assert.Null(income.ErrorMessage);
    }

    /// <summary>What the shown screen prints, as the host shows it.</summary>
    internal static string Screen(ScreenHost app) => app.Run(() => Task.FromResult(app.App.Screen.Print()));

    /// <summary>A user's input (tap, toggle…) on the last item of the shown screen whose line has the text.</summary>
    internal static void Do(ScreenHost app, string verb, string text)
    {
        // The last matching line is trimmed, and the text before its first '.' becomes the item
        // reference; a line starting "3." becomes "tap 3". The call throws if no line matches or
        // the line has no '.'.
        var line = Screen(app).Split('\n').Last(l => l.Contains(text)).Trim();
        // Execute returns null on success and error text otherwise, and the assert requires null.
        var error = app.Run(() => Task.FromResult(app.App.Screen.Execute($"{verb} {line[..line.IndexOf('.')]}")));
        Assert.Null(error);
        app.Idle();
    }

    /// <summary>Answers the open action sheet or alert with its choice number.</summary>
    internal static void Answer(ScreenHost app, int choice)
    {
        // Idle first lets the sheet or alert opened by the previous action appear. Answer must
        // report that a dialog took the choice, and Idle afterwards lets the choice's effects
        // finish.
        app.Idle();
        Assert.True(app.Run(() => Task.FromResult(app.App.Dialogs.Answer(choice.ToString(), out _))));
        app.Idle();
    }
}
