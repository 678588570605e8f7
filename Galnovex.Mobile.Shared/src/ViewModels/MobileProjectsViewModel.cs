/*
 * Lists project cards filtered by a period the user picks, and persists that pick. LoadAsync loads
 * the cards and the saved selection, builds the year and detail pickers, and restores the
 * selection with _applying set, so the change handlers do not filter and save once for each
 * property. After that, a user change to period, year or detail reruns Apply on the cached cards
 * and saves the selection. A period change also rebuilds the detail options first. Refiltering
 * needs no reload, since _cards holds the full list.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Galnovex.Application.Localization.UiStrings;
using Galnovex.Application.Projects;
using Galnovex.Application.ReadModels;
using Galnovex.Application.UseCases;
using Galnovex.Mobile.Shared.Models;

namespace Galnovex.Mobile.Shared.ViewModels;

/// <summary>
/// The projects list from <see cref="LoadModuleList"/> ("projects"), filtered by the period the
/// user picked last (<see cref="LoadProjectsPeriodPreferences"/> / <see cref="SaveProjectsPeriodPreferences"/>).
/// </summary>
public sealed partial class MobileProjectsViewModel : MobileViewModelBase
{
    private readonly LoadModuleList _loadModuleList;
    private readonly LoadProjectsPeriodPreferences _loadPeriod;
    private readonly SaveProjectsPeriodPreferences _savePeriod;
    /// <summary>
    /// Full, unfiltered card list from the last load; Apply filters it in memory.
    /// </summary>
    private IReadOnlyList<ProjectCardRow> _cards = [];
    /// <summary>
    /// Guard set while several pickers are assigned together, so their change handlers skip
    /// filtering and saving.
    /// </summary>
    private bool _applying;

    [ObservableProperty] private IReadOnlyList<MobileProjectListItem> items = [];
    [ObservableProperty] private bool isEmpty;
    [ObservableProperty] private IReadOnlyList<MobilePickerItem> yearOptions = [];
    [ObservableProperty] private IReadOnlyList<MobilePickerItem> detailOptions = [];
    [ObservableProperty] private MobilePickerItem? selectedPeriod;
    [ObservableProperty] private MobilePickerItem? selectedYear;
    [ObservableProperty] private MobilePickerItem? selectedDetail;
    [ObservableProperty] private string periodLabel = "";

    public string Subtitle => MobileViewModelUiStrings.ProjectsSubtitle;

    public IReadOnlyList<MobilePickerItem> PeriodOptions { get; } =
        ProjectsPeriodFilter.PeriodOptions.Select((o, i) => new MobilePickerItem { Id = i, Name = o.Label, Subtitle = o.Key }).ToList();

    public MobileProjectsViewModel(LoadModuleList loadModuleList, LoadProjectsPeriodPreferences loadPeriod, SaveProjectsPeriodPreferences savePeriod)
    {
        _loadModuleList = loadModuleList;
        _loadPeriod = loadPeriod;
        _savePeriod = savePeriod;
    }

    partial void OnSelectedPeriodChanged(MobilePickerItem? value)
    {
        if (_applying)
            return;
        // Resetting the detail picker with the guard up keeps OnSelectedDetailChanged from running
        // a second filter and save.
        _applying = true;
        DetailOptions = DetailsFor(value?.Subtitle);
        SelectedDetail = DetailOptions.FirstOrDefault();
        _applying = false;
        // Fire-and-forget: the returned task is discarded rather than awaited.
        _ = ApplyAndSaveAsync();
    }

    partial void OnSelectedYearChanged(MobilePickerItem? value) { if (!_applying) _ = ApplyAndSaveAsync(); }

    partial void OnSelectedDetailChanged(MobilePickerItem? value) { if (!_applying) _ = ApplyAndSaveAsync(); }

    [RelayCommand]
    private Task LoadAsync(CancellationToken ct) => RunAsync(async () =>
    {
        var model = await _loadModuleList.ExecuteAsync("projects", ct);
        var saved = await _loadPeriod.ExecuteAsync(cancellationToken: ct);
        _cards = model.ProjectCards;
        _applying = true;
        YearOptions = ProjectsPeriodFilter.YearsFromCards(_cards, DateTime.Today.Year)
            .Select(y => new MobilePickerItem { Id = y, Name = y.ToString() }).ToList();
        // A missing or unknown saved key falls back to the first period option; a saved year not
        // in the list falls back to the last year option.
        SelectedPeriod = PeriodOptions.FirstOrDefault(p => p.Subtitle == saved.PeriodKey) ?? PeriodOptions[0];
        SelectedYear = YearOptions.FirstOrDefault(y => y.Id == saved.Year) ?? YearOptions[^1];
        DetailOptions = DetailsFor(SelectedPeriod.Subtitle);
        // The saved sub-period is matched by Id, so a saved 3 picks the detail whose Id is 3.
        // Otherwise the first detail is picked, or none for periods without details.
        SelectedDetail = DetailOptions.FirstOrDefault(d => d.Id == saved.SubPeriod) ?? DetailOptions.FirstOrDefault();
        _applying = false;
        // One filter pass after all pickers are set; nothing is saved during a load.
        Apply();
    });

    private async Task ApplyAndSaveAsync()
    {
        Apply();
        // Apply runs first, so the list is refreshed before the save starts.
        await RunAsync(() => _savePeriod.ExecuteAsync(Selection()));
    }

    /// <summary>
    /// Missing picks become an empty period key, the current year and sub-period 0.
    /// </summary>
    private ProjectsPeriodSelection Selection() =>
        new(SelectedPeriod?.Subtitle ?? "", (int)(SelectedYear?.Id ?? DateTime.Today.Year), (int)(SelectedDetail?.Id ?? 0));

    private void Apply()
    {
        var s = Selection();
        // Today's date is passed in so the range is resolved against it.
        var (from, to, label) = ProjectsPeriodFilter.ResolveRange(s.PeriodKey, s.Year, s.SubPeriod, DateOnly.FromDateTime(DateTime.Today));
        var allTime = ProjectsPeriodFilter.IsAllTime(s.PeriodKey);
        PeriodLabel = label;
        Items = _cards.Where(c => ProjectsPeriodFilter.MatchesPeriod(c, from, to, allTime)).Select(ToItem).ToList();
        // IsEmpty follows the filtered list, not the full one.
        IsEmpty = Items.Count == 0;
    }

    /// <summary>
    /// Only month, quarter and semester have details; any other key gives an empty list, so
    /// SelectedDetail becomes null.
    /// </summary>
    private static IReadOnlyList<MobilePickerItem> DetailsFor(string? periodKey) =>
        (periodKey switch
        {
            "month" => ProjectsPeriodFilter.MonthOptions,
            "quarter" => ProjectsPeriodFilter.QuarterOptions,
            "semester" => ProjectsPeriodFilter.SemesterOptions,
            _ => [],
        }).Select(o => new MobilePickerItem { Id = o.Value, Name = o.Label }).ToList();

    /// <summary>
    /// Maps a card to a list item with every section shown. A blank client shows the NoClient text,
    /// and the meta line joins priority and end date.
    /// </summary>
    private static MobileProjectListItem ToItem(ProjectCardRow c) => new()
    {
        Id = c.Id,
        Name = c.Name,
        Client = c.Client,
        StatusLabel = c.StatusLabel,
        AmountLabel = c.ContractedLabel,
        Detail = c.EndDateLabel,
        ProgressPercent = c.ProgressPercent,
        ShowClient = true,
        ShowMeta = true,
        ShowFinancialStatus = true,
        ShowProgress = true,
        UtilityLabel = c.UtilityLabel,
        MarginLabel = c.MarginLabel,
        ProgressLabel = $"{c.ProgressPercent}%",
        StatusBg = c.StatusBg,
        StatusFg = c.StatusFg,
        StatusIcon = c.StatusIcon,
        FinancialStatusLabel = c.FinancialStatusLabel,
        FinancialStatusBg = c.FinancialStatusBg,
        FinancialStatusFg = c.FinancialStatusFg,
        ClientLine = string.IsNullOrWhiteSpace(c.Client) ? MobileViewModelUiStrings.NoClient : c.Client,
        MetaLine = $"{c.PriorityLabel} · {c.EndDateLabel}",
    };
}
