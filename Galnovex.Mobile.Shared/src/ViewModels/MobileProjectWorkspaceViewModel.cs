/*
 * Shows one project's KPIs and payment list, and hosts a single payment form used both to add and
 * to edit. LoadAsync fetches the workspace by ProjectId and rebuilds Title, Subtitle, Kpis and
 * Payments, keeping the project currency for payment writes. BeginEditPayment copies a payment
 * into the form and records its id in _editingPaymentId. RegisterPaymentAsync then updates that
 * payment, or registers a new one when the id is 0. It resets the form through CancelEditPayment
 * and reloads, so the list and KPIs show the write.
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
/// One project's workspace: KPIs and client payments from <see cref="LoadProjectWorkspace"/>; a
/// payment is added through <see cref="RegisterProjectPayment"/> or edited through <see cref="UpdateProjectPayment"/>.
/// </summary>
public sealed partial class MobileProjectWorkspaceViewModel : MobileViewModelBase
{
    private readonly LoadProjectWorkspace _loadWorkspace;
    private readonly RegisterProjectPayment _registerPayment;
    private readonly UpdateProjectPayment _updatePayment;
    private readonly ILedgerUserId _ledgerUserId;
    /// <summary>
    /// Currency from the last load; every payment written from this form carries it, so before the
    /// first load it is "COP".
    /// </summary>
    private string _currency = "COP";
    /// <summary>
    /// Id of the payment shown in the form; 0 means the form adds a new payment.
    /// </summary>
    private long _editingPaymentId;

    [ObservableProperty] private long projectId;
    [ObservableProperty] private string title = "";
    [ObservableProperty] private string subtitle = "";
    [ObservableProperty] private IReadOnlyList<MobileBoardKpiItem> kpis = [];
    [ObservableProperty] private IReadOnlyList<MobileProjectPaymentItem> payments = [];
    [ObservableProperty] private MobilePickerItem? selectedPaymentType;
    [ObservableProperty] private string paymentConcept = "";
    [ObservableProperty] private string paymentAmountText = "";
    [ObservableProperty] private DateTime paymentDate = DateTime.Today;
    [ObservableProperty] private string paymentButtonText = MobileModuleUiStrings.RecordPayment;
    [ObservableProperty] private bool showCancelEdit;
    [ObservableProperty] private string? successMessage;

    public IReadOnlyList<MobilePickerItem> PaymentTypes { get; } =
    [
        new() { Id = 1, Name = MobileViewModelUiStrings.PaymentTypeAdvance, Subtitle = "advance" },
        new() { Id = 2, Name = MobileViewModelUiStrings.PaymentTypePartial, Subtitle = "partial" },
        new() { Id = 3, Name = MobileViewModelUiStrings.PaymentTypeFinal, Subtitle = "final" },
    ];

    public MobileProjectWorkspaceViewModel(LoadProjectWorkspace loadWorkspace, RegisterProjectPayment registerPayment, UpdateProjectPayment updatePayment, ILedgerUserId ledgerUserId)
    {
        _ledgerUserId = ledgerUserId;
        _loadWorkspace = loadWorkspace;
        _registerPayment = registerPayment;
        _updatePayment = updatePayment;
        // The second type, "partial", is preselected.
        SelectedPaymentType = PaymentTypes[1];
    }

    [RelayCommand]
    private Task LoadAsync(CancellationToken ct) => RunAsync(async () =>
    {
        var p = await _loadWorkspace.ExecuteAsync(ProjectId, ct) ?? throw new InvalidOperationException(MobileViewModelUiStrings.ProjectNotFound);
        _currency = p.Currency;
        Title = p.Name;
        // With a client it reads "<client> · <status>"; a blank client leaves just the status
        // label.
        Subtitle = string.IsNullOrWhiteSpace(p.Client) ? p.StatusLabel : $"{p.Client} · {p.StatusLabel}";
        Kpis =
        [
            new() { Label = MobileViewModelUiStrings.Contracted, Value = p.ContractedLabel },
            new() { Label = MobileViewModelUiStrings.Paid, Value = p.PaidLabel },
            new() { Label = MobileViewModelUiStrings.Pending, Value = p.PendingLabel },
            new() { Label = MobileViewModelUiStrings.Costs, Value = p.ExpensesLabel },
            new() { Label = MobileViewModelUiStrings.Utility, Value = p.UtilityLabel, Hint = p.MarginLabel },
        ];
        // Each row keeps its raw Amount, PaidAtIso and TypeKey next to the display labels so
        // BeginEditPayment can refill the form from it.
        Payments = p.Payments.Select(x => new MobileProjectPaymentItem
        {
            Id = x.Id, Concept = x.Concept, TypeLabel = x.TypeLabel, TypeKey = x.TypeKey, Amount = x.Amount,
            AmountLabel = x.AmountLabel, DateLabel = x.DateLabel, PaidAtIso = x.PaidAtIso,
            PaymentMethod = x.PaymentMethod, Reference = x.Reference, Notes = x.Notes,
        }).ToList();
    });

    [RelayCommand]
    private void BeginEditPayment(MobileProjectPaymentItem? payment)
    {
        if (payment is null)
            return;
        _editingPaymentId = payment.Id;
        PaymentConcept = payment.Concept;
        // The amount is written in es-CO style without grouping, so 1500.5 becomes "1500,5".
        PaymentAmountText = payment.Amount.ToString("0.##", System.Globalization.CultureInfo.GetCultureInfo("es-CO"));
        // A date that does not parse falls back to today.
        PaymentDate = DateTime.TryParse(payment.PaidAtIso, out var d) ? d : DateTime.Today;
        // An unknown type key keeps the type already picked.
        SelectedPaymentType = PaymentTypes.FirstOrDefault(t => t.Subtitle == payment.TypeKey) ?? SelectedPaymentType;
        PaymentButtonText = MobileViewModelUiStrings.UpdatePaymentButton;
        ShowCancelEdit = true;
    }

    [RelayCommand]
    private void CancelEditPayment()
    {
        // Zeroing the id returns the form to add mode; the selected payment type is left as it
        // was.
        _editingPaymentId = 0;
        PaymentConcept = "";
        PaymentAmountText = "";
        PaymentDate = DateTime.Today;
        PaymentButtonText = MobileModuleUiStrings.RecordPayment;
        ShowCancelEdit = false;
    }

    [RelayCommand]
    private Task RegisterPaymentAsync(CancellationToken ct) => RunAsync(async () =>
    {
        SuccessMessage = null;
        if (string.IsNullOrWhiteSpace(PaymentConcept))
            throw new InvalidOperationException(MobileViewModelUiStrings.PaymentConceptRequired);
        // Zero, negative and unparsable amounts are all rejected.
        if (!MobileMoneyFormatter.TryParseAmount(PaymentAmountText, out var amount) || amount <= 0)
            throw new InvalidOperationException(MobileViewModelUiStrings.AmountMustBePositive);
        // A missing type selection defaults to "partial"; the currency comes from the project, not
        // from the form.
        var data = new ProjectPaymentWriteData(ProjectId, SelectedPaymentType?.Subtitle ?? "partial", PaymentConcept.Trim(), amount, DateOnly.FromDateTime(PaymentDate), _currency);
        // Captured before CancelEditPayment zeroes _editingPaymentId, so the success message still
        // knows which path ran.
        var updated = _editingPaymentId > 0;
        if (updated)
            await _updatePayment.ExecuteAsync(_editingPaymentId, data, ct);
        else
            await _registerPayment.ExecuteAsync(await _ledgerUserId.ResolveAsync(ct), data, ct);
        // The form is reset and the workspace reloaded before the success message is set; an
        // exception from the write skips all three.
        CancelEditPayment();
        // This awaits the private method directly, which itself goes through RunAsync.
        await LoadAsync(ct);
        SuccessMessage = updated ? MobileViewModelUiStrings.PaymentUpdated : MobileViewModelUiStrings.PaymentRegistered;
    });
}
