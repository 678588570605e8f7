/*
 * Holds the debt form's pickers, dates, loading and saving. LoadAsync builds the funding-origin
 * picker from non-archived funds behind a leading "none" entry, and fills empty pickers with
 * defaults. When EditingId is positive, it also copies the matching row of the "debts" list into
 * the form. SaveAsync checks the creditor, parses amounts and the rate, builds DebtWriteData, then
 * updates or registers through the engine and recalculates for the resolved user. A newly
 * registered id is stored in EditingId, so later saves update that debt.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Galnovex.Application.Abstractions;
using Galnovex.Application.Localization;
using Galnovex.Application.Localization.UiStrings;
using Galnovex.Application.UseCases;
using Galnovex.Domain.Finance;
using Galnovex.Mobile.Shared.Formatting;
using Galnovex.Mobile.Shared.Models;

namespace Galnovex.Mobile.Shared.ViewModels;

/// <summary>
/// The rest of the debt form: pickers, dates, load of an existing debt (from the "debts" list) and
/// save. No save use case exists for debts, so saving goes to the engine as the voice saver does.
/// </summary>
public sealed partial class MobileDebtFormViewModel
{
    private readonly LoadModuleList _loadModuleList;
    private readonly IFinancialEngine _engine;
    private readonly ILedgerUserId _ledgerUserId;

    /// <summary>
    /// Zero or less means a new debt. A positive value makes LoadAsync fill the form and SaveAsync
    /// update instead of register.
    /// </summary>
    [ObservableProperty] private long editingId;
    [ObservableProperty] private string pageTitle = GalnovexLocale.T("mobile.debtForm.newTitle", "Nueva deuda");
    [ObservableProperty] private string installmentsText = "";
    [ObservableProperty] private string installmentText = "";
    [ObservableProperty] private string interestText = "";
    [ObservableProperty] private string paidText = "";
    /// <summary>
    /// The defaults are start today, next payment in one month and due in one year. LoadAsync
    /// replaces each date only when the debt has it.
    /// </summary>
    [ObservableProperty] private DateTime startDate = DateTime.Today;
    [ObservableProperty] private DateTime nextDate = DateTime.Today.AddMonths(1);
    [ObservableProperty] private DateTime dueDate = DateTime.Today.AddYears(1);
    [ObservableProperty] private MobilePickerItem? selectedCurrency;
    [ObservableProperty] private MobilePickerItem? selectedStatus;
    [ObservableProperty] private MobilePickerItem? selectedPriority;
    [ObservableProperty] private MobilePickerItem? selectedDebtType;
    [ObservableProperty] private MobilePickerItem? selectedOrigin;
    [ObservableProperty] private IReadOnlyList<MobilePickerItem> origins = [];
    [ObservableProperty] private bool isSaving;
    [ObservableProperty] private string? successMessage;

    public IReadOnlyList<MobilePickerItem> Currencies => MobileFormCatalog.CurrenciesIncome;
    public IReadOnlyList<MobilePickerItem> Statuses => MobileFormCatalog.DebtStatuses;
    public IReadOnlyList<MobilePickerItem> Priorities => MobileFormCatalog.DebtPriorities;

    public IReadOnlyList<MobilePickerItem> DebtTypes { get; } =
    [
        new() { Id = 1, Name = MobileViewModelUiStrings.DebtTypeConsumption },
        new() { Id = 2, Name = MobileViewModelUiStrings.DebtTypeMortgage },
        new() { Id = 3, Name = MobileViewModelUiStrings.DebtTypeVehicle },
        new() { Id = 4, Name = MobileViewModelUiStrings.DebtTypeEducation },
        new() { Id = 5, Name = MobileViewModelUiStrings.DebtTypeBusiness },
        new() { Id = 6, Name = MobileViewModelUiStrings.DebtTypeOther },
    ];

    public MobileDebtFormViewModel(LoadModuleList loadModuleList, IFinancialEngine engine, ILedgerUserId ledgerUserId)
    {
        _loadModuleList = loadModuleList;
        _engine = engine;
        _ledgerUserId = ledgerUserId;
    }

    [RelayCommand]
    private Task LoadAsync(CancellationToken ct) => RunAsync(async () =>
    {
        SuccessMessage = null;
        var funds = await _loadModuleList.ExecuteAsync("funds", ct);
        // The "none" entry stays first and archived funds are dropped, so an archived fund cannot
        // be chosen as the origin.
        Origins = [MobileFormCatalog.NoneFunding, .. funds.CapitalFundCards.Where(f => !f.IsArchived).Select(f => new MobilePickerItem { Id = f.Id, Name = f.Name })];
        // Keeps the current origin across reloads when its id is still offered, and otherwise
        // selects the "none" entry at index 0.
        SelectedOrigin = Origins.FirstOrDefault(o => o.Id == SelectedOrigin?.Id) ?? Origins[0];
        // ??= fills a picker only when it is empty, so a reload does not reset choices the user
        // has made. Priority defaults to the second catalog entry.
        SelectedCurrency ??= Currencies[0];
        SelectedStatus ??= Statuses[0];
        SelectedPriority ??= Priorities[1];
        // For a new debt the form stops here, holding only defaults.
        if (EditingId <= 0)
            return;
        PageTitle = GalnovexLocale.T("mobile.debtForm.editTitle", "Editar deuda");
        // The whole "debts" list is fetched and searched by id. An id that is not found throws
        // DebtNotFound.
        var debt = (await _loadModuleList.ExecuteAsync("debts", ct)).DebtRows.FirstOrDefault(d => d.Id == EditingId)
            ?? throw new InvalidOperationException(MobileViewModelUiStrings.DebtNotFound);
        Creditor = debt.Acreedor;
        // Amounts are written in es-CO format with up to two decimals, so 1500.5 becomes "1500,5".
        PrincipalText = debt.Principal.ToString("0.##", Es);
        RemainingText = debt.Remaining.ToString("0.##", Es);
        PaidText = debt.Paid.ToString("0.##", Es);
        InterestText = debt.InterestRate.ToString("0.##", Es);
        // A null installments total leaves its field blank, and so does a next amount of zero or
        // less.
        InstallmentsText = debt.InstallmentsTotal?.ToString() ?? "";
        InstallmentText = debt.NextAmount > 0 ? debt.NextAmount.ToString("0.##", Es) : "";
        Notes = debt.Notes;
        // DateOnly values become midnight DateTimes for the date pickers. A null date keeps the
        // current value.
        if (debt.NextPaymentDate is { } next)
            NextDate = next.ToDateTime(TimeOnly.MinValue);
        if (debt.StartDate is { } start)
            StartDate = start.ToDateTime(TimeOnly.MinValue);
        if (debt.DueDate is { } due)
            DueDate = due.ToDateTime(TimeOnly.MinValue);
        SelectedCurrency = Currencies.FirstOrDefault(c => c.Name == debt.Currency) ?? SelectedCurrency;
        // Status and priority are matched on Subtitle, which holds the stored key. Unmatched
        // values keep the current picks.
        SelectedStatus = Statuses.FirstOrDefault(s => s.Subtitle == debt.EstadoKey) ?? SelectedStatus;
        SelectedPriority = Priorities.FirstOrDefault(p => p.Subtitle == debt.Priority) ?? SelectedPriority;
        SelectedOrigin = Origins.FirstOrDefault(o => o.Id == debt.CapitalFundId) ?? SelectedOrigin;
    });

    [RelayCommand]
    private Task SaveAsync(CancellationToken ct) => RunAsync(async () =>
    {
        SuccessMessage = null;
        if (string.IsNullOrWhiteSpace(Creditor))
            throw new InvalidOperationException(MobileViewModelUiStrings.CreditorRequired);
        var principal = Amount(PrincipalText);
        // A blank remaining amount saves the principal, so principal 1000000 with an empty
        // remaining saves 1000000. Installments must parse as a positive integer, or null is sent.
        // Status and priority send the picker key, falling back to "active" and "medium". An
        // origin with id 0 or less is sent as no fund.
        var data = new DebtWriteData(
            Creditor.Trim(),
            principal,
            RemainingText.Trim().Length == 0 ? principal : Amount(RemainingText),
            Amount(PaidText),
            Amount(InstallmentText),
            int.TryParse(InstallmentsText, out var n) && n > 0 ? n : null,
            Rate(InterestText),
            SelectedCurrency?.Name ?? "COP",
            SelectedStatus?.Subtitle ?? "active",
            SelectedPriority?.Subtitle ?? "medium",
            DateOnly.FromDateTime(StartDate),
            DateOnly.FromDateTime(NextDate),
            DateOnly.FromDateTime(DueDate),
            string.IsNullOrWhiteSpace(Notes) ? null : Notes.Trim(),
            SelectedOrigin is { Id: > 0 } fund ? fund.Id : null);
        // The user id is needed for registering and for the recalculation. An update passes only
        // EditingId and the data.
        var userId = await _ledgerUserId.ResolveAsync(ct);
        var isEdit = EditingId > 0;
        if (isEdit)
            await _engine.UpdateDebtAsync(EditingId, data, ct);
        else
            EditingId = await _engine.RegisterDebtAsync(userId, data, ct);
        // The recalculation runs after both an update and a registration.
        await _engine.RecalculateAsync(userId, ct);
        SuccessMessage = isEdit ? MobileViewModelUiStrings.DebtUpdated : MobileViewModelUiStrings.DebtRegistered;
    }, b => IsSaving = b);

    /// <summary>A percentage ("24,5" or "24.5"); blank is zero. Not an amount: no word or thousands reading.</summary>
    private static decimal Rate(string text)
    {
        if (string.IsNullOrWhiteSpace(text))
            return 0m;
        // Dots are turned into commas before parsing with es-CO, so "24.5" and "24,5" both read as
        // 24.5. A negative or unreadable rate throws the same message as amounts do.
        if (!decimal.TryParse(text.Trim().Replace('.', ','), System.Globalization.NumberStyles.Number, Es, out var value) || value < 0)
            throw new InvalidOperationException(MobileViewModelUiStrings.AmountsNonNegative);
        return value;
    }

    /// <summary>
    /// The es-CO culture is shared for writing loaded amounts and for parsing rates.
    /// </summary>
    private static readonly System.Globalization.CultureInfo Es = System.Globalization.CultureInfo.GetCultureInfo("es-CO");

    /// <summary>Blank is zero; anything else must be a non-negative amount.</summary>
    private static decimal Amount(string text)
    {
        if (string.IsNullOrWhiteSpace(text))
            return 0m;
        // Non-blank text goes through the shared money parser, and negative or unreadable input
        // throws AmountsNonNegative.
        if (!MobileMoneyFormatter.TryParseAmount(text, out var value) || value < 0)
            throw new InvalidOperationException(MobileViewModelUiStrings.AmountsNonNegative);
        return value;
    }
}
