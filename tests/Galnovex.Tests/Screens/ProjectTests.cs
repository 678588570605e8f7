/*
 * Drives the project screens through their view models on a started app. The form saves a project.
 * The workspace, loaded with the form's new ProjectId, records and edits payments and shows paid,
 * pending and utility KPIs. The projects list then reads back what was saved. Every command goes
 * through ScreenHost.Run, so it executes on the UI thread and is awaited before the asserts. The
 * second test checks the form's and the workspace's validation messages, and that refused input
 * leaves no project card or payment behind.
 */
using Galnovex.Application.Localization.UiStrings;
using Galnovex.Application.UseCases;
using Galnovex.Mobile.Shared.Models;
using Galnovex.Mobile.Shared.ViewModels;
using Galnovex.Tests.Host;

namespace Galnovex.Tests.Screens;

/// <summary>Projects as a user drives them: the project form, the workspace with its payments, the projects list.</summary>
[Collection(nameof(AppStartCollection))]
public sealed class ProjectTests
{
    [Fact]
    public void A_project_with_a_quote_gets_a_payment_and_the_workspace_and_list_show_it()
    {
        using var app = new ScreenHost();
        var form = app.Get<MobileProjectFormViewModel>();
        app.Run(() => form.LoadCommand.ExecuteAsync(null));
        form.Name = "Web Ana";
        form.Client = "Cliente X";
        // The quote of 5,000,000 is what the list later shows as the amount, and what the pending
        // KPI is measured against.
        form.QuoteText = "5000000";
        app.Run(() => form.SaveCommand.ExecuteAsync(null));
        Assert.Null(form.ErrorMessage);
        // A positive id shows the save stored a project; the workspace below loads by this id.
        Assert.True(form.ProjectId > 0);

        var work = app.Get<MobileProjectWorkspaceViewModel>();
        work.ProjectId = form.ProjectId;
        app.Run(() => work.LoadCommand.ExecuteAsync(null));
        Assert.Equal("Web Ana", work.Title);
        // Before any payment, the paid KPI shows zero in the COP format.
        Assert.Equal("$0 COP", Kpi(work, MobileViewModelUiStrings.Paid).Value);

        work.PaymentConcept = "Anticipo 1";
        work.PaymentAmountText = "2000000";
        app.Run(() => work.RegisterPaymentCommand.ExecuteAsync(null));
        Assert.Null(work.ErrorMessage);
        Assert.Equal(MobileViewModelUiStrings.PaymentRegistered, work.SuccessMessage);
        Assert.Equal("$2.000.000 COP", Kpi(work, MobileViewModelUiStrings.Paid).Value);
        // Pending is the quote less what is paid: 5,000,000 − 2,000,000 = 3,000,000.
        Assert.Equal("$3.000.000 COP", Kpi(work, MobileViewModelUiStrings.Pending).Value);
        Assert.Equal("100,0%", Kpi(work, MobileViewModelUiStrings.Utility).Hint);
        Assert.Equal("Anticipo 1", Assert.Single(work.Payments).Concept);

        // Tapping the payment edits it in place.
        work.BeginEditPaymentCommand.Execute(work.Payments[0]);
        // After the edit command, the same register command updates the chosen payment instead of
        // adding one. Paid becomes 2,500,000 and the list still holds a single payment.
        work.PaymentAmountText = "2500000";
        app.Run(() => work.RegisterPaymentCommand.ExecuteAsync(null));
        Assert.Equal("$2.500.000 COP", Kpi(work, MobileViewModelUiStrings.Paid).Value);
        Assert.Single(work.Payments);

        var list = app.Get<MobileProjectsViewModel>();
        app.Run(() => list.LoadCommand.ExecuteAsync(null));
        var item = Assert.Single(list.Items);
        // Name, client line and amount label are compared as one tuple, so a mismatch in any of
        // them shows all three.
        Assert.Equal(("Web Ana", "Cliente X", "$5.000.000 COP"), (item.Name, item.ClientLine, item.AmountLabel));
    }

    [Fact]
    public void A_project_without_a_name_and_bad_payments_are_refused()
    {
        using var app = new ScreenHost();
        var form = app.Get<MobileProjectFormViewModel>();
        app.Run(() => form.LoadCommand.ExecuteAsync(null));
        form.Client = "Cliente X";
        // Saving with a client but no name is refused; ProjectId stays 0 and the module list has
        // no project cards.
        app.Run(() => form.SaveCommand.ExecuteAsync(null));
        Assert.Equal(CommonUiStrings.ProjectNameRequired, form.ErrorMessage);
        Assert.Equal(0, form.ProjectId);
        Assert.Empty(app.Run(() => app.Get<LoadModuleList>().ExecuteAsync("projects")).ProjectCards);

        form.Name = "Obra";
        // An end date one day before the start is refused, while an end date equal to the start is
        // accepted, so only an end before the start is forbidden.
        form.EndDate = form.StartDate.AddDays(-1);
        app.Run(() => form.SaveCommand.ExecuteAsync(null));
        Assert.Equal("La fecha de fin no puede ser anterior a la fecha de inicio.", form.ErrorMessage);
        form.EndDate = form.StartDate;
        app.Run(() => form.SaveCommand.ExecuteAsync(null));
        Assert.Null(form.ErrorMessage);

        var work = app.Get<MobileProjectWorkspaceViewModel>();
        work.ProjectId = form.ProjectId;
        app.Run(() => work.LoadCommand.ExecuteAsync(null));
        // With an amount but no concept, the concept message is shown; with a concept and an
        // amount of 0, the amount must be positive. Neither attempt adds a payment.
        work.PaymentAmountText = "1000";
        app.Run(() => work.RegisterPaymentCommand.ExecuteAsync(null));
        Assert.Equal(MobileViewModelUiStrings.PaymentConceptRequired, work.ErrorMessage);
        work.PaymentConcept = "Pago";
        work.PaymentAmountText = "0";
        app.Run(() => work.RegisterPaymentCommand.ExecuteAsync(null));
        Assert.Equal(MobileViewModelUiStrings.AmountMustBePositive, work.ErrorMessage);
        Assert.Empty(work.Payments);
    }

    /// <summary>
    /// Finds the KPI tile by its label; Single throws, failing the test, if no tile or more than
    /// one tile carries that label.
    /// </summary>
    private static MobileBoardKpiItem Kpi(MobileProjectWorkspaceViewModel work, string label) => work.Kpis.Single(k => k.Label == label);
}
