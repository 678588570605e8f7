/*
 * Drives the income and expense form view models on a fresh ScreenHost, then reads the stored
 * records back through LoadModuleList and the supplier link store. Sources and suppliers are
 * created first through the engine or the catalog use case, and the forms then pick them by id.
 * The last test walks through each refusal message in the order the forms check it and ends with
 * no movements stored.
 */
using Galnovex.Application.Abstractions;
using Galnovex.Application.UseCases;
using Galnovex.Domain.Finance;
using Galnovex.Mobile.Shared.ViewModels;
using Galnovex.Tests.Host;

namespace Galnovex.Tests.Screens;

/// <summary>The income and expense forms, driven as a user fills them, checked against what is stored.</summary>
[Collection(nameof(AppStartCollection))]
public sealed class IncomeExpenseFormTests
{
    /// <summary>
    /// Registers an income source for the resolved user and returns its id, so a test can select
    /// that source later.
    /// </summary>
    private static long AddSource(ScreenHost app, string name) => app.Run(async () =>
        await app.Get<IFinancialEngine>().RegisterIncomeSourceAsync(await app.Get<ILedgerUserId>().ResolveAsync(),
            new IncomeSourceWriteData(name, "", "#159A91", "wallet", true)));

    [Fact]
    public void An_income_is_saved_then_edited_through_the_form()
    {
        using var app = new ScreenHost();
        AddSource(app, "Salario");
        var freelance = AddSource(app, "Freelance");
        var form = app.Get<MobileIncomeFormViewModel>();
        app.Run(() => form.LoadAsync(null, null));
        // Both registered sources are offered by the form.
        Assert.Equal(2, form.Sources.Count);
        form.AmountText = "1500000";
        form.Description = "Nómina";
        form.IsRecurring = true;
        app.Run(() => form.SaveCommand.ExecuteAsync(null));
        Assert.Null(form.ErrorMessage);
        Assert.NotNull(form.SuccessMessage);

        var list = app.Get<MobileMovementsViewModel>();
        app.Run(() => list.LoadCommand.ExecuteAsync(null));
        var row = Assert.Single(list.Items);
        Assert.True(row.IsIncome);
        Assert.Equal("Nómina", row.Title);

        var edit = app.Get<MobileIncomeFormViewModel>();
        app.Run(() => edit.LoadAsync(row.EntityId, null));
        // The stored amount comes back as plain digits, and the recurring flag is kept.
        Assert.Equal("1500000", edit.AmountText);
        Assert.True(edit.IsRecurring);
        edit.AmountText = "1750000";
        // The source is switched to the second one by its id, and the stored record must show that
        // id.
        edit.SelectedSource = edit.Sources.Single(s => s.Id == freelance);
        app.Run(() => edit.SaveCommand.ExecuteAsync(null));
        Assert.Null(edit.ErrorMessage);

        // The stored record is read directly. The description stays "Nómina" because it was not
        // edited.
        var stored = app.Run(() => app.Get<LoadModuleList>().ExecuteIncomeFormAsync(row.EntityId))!;
        Assert.Equal(1750000m, stored.Amount);
        Assert.Equal(freelance, stored.IncomeSourceId);
        Assert.Equal("Nómina", stored.Description);
    }

