/*
 * Backs an income form that fills its pickers from module lists, can preload an existing income
 * for editing or copying, and writes the result to the financial engine. LoadAsync fills Sources,
 * Methods, Origins and VaultAllocations and sets _incomeId. That id decides whether SaveAsync
 * updates or registers. SaveAsync checks the amount, the description length and the source, builds
 * an IncomeWriteData, saves it and then recalculates the engine for the resolved user. After the
 * first register the new id is kept, so later saves update that same income.
 */
using System.Globalization;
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
/// The rest of the income form: catalogs, load of an existing income (edit or duplicate) and save.
/// No save use case exists for incomes, so saving goes to the engine as the voice saver does.
/// </summary>
public sealed partial class MobileIncomeFormViewModel
{
    private readonly LoadModuleList _loadModuleList;
    private readonly LoadMoneyVaultsBoard _loadVaults;
    private readonly IFinancialEngine _engine;
    private readonly ILedgerUserId _ledgerUserId;
    /// <summary>
    /// Null means the next save registers a new income. LoadAsync sets it from a positive edit id,
    /// and SaveAsync stores the id a register returns.
    /// </summary>
    private long? _incomeId;

    [ObservableProperty] private string pageTitle = FormUiStrings.NewIncome;
    [ObservableProperty] private DateTime receivedAt = DateTime.Today;
    [ObservableProperty] private IReadOnlyList<MobilePickerItem> sources = [];
    [ObservableProperty] private MobilePickerItem? selectedSource;
    [ObservableProperty] private MobilePickerItem? selectedCurrency;
    [ObservableProperty] private IReadOnlyList<MobilePickerItem> methods = [];
    [ObservableProperty] private MobilePickerItem? selectedMethod;
    [ObservableProperty] private IReadOnlyList<MobilePickerItem> origins = [];
    [ObservableProperty] private MobilePickerItem? selectedOrigin;
    [ObservableProperty] private MobilePickerItem? selectedFrequency;
    [ObservableProperty] private bool isRecurring;
    [ObservableProperty] private bool reserveInVaults;
    [ObservableProperty] private IReadOnlyList<MobileVaultAllocationItem> vaultAllocations = [];
    [ObservableProperty] private string vaultTotalLabel = "0%";
    [ObservableProperty] private bool isSaving;
    [ObservableProperty] private string? successMessage;

    public MobileIncomeFormViewModel(
        LoadModuleList loadModuleList,
        LoadMoneyVaultsBoard loadVaults,
        IFinancialEngine engine,
        ILedgerUserId ledgerUserId)
    {
        _loadModuleList = loadModuleList;
        _loadVaults = loadVaults;
        _engine = engine;
        _ledgerUserId = ledgerUserId;
        // Defaults before any load are the first currency, the third recurrence frequency and the
        // destination whose key is "none".
        SelectedCurrency = Currencies[0];
        SelectedFrequency = Frequencies[2];
        MobileFormHelpers.Select(DestinationChoices, "none");
    }

    public IReadOnlyList<MobilePickerItem> Currencies => MobileFormCatalog.CurrenciesIncome;
    public IReadOnlyList<MobilePickerItem> Frequencies => MobileFormCatalog.RecurrenceFrequencies;
    public IReadOnlyList<MobileVisualChoice> DestinationChoices { get; } = MobileFormCatalog.CreateIncomeDestinations();
    /// <summary>The description limit the form's editor and counter show.</summary>
    public const int MaxDescriptionLength = 200;

    public int DescriptionLength => Description?.Length ?? 0;

    /// <summary>
    /// Raised again on every amount or currency change. An unparseable amount shows "—", and with
    /// no currency chosen the amount is formatted as COP.
    /// </summary>
    public string PreviewLabel => MobileMoneyFormatter.TryParseAmount(AmountText, out var amount)
        ? MobileMoneyFormatter.Format(amount, SelectedCurrency?.Subtitle ?? "COP")
        : "—";

