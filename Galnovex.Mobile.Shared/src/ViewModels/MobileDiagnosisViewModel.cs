/*
 * Fills the diagnosis screen from one board read: summary cards become the KPI grid, findings
 * become list items, and their recommendations become insight lines. Recalculation and export
 * clear FlashMessage first, so a message from an earlier action does not linger. Each of them sets
 * a new flash only when RunAsync returns true. After a recalculation the board is read again
 * before the flash is shown.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Galnovex.Application.Localization.UiStrings;
using Galnovex.Application.UseCases;
using Galnovex.Mobile.Shared.Infrastructure;
using Galnovex.Mobile.Shared.Models;

namespace Galnovex.Mobile.Shared.ViewModels;

/// <summary>
/// The financial diagnosis: summary cards, findings and recommendations from <see cref="LoadDiagnosisBoard"/>;
/// recalculation through <see cref="RecalculateEngine"/>, export through <see cref="ExportDiagnosisReport"/>.
/// </summary>
public sealed partial class MobileDiagnosisViewModel : MobileViewModelBase
{
    private readonly LoadDiagnosisBoard _load;
    private readonly RecalculateEngine _recalculate;
    private readonly ExportDiagnosisReport _export;

    [ObservableProperty] private string title = "";
    [ObservableProperty] private string subtitle = "";
    [ObservableProperty] private IReadOnlyList<MobileBoardKpiItem> diagnosisKpiGrid = [];
    [ObservableProperty] private MobileBoardKpiItem? diagnosisKpiWide;
    [ObservableProperty] private IReadOnlyList<MobileBoardListItem> items = [];
    [ObservableProperty] private IReadOnlyList<string> diagnosisInsights = [];
    [ObservableProperty] private bool hasInsights;
    [ObservableProperty] private bool isEmpty;
    [ObservableProperty] private string? flashMessage;

    public string Eyebrow => MobileModuleUiStrings.SectionAnalysis.ToUpperInvariant();
    public string ExportActionLabel => MobileModuleUiStrings.ExportDiagnosis;
    public bool ShowExportAction => true;
    public bool ShowRecalculateAction => true;

    public MobileDiagnosisViewModel(LoadDiagnosisBoard load, RecalculateEngine recalculate, ExportDiagnosisReport export)
    {
        _load = load;
        _recalculate = recalculate;
        _export = export;
    }

    public Task InitializeAsync() => RunAsync(async () =>
    {
        var b = await _load.ExecuteAsync();
        // A board that carries an error message ends the run with that text before any field is
        // assigned, so the previous content stays on screen.
        if (b.ErrorMessage is { Length: > 0 } error)
            throw new InvalidOperationException(error);
        Title = b.Headline.Title;
        Subtitle = b.Headline.Subtitle;
        DiagnosisKpiGrid = b.SummaryCards.Select(c => new MobileBoardKpiItem { Label = c.Title, Value = c.Value, Hint = c.Description, Key = c.Level }).ToList();
        // The wide card is not built from a summary card: it pairs the system status with the
        // period and shows the generation time as its hint.
        DiagnosisKpiWide = new MobileBoardKpiItem { Label = b.SystemStatusLabel, Value = b.PeriodLabel, Hint = b.GeneratedAt, Icon = "activity" };
        Items = b.Findings.Select(f => new MobileBoardListItem
        {
            Title = f.Title, Subtitle = f.Message, Detail = f.ActionHint, Badge = f.LevelLabel, AmountLabel = f.ImpactDisplay ?? "", StatusKey = f.Level,
        }).ToList();
        // The recommendations of all findings are flattened into one list in finding order, each
        // written as "Title: Description".
        DiagnosisInsights = b.Findings.SelectMany(f => f.Recommendations).Select(r => $"{r.Title}: {r.Description}").ToList();
        HasInsights = DiagnosisInsights.Count > 0;
        IsEmpty = Items.Count == 0;
    });

    public async Task RecalculateAnalysisAsync()
    {
        FlashMessage = null;
        // The flash is set once InitializeAsync finishes, whatever the outcome of that reload.
        if (await RunAsync(() => _recalculate.RecalculateAsync()))
        {
            await InitializeAsync();
            FlashMessage = MobileViewModelUiStrings.EngineRecalculated;
        }
    }

    public async Task ExportActionAsync()
    {
        FlashMessage = null;
        string? saved = null;
        if (await RunAsync(async () =>
            {
                // The report is first written to a galnovex-exports folder under the temp
                // directory. The helper then saves a copy by file name; when it returns null, the
                // message shows the temp path instead.
                var path = await _export.ExecuteAsync(Path.Combine(Path.GetTempPath(), "galnovex-exports"));
                saved = await MobileReportSaveHelper.SaveFileAsync(Path.GetFileName(path), path) ?? path;
            }))
            FlashMessage = string.Format(MobileViewModelUiStrings.SavedPath, saved);
    }
}