    [Fact]
    public void An_expense_is_saved_with_supplier_then_edited_through_the_form()
    {
        using var app = new ScreenHost();
        // The supplier is created for the host's user, so the expense form lists it.
        var supplier = app.Run(() => app.Get<SaveSetupCatalog>().CreateSupplierAsync("Éxito", userId: app.UserId));
        var form = app.Get<MobileExpenseFormViewModel>();
        app.Run(() => form.LoadAsync(null));
        form.AmountText = "85000";
        form.Description = "Mercado";
        // The expense starts unpaid. Setting IsPaid on edit turns the stored status into "paid".
        form.IsPaid = false;
        form.Notes = "semana 1";
        form.SelectedSupplier = form.Suppliers.Single(s => s.Id == supplier);
        app.Run(() => form.SaveCommand.ExecuteAsync(null));
        Assert.Null(form.ErrorMessage);

        var list = app.Get<MobileMovementsViewModel>();
        app.Run(() => list.LoadCommand.ExecuteAsync(null));
        var row = Assert.Single(list.Items);
        Assert.False(row.IsIncome);

        var edit = app.Get<MobileExpenseFormViewModel>();
        app.Run(() => edit.LoadAsync(row.EntityId));
        Assert.Equal(("85000", "Mercado", false, "semana 1", supplier), (edit.AmountText, edit.Description, edit.IsPaid, edit.Notes, edit.SelectedSupplier!.Id));
        edit.AmountText = "90000";
        edit.IsPaid = true;
        app.Run(() => edit.SaveCommand.ExecuteAsync(null));
        Assert.Null(edit.ErrorMessage);

        var stored = app.Run(() => app.Get<LoadModuleList>().ExecuteExpenseFormAsync(row.EntityId))!;
        Assert.Equal((90000m, "paid", "semana 1"), (stored.Amount, stored.PaymentStatus, stored.Notes));
        // The expense is linked to exactly the one chosen supplier.
        Assert.Equal([supplier], app.Run(() => app.Get<IExpenseSupplierLinkStore>().GetLinkedSupplierIdsAsync(row.EntityId)));
    }

    [Fact]
    public void The_forms_refuse_what_the_rules_refuse_with_their_messages()
    {
        using var app = new ScreenHost();
        var income = app.Get<MobileIncomeFormViewModel>();
        app.Run(() => income.LoadAsync(null, null));
        income.AmountText = "1000";
        app.Run(() => income.SaveCommand.ExecuteAsync(null));
        // With no income source yet, saving is refused before the amount is looked at.
        Assert.StartsWith("No hay fuentes de ingreso", income.ErrorMessage);

        // As the message says, a source is created from More → Fuentes de ingreso (the catalog form).
        var catalog = app.Get<MobileSetupCatalogFormViewModel>();
        // CatalogKey chooses which catalog the generic form saves into.
        catalog.CatalogKey = "income-sources";
        app.Run(() => catalog.LoadCommand.ExecuteAsync(null));
        catalog.Name = "Salario";
        app.Run(() => catalog.SaveCommand.ExecuteAsync(null));
        Assert.Null(catalog.ErrorMessage);
        app.Run(() => income.LoadAsync(null, null));
        // Once a source exists, reloading the form selects it.
        Assert.Equal("Salario", income.SelectedSource?.Name);
        // An empty amount is refused with the same message as zero.
        income.AmountText = "";
        app.Run(() => income.SaveCommand.ExecuteAsync(null));
        Assert.Equal("Indica un monto mayor a cero.", income.ErrorMessage);
        income.AmountText = "1000";
        // 201 characters is one over the 200 limit.
        income.Description = new string('x', 201);
        app.Run(() => income.SaveCommand.ExecuteAsync(null));
        Assert.Equal("La descripción no puede superar 200 caracteres.", income.ErrorMessage);

        var expense = app.Get<MobileExpenseFormViewModel>();
        app.Run(() => expense.LoadAsync(null));
        // An empty expense form is refused for the amount first and then for the missing concept.
        app.Run(() => expense.SaveCommand.ExecuteAsync(null));
        Assert.Equal("Indica un monto mayor a cero.", expense.ErrorMessage);
        expense.AmountText = "5000";
        app.Run(() => expense.SaveCommand.ExecuteAsync(null));
        Assert.Equal("Indica el concepto del gasto.", expense.ErrorMessage);
        expense.Description = "Taxi";
        // A goal is set without a capital fund as the expense's origin, which the rules refuse.
        expense.SelectedGoal = new() { Id = 1, Name = "Meta" };
        app.Run(() => expense.SaveCommand.ExecuteAsync(null));
        Assert.Equal("El objetivo financiero solo aplica cuando el gasto sale de un fondo de capital.", expense.ErrorMessage);

        var list = app.Get<MobileMovementsViewModel>();
        app.Run(() => list.LoadCommand.ExecuteAsync(null));
        // None of the refused saves stored a movement.
        Assert.Empty(list.Items);
    }
}
