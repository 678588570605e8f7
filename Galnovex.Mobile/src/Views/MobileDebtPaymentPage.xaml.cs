/*
 * Hosts the debt payment form. Navigation puts the "debtId" query value into DebtIdText, and each
 * time the page appears that text is parsed and handed to the view model before its load command
 * runs. Labels, title and placeholder text come from ApplyLocalizedStrings, which is registered
 * with the localizer binder.
 */
using Galnovex.Application.Localization.UiStrings;
using Galnovex.Mobile.Shared.Localization;
using Galnovex.Mobile.Navigation;
using Galnovex.Mobile.Shared.ViewModels;

namespace Galnovex.Mobile.Views;

[QueryProperty(nameof(DebtIdText), "debtId")]
public partial class MobileDebtPaymentPage : ContentPage
{
    private readonly MobileDebtPaymentViewModel _viewModel;

    public string DebtIdText { get; set; } = "";

    public MobileDebtPaymentPage(MobileDebtPaymentViewModel viewModel)
    {
        InitializeComponent();
        MauiUiLocalizer.Bind(this, ApplyLocalizedStrings);
        _viewModel = viewModel;
        BindingContext = _viewModel;
        MobileVoiceToolbar.Attach(this);
    }

    private void ApplyLocalizedStrings()
    {
        MauiUiLocalizer.SetTitle(this, MobileModuleUiStrings.PayDebtTitle);
        MauiUiLocalizer.SetText(SectionEyebrowLabel, MobileModuleUiStrings.DebtPaymentEyebrow);
        AmountField.Text = MobileModuleUiStrings.PaymentAmount;
        PaymentDateField.Text = MobileModuleUiStrings.PaymentDate;
        NotesField.Text = CommonUiStrings.Notes;
        MauiUiLocalizer.SetPlaceholder(NotesEntry, CommonUiStrings.Optional);
        MauiUiLocalizer.SetText(SavePaymentButton, MobileModuleUiStrings.RecordPayment);
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // If the text is empty or not a whole number, DebtId keeps whatever value it already had,
        // and loading still runs.
        if (long.TryParse(DebtIdText, out var debtId))
            _viewModel.DebtId = debtId;

        await _viewModel.LoadCommand.ExecuteAsync(null);
    }
}
