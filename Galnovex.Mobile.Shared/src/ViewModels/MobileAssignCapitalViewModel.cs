/*
 * Splits a pending utility across capital funds in a three-step wizard. LoadAsync picks the
 * utility, computes the effective pending amount and creates one item per active fund template.
 * Each item calls Recalculate whenever its selection or percentage changes, and that refreshes the
 * total and preview labels. NextStep checks each step with DistributionPercentageRules.
 * ConfirmWithOptionalAdjustmentAsync checks the total again before sending the selected funds to
 * AssignCapital.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Galnovex.Application.Abstractions;
using Galnovex.Application.Localization;
using Galnovex.Application.UseCases;
using Galnovex.Domain.Finance;
using Galnovex.Mobile.Shared.Formatting;

namespace Galnovex.Mobile.Shared.ViewModels;

/// <summary>Outcome of confirming a capital assignment.</summary>
public enum CapitalAssignmentConfirmResult
{
    Saved,
    /// <summary>
    /// Rejected before any save was attempted.
    /// </summary>
    Invalid,
    /// <summary>
    /// The save was attempted and threw; the exception message is in ErrorMessage.
    /// </summary>
    Failed,
}

/// <summary>One fund row of the assignment wizard; the percentage is of the effective pending amount.</summary>
public sealed partial class MobileAssignCapitalFundItem : ObservableObject
{
    /// <summary>
    /// The parent's callback, run on every selection or percentage change so the parent totals stay
    /// current.
    /// </summary>
    private readonly Action _changed;

    public MobileAssignCapitalFundItem(Action changed) => _changed = changed;

    public long Id { get; init; }
    public required string Name { get; init; }
    public decimal DefaultPercentage { get; init; }
    /// <summary>
    /// Set from the effective pending amount when the item is created; it is the base for
    /// AssignedAmount.
    /// </summary>
    public decimal Pending { get; set; }

    [ObservableProperty] private bool isSelected;
    [ObservableProperty] private bool isExpanded;
    [ObservableProperty] private double assignedPercentage;

    /// <summary>
    /// Rounded to cents with Math.Round's default to-even rule; for example, 333.33 at 33.33 %
    /// gives 111.0988…, which rounds to 111.10.
    /// </summary>
    public decimal AssignedAmount => Math.Round(Pending * (decimal)AssignedPercentage / 100m, 2);

    partial void OnIsSelectedChanged(bool value) => _changed();

    /// <summary>
    /// AssignedAmount is computed, so its change is raised by hand before the parent recalculates.
    /// </summary>
    partial void OnAssignedPercentageChanged(double value)
    {
        OnPropertyChanged(nameof(AssignedAmount));
        _changed();
    }

    [RelayCommand]
    private void ToggleExpand() => IsExpanded = !IsExpanded;
}

/// <summary>Three-step split of a pending utility across capital funds, saved through AssignCapital.</summary>
public sealed partial class MobileAssignCapitalViewModel : MobileViewModelBase
{
    private readonly LoadModuleList _loadModuleList;
    private readonly AssignCapital _assignCapital;
    private readonly ILedgerUserId _ledgerUserId;
    /// <summary>
    /// Null until SetContextAsync sets it or LoadAsync picks a utility; once set, reloads keep the
    /// same utility.
    /// </summary>
    private long? _utilityId;
    /// <summary>
    /// The base for the remaining-capital label in Recalculate.
    /// </summary>
    private decimal _effectivePending;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowStep1), nameof(ShowStep2), nameof(ShowStep3))]
    private int step = 1;

    [ObservableProperty] private IReadOnlyList<MobileAssignCapitalFundItem> funds = [];
    [ObservableProperty] private string originLabel = "";
    [ObservableProperty] private string businessUnit = "";
    [ObservableProperty] private string dateLabel = "";
    [ObservableProperty] private string effectivePendingLabel = "$0";
    [ObservableProperty] private string availableCapitalLabel = "$0";
    /// <summary>Shows the page's warning that free capital covers only part of the pending utility.</summary>
    [ObservableProperty] private bool liquidityWarning;
    [ObservableProperty] private string allocationTotalLabel = "0 %";
    [ObservableProperty] private string previewAssignedLabel = "$0";
    [ObservableProperty] private string capitalRemainingLabel = "$0";
    [ObservableProperty] private string distributionDetail = "";
    [ObservableProperty] private bool isSaving;
    [ObservableProperty] private string? successMessage;

    public MobileAssignCapitalViewModel(LoadModuleList loadModuleList, AssignCapital assignCapital, ILedgerUserId ledgerUserId)
    {
        _loadModuleList = loadModuleList;
        _assignCapital = assignCapital;
        _ledgerUserId = ledgerUserId;
    }

    public bool ShowStep1 => Step == 1;
    public bool ShowStep2 => Step == 2;
    public bool ShowStep3 => Step == 3;

    /// <summary>
    /// Only selected funds count, so a deselected fund's percentage is left out of the total.
    /// </summary>
    private decimal Total => DistributionPercentageRules.RoundTotal(Funds.Where(f => f.IsSelected).Select(f => (decimal)f.AssignedPercentage));

    /// <summary>Sets the utility to assign and loads it; without a call the first pending utility is used.</summary>
    [RelayCommand]
    private Task SetContextAsync(long utilityId)
    {
        // The load runs without a cancellation token.
        _utilityId = utilityId;
        return LoadAsync(CancellationToken.None);
    }

    [RelayCommand]
    private async Task LoadAsync(CancellationToken ct)
    {
        await RunAsync(async () =>
        {
            var m = await _loadModuleList.ExecuteAsync("capital", ct);
            // The requested id is used even when that utility cannot be assigned. With no id, or
            // an id not found, the first assignable utility is used.
            var utility = m.CapitalUtilities.FirstOrDefault(u => u.Id == _utilityId)
                ?? m.CapitalUtilities.FirstOrDefault(u => u.CanAssign);
            if (utility is null)
            {
                // With nothing to assign, the fund list is emptied and the error message is shown.
                ErrorMessage = GalnovexLocale.T("mobile.assign.noPending", "No hay utilidades pendientes por asignar.");
                Funds = [];
                return;
            }

            _utilityId = utility.Id;
            // The effective amount, available capital and liquidity warning all come from
            // DistributableFor, based on the utility's pending amount and the free capital.
            var amount = DistributableFor.Compute(utility.Pending, m.AvailableCapitalAmount);
            _effectivePending = amount.Effective;
            OriginLabel = utility.Origin;
            BusinessUnit = utility.BusinessUnit;
            DateLabel = utility.DateLabel;
            EffectivePendingLabel = MobileMoneyFormatter.Format(amount.Effective);
            AvailableCapitalLabel = MobileMoneyFormatter.Format(amount.AvailableCapital);
            LiquidityWarning = amount.Warning;
            // Only active templates become items. Every item starts unselected at 0 % and shares
            // the same effective Pending value.
            Funds = m.CapitalFundTemplates.Where(f => f.IsActive).Select(f => new MobileAssignCapitalFundItem(Recalculate)
            {
                Id = f.Id,
                Name = f.Name,
                DefaultPercentage = f.DefaultPercentage,
                Pending = amount.Effective,
            }).ToList();
            // Each load restarts the wizard at step 1 and refreshes the labels.
            Step = 1;
            Recalculate();
        });
    }

    [RelayCommand]
    private void NextStep()
    {
        ErrorMessage = null;
        if (Step == 1)
        {
            if (!Funds.Any(f => f.IsSelected))
            {
                ErrorMessage = GalnovexLocale.T("mobile.assign.selectFund", "Selecciona al menos un fondo.");
                return;
            }

            // Moving from step 1 gives each selected fund with no percentage its template default;
            // each assignment triggers a recalculation.
            foreach (var fund in Funds.Where(f => f.IsSelected && f.AssignedPercentage <= 0))
                fund.AssignedPercentage = (double)fund.DefaultPercentage;
        }
        else if (Step == 2 && Refusal(Total) is { } refusal)
        {
            ErrorMessage = refusal;
            return;
        }

        // The step is capped at 3, so NextStep on the last step keeps it there.
        Step = Math.Min(3, Step + 1);
    }

    [RelayCommand]
    private void PreviousStep() => Step = Math.Max(1, Step - 1);

    [RelayCommand]
    private void SplitEqually()
    {
        var selected = Funds.Where(f => f.IsSelected).ToList();
        // Zeroing first makes every selected fund part of the even split. Funds missing from the
        // result are set to 0.
        foreach (var fund in selected)
            fund.AssignedPercentage = 0;
        var split = DistributionPercentageRules.SplitRemainingEqually(new Dictionary<long, decimal>(), selected.Select(f => f.Id));
        foreach (var fund in selected)
            fund.AssignedPercentage = (double)(split.TryGetValue(fund.Id, out var p) ? p : 0m);
    }

    /// <summary>Saves the split; a total above 100 % or of zero is rejected without saving.</summary>
    public async Task<CapitalAssignmentConfirmResult> ConfirmWithOptionalAdjustmentAsync()
    {
        ErrorMessage = null;
        SuccessMessage = null;
        var total = Total;
        // With no utility chosen, the "no pending" message is the refusal; otherwise the total is
        // checked.
        var refusal = _utilityId is null
            ? GalnovexLocale.T("mobile.assign.noPending", "No hay utilidades pendientes por asignar.")
            : Refusal(total);
        // The pattern also binds utilityId as a non-null value for the save.
        if (refusal is not null || _utilityId is not { } utilityId)
        {
            ErrorMessage = refusal;
            return CapitalAssignmentConfirmResult.Invalid;
        }

        IsSaving = true;
        try
        {
            // Zero-percent funds are dropped, and each percentage is rounded to two places, so
            // 33.333 is sent as 33.33.
            var allocations = Funds.Where(f => f.IsSelected && f.AssignedPercentage > 0)
                .Select(f => new FundAllocation(f.Id, Math.Round((decimal)f.AssignedPercentage, 2), null))
                .ToList();
            var userId = await _ledgerUserId.ResolveAsync();
            await _assignCapital.ExecuteAsync(utilityId, allocations, null, userId);
            SuccessMessage = GalnovexLocale.T("mobile.assign.saved", "Capital asignado.");
            return CapitalAssignmentConfirmResult.Saved;
        }
        catch (Exception ex)
        {
            // Any exception becomes the shown error and a Failed result.
            ErrorMessage = ex.Message;
            return CapitalAssignmentConfirmResult.Failed;
        }
        finally
        {
            // Runs on every path, so the saving indicator is always cleared.
            IsSaving = false;
        }
    }

    /// <summary>The assignment rule's message for a total it refuses (over 100 % or zero); null when it can be confirmed.</summary>
    private static string? Refusal(decimal total) => DistributionPercentageRules.Evaluate(total).Status switch
    {
        DistributionTotalStatus.Over => DistributionPercentageRules.GetAssignmentBlockedTooltip(),
        DistributionTotalStatus.Zero => GalnovexLocale.T("mobile.assign.zero", "Debes asignar al menos un fondo con porcentaje mayor a cero."),
        _ => null,
    };

    /// <summary>
    /// Updates the total, status detail, assigned preview and remaining labels. The remaining
    /// amount is floored at 0; for example, a pending amount of 1000 with 1200 assigned shows 0.
    /// </summary>
    private void Recalculate()
    {
        var total = Total;
        var eval = DistributionPercentageRules.Evaluate(total);
        var assigned = Funds.Where(f => f.IsSelected).Sum(f => f.AssignedAmount);
        AllocationTotalLabel = DistributionPercentageRules.FormatPercent(total);
        DistributionDetail = DistributionPercentageRules.GetDetailMessage(eval);
        PreviewAssignedLabel = MobileMoneyFormatter.Format(assigned);
        CapitalRemainingLabel = MobileMoneyFormatter.Format(Math.Max(0, _effectivePending - assigned));
    }
}
