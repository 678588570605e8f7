/*
 * Drives the debt form, the debt list, the module board and the payment view models on a fresh
 * ScreenHost, then checks what was stored through LoadDebtPaymentForm and LoadModuleList. The
 * first test registers a debt, pays one installment and sees the balance drop from 1,200,000 to
 * 1,100,000. The second checks that refused debts and payments leave nothing stored or paid.
 */
using Galnovex.Application.Localization.UiStrings;
using Galnovex.Application.UseCases;
using Galnovex.Mobile.Shared.ViewModels;
using Galnovex.Tests.Host;

namespace Galnovex.Tests.Screens;

/// <summary>Debts as a user drives them: the debt form, the debts list with its search, the payment screen.</summary>
[Collection(nameof(AppStartCollection))]
public sealed class DebtTests
{
    [Fact]
    public void A_debt_is_registered_paid_once_and_the_list_shows_the_new_balance()
    {
        using var app = new ScreenHost();
        var form = app.Get<MobileDebtFormViewModel>();
        app.Run(() => form.LoadCommand.ExecuteAsync(null));
        form.Creditor = "Banco Uno";
        form.PrincipalText = "1200000";
        form.InstallmentsText = "12";
        form.InstallmentText = "100000";
        // The interest is typed with a comma decimal, and the edit form gives it back exactly as
        // typed.
        form.InterestText = "24,5";
        // The priority is chosen by its Subtitle key, and that key is compared again after the
        // reload.
        form.SelectedPriority = form.Priorities.Single(p => p.Subtitle == "high");
        form.StartDate = new DateTime(2026, 1, 15);
        app.Run(() => form.SaveCommand.ExecuteAsync(null));
        Assert.Null(form.ErrorMessage);
        Assert.Equal(MobileViewModelUiStrings.DebtRegistered, form.SuccessMessage);

        var list = app.Get<MobileDebtsViewModel>();
        app.Run(() => list.LoadCommand.ExecuteAsync(null));
        var row = Assert.Single(list.Items);
        Assert.Equal("Banco Uno", row.Title);
        Assert.Equal("$ 1.200.000", row.AmountLabel);
        // SearchText filters the loaded items without a reload. "otro" matches nothing, while
        // lower-case "banco" still finds "Banco Uno".
        list.SearchText = "otro";
        Assert.True(list.IsEmpty);
        list.SearchText = "banco";
        Assert.Single(list.Items);
        var liabilities = app.Get<MobileModuleBoardViewModel>();
        // The module board keyed "liabilities" lists the same debt.
        liabilities.ModuleKey = "liabilities";
        app.Run(() => liabilities.LoadCommand.ExecuteAsync(null));
        Assert.Equal("Banco Uno", Assert.Single(liabilities.Items).Title);

        // Editing reloads what was saved, so a re-save keeps it.
        var edit = app.Get<MobileDebtFormViewModel>();
        edit.EditingId = row.Id;
        app.Run(() => edit.LoadCommand.ExecuteAsync(null));
        Assert.Equal(("Banco Uno", "24,5", "high", new DateTime(2026, 1, 15)),
            (edit.Creditor, edit.InterestText, edit.SelectedPriority?.Subtitle, edit.StartDate));

        var pay = app.Get<MobileDebtPaymentViewModel>();
        pay.DebtId = row.Id;
        app.Run(() => pay.LoadCommand.ExecuteAsync(null));
        // The payment amount is prefilled with the installment amount, 100000.
        Assert.Equal("100000", pay.AmountText);
        app.Run(() => pay.SaveCommand.ExecuteAsync(null));
        Assert.Null(pay.ErrorMessage);
        Assert.Equal(MobileViewModelUiStrings.PaymentRegistered, pay.SuccessMessage);
        // The remaining balance is 1,200,000 − 100,000 = 1,100,000.
        Assert.Contains("1.100.000", pay.RemainingLabel);

        app.Run(() => list.LoadCommand.ExecuteAsync(null));
        row = Assert.Single(list.Items);
        Assert.Equal("$ 1.100.000", row.AmountLabel);
        // The detail counts paid installments against the 12 entered.
        Assert.Contains("1 / 12", row.Detail);
        var stored = app.Run(() => app.Get<LoadDebtPaymentForm>().ExecuteAsync(row.Id));
        Assert.Equal(100000m, Assert.Single(stored!.PaymentHistory).Amount);
    }

    [Fact]
    public void Bad_debts_and_payments_are_refused_with_the_rules_messages()
    {
        using var app = new ScreenHost();
        var form = app.Get<MobileDebtFormViewModel>();
        app.Run(() => form.LoadCommand.ExecuteAsync(null));
        form.PrincipalText = "500000";
        app.Run(() => form.SaveCommand.ExecuteAsync(null));
        // The creditor is missing, so the save is refused and the stored list has no debt rows.
        Assert.Equal(MobileViewModelUiStrings.CreditorRequired, form.ErrorMessage);
        Assert.Empty(app.Run(() => app.Get<LoadModuleList>().ExecuteAsync("debts")).DebtRows);
        form.Creditor = "Tienda";
        app.Run(() => form.SaveCommand.ExecuteAsync(null));
        Assert.Null(form.ErrorMessage);

        var pay = app.Get<MobileDebtPaymentViewModel>();
        // After a successful save, EditingId holds the new debt's id, which the payment screen
        // uses.
        pay.DebtId = form.EditingId;
        app.Run(() => pay.LoadCommand.ExecuteAsync(null));
        // Both amounts are refused: zero, and 600,000 because it is above the 500,000 balance. The
        // expected text is formatted with two decimals under the current culture.
        foreach (var (amount, message) in new[]
                 {
                     ("0", "El valor del pago debe ser mayor a cero."),
                     ("600000", $"El pago ({600000m:0.00}) no puede superar el saldo pendiente ({500000m:0.00})."),
                 })
        {
            pay.AmountText = amount;
            app.Run(() => pay.SaveCommand.ExecuteAsync(null));
            Assert.Equal(message, pay.ErrorMessage);
            // A refused payment sets no success message.
            Assert.Null(pay.SuccessMessage);
        }

        var stored = app.Run(() => app.Get<LoadDebtPaymentForm>().ExecuteAsync(form.EditingId));
        // After both refusals the balance is still 500,000 and the history is empty.
        Assert.Equal(500000m, stored!.RemainingBalance);
        Assert.Empty(stored.PaymentHistory);
    }
}