    partial void OnAmountTextChanged(string value) => OnPropertyChanged(nameof(PreviewLabel));
    partial void OnSelectedCurrencyChanged(MobilePickerItem? value) => OnPropertyChanged(nameof(PreviewLabel));
    partial void OnDescriptionChanged(string value) => OnPropertyChanged(nameof(DescriptionLength));

    [RelayCommand]
    private void SetToday() => ReceivedAt = DateTime.Today;

    [RelayCommand]
    private void SelectDestination(MobileVisualChoice? choice) => MobileFormHelpers.Select(DestinationChoices, choice?.Key);

    /// <summary>Loads the catalogs, then the income to edit (incomeId) or to copy (duplicateFrom).</summary>
    public async Task LoadAsync(long? incomeId, long? duplicateFrom, CancellationToken ct = default)
    {
        // An id of zero or less counts as no edit, so the form opens as a new income.
        _incomeId = incomeId is > 0 ? incomeId : null;
        await RunAsync(async () =>
        {
            // Maps a module list row to a picker item, using the row's primary text as the name.
            static MobilePickerItem Row(Galnovex.Application.ReadModels.ModuleListRow r) => new() { Id = r.Id, Name = r.Primary };
            Sources = (await _loadModuleList.ExecuteAsync("income-sources-open", ct)).Rows.Select(Row).ToList();
            // The none entries are put first, so index 0 always exists in Methods and Origins; the
            // defaults and the fallbacks further down rely on that.
            Methods = [MobileFormCatalog.NoneMethod, .. (await _loadModuleList.ExecuteAsync("payment-methods-open", ct)).Rows.Select(Row)];
            Origins = [MobileFormCatalog.NoneOrigin, .. (await _loadModuleList.ExecuteAsync("financial-origins", ct)).Rows.Select(Row)];
            // ??= keeps a choice the user already made if LoadAsync runs again.
            SelectedSource ??= Sources.FirstOrDefault();
            SelectedMethod ??= Methods[0];
            SelectedOrigin ??= Origins[0];

            IncomeWriteData? income = null;
            // The edit id wins over duplicateFrom. A duplicate loads the data but leaves _incomeId
            // null, so saving creates a new income.
            if ((_incomeId ?? duplicateFrom) is { } id)
            {
                income = await _loadModuleList.ExecuteIncomeFormAsync(id, ct);
                // A missing income only sets the error. Vaults still load and the form stays a new
                // income.
                if (income is null)
                    ErrorMessage = GalnovexLocale.T("incomeForm.notFound", "No se encontró el ingreso.");
            }

            var reserved = income?.VaultPercentages ?? new Dictionary<long, decimal>();
            var vaults = await _loadVaults.ExecuteAsync(cancellationToken: ct);
            VaultAllocations = vaults.Vaults.Where(v => !v.IsArchived).Select(v =>
            {
                // Stored reservations, when any exist, replace the vault defaults. Vaults A
                // (automatic 10) and B (automatic 5) with stored {A: 20} give A 20 and B 0; with
                // nothing stored they give 10 and 5. Archived vaults are left out.
                var pct = reserved.Count > 0 ? reserved.GetValueOrDefault(v.Id) : v.AutomaticPercentage ?? 0m;
                return new MobileVaultAllocationItem
                {
                    VaultId = v.Id,
                    Name = v.Name,
                    DefaultPercentage = v.AutomaticPercentage ?? 0m,
                    Percentage = pct,
                    PercentageText = MobileFormHelpers.Amount(pct),
                };
            }).ToList();
            // Sums the shown percentages, so 20 and 0 give the amount text of 20 followed by "%".
            VaultTotalLabel = MobileFormHelpers.Amount(VaultAllocations.Sum(v => v.Percentage)) + "%";
            if (income is null)
                return;

            // _incomeId can only be null here when copying.
            PageTitle = _incomeId is null ? FormUiStrings.DuplicateIncome : FormUiStrings.EditIncome;
            AmountText = MobileFormHelpers.Amount(income.Amount);
            Description = income.Description;
            SelectedCurrency = MobileFormHelpers.Find(Currencies, income.Currency);
            // If the saved source is not in the open list, the current selection stays. Method and
            // origin fall back to their none entries instead.
            SelectedSource = Sources.FirstOrDefault(s => s.Id == income.IncomeSourceId) ?? SelectedSource;
            SelectedMethod = Methods.FirstOrDefault(m => m.Id == income.PaymentMethodId) ?? Methods[0];
            SelectedOrigin = Origins.FirstOrDefault(o => o.Id == income.FinancialOriginId) ?? Origins[0];
            IsRecurring = income.IsRecurring;
            // The reservation switch starts on only when the income had stored percentages.
            ReserveInVaults = reserved.Count > 0;
            ReceivedAt = income.ReceivedAt.ToDateTime(TimeOnly.MinValue);
        });
    }

