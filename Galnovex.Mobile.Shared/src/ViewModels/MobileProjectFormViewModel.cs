/*
 * Backs the project create/edit form. LoadAsync first sets default status and priority picks.
 * Then, only when ProjectId is positive, it copies the stored project's fields into the bindable
 * properties, matching pickers by the key kept in each item's Subtitle. SaveAsync validates name
 * and quote, builds a ProjectWriteData from trimmed and defaulted values, and passes a null id for
 * a new project. The id it gets back is written into ProjectId, so later saves update that
 * project.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Galnovex.Application.Abstractions;
using Galnovex.Application.Localization;
using Galnovex.Application.Localization.UiStrings;
using Galnovex.Application.Projects;
using Galnovex.Application.UseCases;
using Galnovex.Domain.Finance;
using Galnovex.Mobile.Shared.Formatting;
using Galnovex.Mobile.Shared.Models;

namespace Galnovex.Mobile.Shared.ViewModels;

/// <summary>Creates or edits a project: loads it through <see cref="LoadProjectWorkspace"/>, saves through <see cref="SaveProject"/>.</summary>
public sealed partial class MobileProjectFormViewModel : MobileViewModelBase
{
    private readonly LoadProjectWorkspace _loadWorkspace;
    private readonly SaveProject _saveProject;
    private readonly ILedgerUserId _ledgerUserId;

    [ObservableProperty] private long projectId;
    [ObservableProperty] private string name = "";
    [ObservableProperty] private string client = "";
    [ObservableProperty] private string responsible = "";
    [ObservableProperty] private string quoteText = "";
    [ObservableProperty] private string currency = "COP";
    [ObservableProperty] private MobilePickerItem? selectedStatus;
    [ObservableProperty] private MobilePickerItem? selectedPriority;
    [ObservableProperty] private double progressPercent;
    [ObservableProperty] private DateTime startDate = DateTime.Today;
    [ObservableProperty] private DateTime endDate = DateTime.Today.AddMonths(1);
    [ObservableProperty] private string notes = "";
    [ObservableProperty] private string? successMessage;

    /// <summary>
    /// Ids run from 1 in option order, while Subtitle carries the status key that loading and
    /// saving compare against.
    /// </summary>
    public IReadOnlyList<MobilePickerItem> Statuses { get; } =
        ProjectOperationalStatus.Options.Select((o, i) => new MobilePickerItem { Id = i + 1, Name = o.Label, Subtitle = o.Value }).ToList();

    public IReadOnlyList<MobilePickerItem> Priorities => MobileFormCatalog.PrioritiesMedium;

    public MobileProjectFormViewModel(LoadProjectWorkspace loadWorkspace, SaveProject saveProject, ILedgerUserId ledgerUserId)
    {
        _ledgerUserId = ledgerUserId;
        _loadWorkspace = loadWorkspace;
        _saveProject = saveProject;
    }

    [RelayCommand]
    private Task LoadAsync(CancellationToken ct) => RunAsync(async () =>
    {
        SuccessMessage = null;
        // ??= keeps a choice the user already made; Priorities[1] is the second priority entry.
        SelectedStatus ??= Statuses[0];
        SelectedPriority ??= Priorities[1];
        // Zero or negative means a new project, so nothing is loaded and the defaults stay.
        if (ProjectId <= 0)
            return;
        var p = await _loadWorkspace.ExecuteAsync(ProjectId, ct) ?? throw new InvalidOperationException(MobileViewModelUiStrings.ProjectNotFound);
        Name = p.Name;
        Client = p.Client;
        Responsible = p.Responsible;
        // The es-CO culture uses a comma decimal separator and "0.##" adds no grouping, so
        // 1234.567 shows as "1234,57".
        QuoteText = p.QuoteAmount.ToString("0.##", System.Globalization.CultureInfo.GetCultureInfo("es-CO"));
        Currency = p.Currency;
        ProgressPercent = p.ProgressPercent;
        Notes = p.Notes;
        if (DateTime.TryParse(p.StartDateIso, out var start)) StartDate = start;
        if (DateTime.TryParse(p.EndDateIso, out var end)) EndDate = end;
        // An unknown stored key keeps the current pick rather than clearing it.
        SelectedStatus = Statuses.FirstOrDefault(s => s.Subtitle == p.StatusKey) ?? SelectedStatus;
        SelectedPriority = Priorities.FirstOrDefault(s => s.Subtitle == p.PriorityKey) ?? SelectedPriority;
    });

    [RelayCommand]
    private Task SaveAsync(CancellationToken ct) => RunAsync(async () =>
    {
        SuccessMessage = null;
        if (string.IsNullOrWhiteSpace(Name))
            throw new InvalidOperationException(CommonUiStrings.ProjectNameRequired);
        decimal quote = 0m;
        // A blank quote saves as 0; text that fails to parse, or parses below zero, is rejected.
        if (!string.IsNullOrWhiteSpace(QuoteText) && (!MobileMoneyFormatter.TryParseAmount(QuoteText, out quote) || quote < 0))
            throw new InvalidOperationException(MobileViewModelUiStrings.InvalidAmount);
        // Currency " usd " becomes "USD" and a blank one becomes "COP". A progress of 42.6 is
        // stored as 43, and Math.Round's default sends a midpoint such as 42.5 to the even 42.
        var data = new ProjectWriteData(
            Name.Trim(), Client.Trim(), Responsible.Trim(), quote,
            string.IsNullOrWhiteSpace(Currency) ? "COP" : Currency.Trim().ToUpperInvariant(),
            DateOnly.FromDateTime(StartDate), DateOnly.FromDateTime(EndDate),
            SelectedStatus?.Subtitle ?? "in_progress", SelectedPriority?.Subtitle ?? "medium",
            (int)Math.Round(ProgressPercent), Notes.Trim());
        // A null id asks the use case to create; storing the returned id makes the next save an
        // update.
        ProjectId = await _saveProject.ExecuteAsync(ProjectId > 0 ? ProjectId : null, data, await _ledgerUserId.ResolveAsync(ct), ct);
        SuccessMessage = GalnovexLocale.T("mobile.projectForm.saved", "Proyecto guardado.");
    });
}
