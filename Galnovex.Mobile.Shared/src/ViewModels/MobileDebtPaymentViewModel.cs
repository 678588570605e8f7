/*
 * Runs the payment screen for one debt, chosen by setting DebtId before LoadCommand runs. Loading
 * fills the creditor, remaining balance, fund and suggested amount, and records the debt's
 * currency, which every later balance label is formatted in. Saving parses AmountText, sends the
 * payment with the resolved ledger user, then redraws the remaining balance from the use case's
 * result. Both commands clear SuccessMessage first and end a failed run by throwing inside
 * RunAsync.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Galnovex.Application.Abstractions;
using Galnovex.Application.Localization;
using Galnovex.Application.Localization.UiStrings;
using Galnovex.Application.UseCases;
using Galnovex.Domain.Finance;
using Galnovex.Mobile.Shared.Formatting;

namespace Galnovex.Mobile.Shared.ViewModels;

/// <summary>Pays one debt: loads it through <see cref="LoadDebtPaymentForm"/> and records the payment through <see cref="RegisterDebtPayment"/>.</summary>
public sealed partial class MobileDebtPaymentViewModel : MobileViewModelBase
{
    private readonly LoadDebtPaymentForm _loadForm;
    private readonly RegisterDebtPayment _registerPayment;
    private readonly ILedgerUserId _ledgerUserId;
    /// <summary>
    /// Currency used by Remaining; it stays COP until a load replaces it with the form's currency.
    /// </summary>
    private string _currency = "COP";

    [ObservableProperty] private long debtId;
    [ObservableProperty] private string creditorLabel = "";
    [ObservableProperty] private string remainingLabel = "";
    [ObservableProperty] private string fundLabel = "";
    [ObservableProperty] private string amountText = "";
    [ObservableProperty] private DateTime paidAt = DateTime.Today;
    [ObservableProperty] private string notes = "";
    [ObservableProperty] private bool isSaving;
    [ObservableProperty] private string? successMessage;

    public MobileDebtPaymentViewModel(LoadDebtPaymentForm loadForm, RegisterDebtPayment registerPayment, ILedgerUserId ledgerUserId)
    {
        _loadForm = loadForm;
        _registerPayment = registerPayment;
        _ledgerUserId = ledgerUserId;
    }

    [RelayCommand]
    private Task LoadAsync(CancellationToken ct) => RunAsync(async () =>
    {
        SuccessMessage = null;
        // A debt the loader cannot find ends the run with the not-found message before any label
        // changes, so the earlier labels stay as they were.
        var form = await _loadForm.ExecuteAsync(DebtId, ct) ?? throw new InvalidOperationException(MobileViewModelUiStrings.DebtNotFound);
        _currency = form.Currency;
        CreditorLabel = form.Creditor;
        RemainingLabel = Remaining(form.RemainingBalance);
        FundLabel = string.IsNullOrWhiteSpace(form.CapitalFundName) ? "" : string.Format(MobileViewModelUiStrings.FundPrefix, form.CapitalFundName);
        // The suggested amount is written with the es-CO culture, so 1500.5 shows as "1500,5";
        // zero or less leaves the field blank for the user to fill.
        AmountText = form.SuggestedAmount > 0 ? form.SuggestedAmount.ToString("0.##", System.Globalization.CultureInfo.GetCultureInfo("es-CO")) : "";
    });

    [RelayCommand]
    private Task SaveAsync(CancellationToken ct) => RunAsync(async () =>
    {
        SuccessMessage = null;
        // A readable amount goes to the rule (DebtPaymentApplicator), which refuses zero and overpayment.
        if (!MobileMoneyFormatter.TryParseAmount(AmountText, out var amount))
            throw new InvalidOperationException(MobileViewModelUiStrings.AmountMustBePositive);
        // Only the date part of PaidAt is sent; blank notes become null and the rest are trimmed.
        var data = new DebtPaymentWriteData(amount, DateOnly.FromDateTime(PaidAt), Notes: string.IsNullOrWhiteSpace(Notes) ? null : Notes.Trim());
        var result = await _registerPayment.ExecuteAsync(DebtId, data, await _ledgerUserId.ResolveAsync(ct), ct);
        RemainingLabel = Remaining(result.RemainingBalance);
        SuccessMessage = MobileViewModelUiStrings.PaymentRegistered;
    }, b => IsSaving = b);

    private string Remaining(decimal balance) =>
        string.Format(GalnovexLocale.T("mobile.debtPayment.remaining", "Saldo restante: {0}"), MobileMoneyFormatter.Format(balance, _currency));
}