    [RelayCommand]
    private async Task SaveAsync()
    {
        ErrorMessage = null;
        SuccessMessage = null;
        // The amount must parse and be above zero. Each failed check returns before anything is
        // written.
        if (!MobileMoneyFormatter.TryParseAmount(AmountText, out var amount) || amount <= 0)
        {
            ErrorMessage = GalnovexLocale.T("incomeForm.amountRequired", "Indica un monto mayor a cero.");
            return;
        }

        // The length is counted before trimming, so surrounding spaces count toward the limit.
        if ((Description ?? "").Length > MaxDescriptionLength)
        {
            ErrorMessage = GalnovexLocale.T("incomeForm.descriptionTooLong", "La descripción no puede superar 200 caracteres.");
            return;
        }

        if (SelectedSource is null)
        {
            // The message tells an empty source catalog apart from a source that was not picked.
            ErrorMessage = Sources.Count == 0
                ? GalnovexLocale.T("incomeForm.noSources", "No hay fuentes de ingreso configuradas. Créalas en Más → Fuentes de ingreso.")
                : GalnovexLocale.T("incomeForm.sourceRequired", "Selecciona una fuente de ingreso.");
            return;
        }

        // The callback given to RunAsync sets IsSaving for the run.
        await RunAsync(async () =>
        {
            // Percentages are read from the editable text, not from Percentage, and only values
            // above zero are sent. Texts "15" and "0" give {first vault: 15}. With reservation
            // off, null is sent.
            var vaults = ReserveInVaults
                ? VaultAllocations.ToDictionary(v => v.VaultId, v => MobileFormHelpers.ParseAmount(v.PercentageText))
                    .Where(p => p.Value > 0).ToDictionary(p => p.Key, p => p.Value)
                : null;
            // A method or origin whose Id is not above zero is sent as null. The description is
            // trimmed and the currency falls back to COP.
            var data = new IncomeWriteData(
                amount,
                (Description ?? "").Trim(),
                DateOnly.FromDateTime(ReceivedAt),
                SelectedSource.Id,
                SelectedCurrency?.Subtitle ?? "COP",
                IsRecurring,
                SelectedMethod is { Id: > 0 } method ? method.Id : null,
                SelectedOrigin is { Id: > 0 } origin ? origin.Id : null,
                vaults);
            var userId = await _ledgerUserId.ResolveAsync();
            // Register returns the new id, which is kept so the next save updates it instead of
            // adding a second income.
            if (_incomeId is { } id)
                await _engine.UpdateIncomeAsync(id, data);
            else
                _incomeId = await _engine.RegisterIncomeAsync(userId, data);
            // Recalculation follows every save, whether update or register.
            await _engine.RecalculateAsync(userId);
            // After any save the form edits the stored income, so the title switches to edit.
            PageTitle = FormUiStrings.EditIncome;
            SuccessMessage = GalnovexLocale.T("incomeForm.saved", "Ingreso guardado.");
        }, b => IsSaving = b);
    }
}
