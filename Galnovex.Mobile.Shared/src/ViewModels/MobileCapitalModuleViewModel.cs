/*
 * Loads the "capital" module list and copies its title, subtitle, five KPI pairs, insights and
 * assignment timeline into bindable properties. Each run of the load command asks the use case for
 * the list once and replaces every property with fresh values. The base class's RunAsync wraps the
 * work. The view model keeps no other state between loads.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Galnovex.Application.UseCases;
using Galnovex.Mobile.Shared.Models;

namespace Galnovex.Mobile.Shared.ViewModels;

/// <summary>The capital module: KPIs, insights and the recent assignment timeline of the "capital" list.</summary>
public sealed partial class MobileCapitalModuleViewModel : MobileViewModelBase
{
    private readonly LoadModuleList _loadModuleList;

    [ObservableProperty] private string title = "";
    [ObservableProperty] private string subtitle = "";
    [ObservableProperty] private IReadOnlyList<MobileStatusMetricItem> kpis = [];
    [ObservableProperty] private IReadOnlyList<string> insights = [];
    [ObservableProperty] private IReadOnlyList<MobileCapitalTimelineItem> timeline = [];

    public MobileCapitalModuleViewModel(LoadModuleList loadModuleList) => _loadModuleList = loadModuleList;

    [RelayCommand]
    private async Task LoadAsync(CancellationToken ct)
    {
        // The properties are assigned only after ExecuteAsync returns, so if the fetch throws,
        // none of them change and the previous values stay.
        await RunAsync(async () =>
        {
            var m = await _loadModuleList.ExecuteAsync("capital", ct);
            Title = m.Title;
            Subtitle = m.Subtitle;
            // The list model exposes its KPIs as five numbered label/value pairs. They become a
            // fixed five-item list in that order, with no filtering of blank labels.
            Kpis =
            [
                new() { Label = m.Kpi1Label, Value = m.Kpi1 },
                new() { Label = m.Kpi2Label, Value = m.Kpi2 },
                new() { Label = m.Kpi3Label, Value = m.Kpi3 },
                new() { Label = m.Kpi4Label, Value = m.Kpi4 },
                new() { Label = m.Kpi5Label, Value = m.Kpi5 },
            ];
            Insights = m.Insights;
            // Timeline rows are copied field by field into mobile items and materialized with
            // ToList, so the bound list is a finished copy and is not re-run against the source
            // query.
            Timeline = m.CapitalTimeline.Select(t => new MobileCapitalTimelineItem
            {
                Id = t.Id,
                Title = t.Title,
                Meta = t.Meta,
                AmountLabel = t.AmountLabel,
                Color = t.Color,
            }).ToList();
        });
    }
}
