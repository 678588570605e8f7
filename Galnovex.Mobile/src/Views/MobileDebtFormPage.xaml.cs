/*
 * Backs a form page for registering or editing a debt, bound to an injected view model. The
 * constructor wires localized captions, the binding context and the voice toolbar. On each
 * appearance, the "debtId" navigation query value, held in DebtIdText, picks the record to edit.
 * The view model then loads, and any pending voice prefill is applied last.
 */
using Galnovex.Application.Localization.UiStrings;
using Galnovex.Mobile.Navigation;
using Galnovex.Mobile.Shared.Localization;
using Galnovex.Mobile.Shared.ViewModels;
using Galnovex.Mobile.Shared.Voice;
using Microsoft.Maui.Controls;

namespace Galnovex.Mobile.Views;

[QueryProperty(nameof(DebtIdText), "debtId")]
public partial class MobileDebtFormPage : ContentPage
{
    private readonly MobileDebtFormViewModel _viewModel;

    /// <summary>
    /// Raw query text, empty by default, so the page edits nothing unless a positive id arrives.
    /// </summary>
    public string DebtIdText { get; set; } = "";

    public MobileDebtFormPage(MobileDebtFormViewModel viewModel)
    {
        InitializeComponent();
        // InitializeComponent runs first so the named controls this callback writes to already
        // exist.
        MauiUiLocalizer.Bind(this, ApplyLocalizedStrings);
        _viewModel = viewModel;
        BindingContext = _viewModel;
        MobileVoiceToolbar.Attach(this);
    }

    /// <summary>
    /// Captions of the field controls are assigned directly, while labels, placeholders and the
    /// button go through MauiUiLocalizer helpers.
    /// </summary>
    private void ApplyLocalizedStrings()
    {
        MauiUiLocalizer.SetText(SectionEyebrowLabel, FormUiStrings.MobileRegisterDebt);
        MauiUiLocalizer.SetText(LeadLabel, FormUiStrings.MobileDebtLead);
        CreditorField.Text = FormUiStrings.Creditor;
        MauiUiLocalizer.SetPlaceholder(CreditorEntry, FormUiStrings.CreditorNamePlaceholder);
        PrincipalAmountField.Text = FormUiStrings.PrincipalAmount;
        MauiUiLocalizer.SetPlaceholder(PrincipalEntry, FormUiStrings.ZeroPlaceholder);
        CurrencyField.Text = FormUiStrings.Currency;
        RemainingBalanceField.Text = FormUiStrings.RemainingBalance;
        MauiUiLocalizer.SetPlaceholder(RemainingEntry, FormUiStrings.ZeroPlaceholder);
        InstallmentCountField.Text = FormUiStrings.InstallmentCount;
        MauiUiLocalizer.SetPlaceholder(InstallmentsEntry, FormUiStrings.OptionalPlaceholder);
        InstallmentValueField.Text = FormUiStrings.InstallmentValue;
        MauiUiLocalizer.SetPlaceholder(InstallmentEntry, FormUiStrings.OptionalPlaceholder);
        AnnualInterestField.Text = FormUiStrings.AnnualInterest;
        StartField.Text = FormUiStrings.Start;
        NextInstallmentField.Text = FormUiStrings.NextInstallment;
        DebtEndField.Text = FormUiStrings.DebtEnd;
        StatusField.Text = CommonUiStrings.Status;
        PriorityField.Text = FormUiStrings.Priority;
        DebtTypeField.Text = FormUiStrings.DebtType;
        MauiUiLocalizer.SetText(DebtTypeHint, FormUiStrings.MobileDebtTypeHint);
        PaymentFundField.Text = FormUiStrings.PaymentFund;
        MauiUiLocalizer.SetText(PaymentFundHint, FormUiStrings.MobilePaymentFundHint);
        PaidToDateField.Text = FormUiStrings.PaidToDate;
        NotesField.Text = CommonUiStrings.Notes;
        MauiUiLocalizer.SetText(SaveDebtButton, FormUiStrings.SaveDebt);
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // "12" sets EditingId to 12, while "", "abc", "0" or "-3" leave EditingId as the view
        // model already holds it.
        if (long.TryParse(DebtIdText, out var id) && id > 0)
            _viewModel.EditingId = id;
        await _viewModel.LoadCommand.ExecuteAsync(null);
        // Runs after loading so voice-captured values land on top of the loaded data instead of
        // being replaced by it.
        VoiceFormPrefillSession.TryApplyTo(_viewModel);
    }
}
