/*
 * Lists debts from the "debts" module read. The rows are mapped once into list items and kept
 * whole in _all, while Items shows only the part that matches the search. A search change and a
 * finished load both rerun ApplyFilter, so a search typed before loading still applies.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Galnovex.Application.Localization;
using Galnovex.Application.UseCases;
using Galnovex.Mobile.Shared.Formatting;
using Galnovex.Mobile.Shared.Models;

namespace Galnovex.Mobile.Shared.ViewModels;

/// <summary>The debts list, searchable by creditor, read through <see cref="LoadModuleList"/> ("debts").</summary>
public sealed partial class MobileDebtsViewModel : MobileViewModelBase
{
    private readonly LoadModuleList _loadModuleList;
    private IReadOnlyList<MobileBoardListItem> _all = [];

    [ObservableProperty] private string searchText = "";
    [ObservableProperty] private IReadOnlyList<MobileBoardListItem> items = [];
    [ObservableProperty] private bool isEmpty;

    public MobileDebtsViewModel(LoadModuleList loadModuleList) => _loadModuleList = loadModuleList;

    partial void OnSearchTextChanged(string value) => ApplyFilter();

    [RelayCommand]
    private Task LoadAsync(CancellationToken ct) => RunAsync(async () =>
    {
        var model = await _loadModuleList.ExecuteAsync("debts", ct);
        // Only late debts get badge text; every other row gets an empty string.
        _all = model.DebtRows.Select(d => new MobileBoardListItem
        {
            Id = d.Id,
            Title = d.Acreedor,
            Subtitle = d.Estado,
            Detail = string.Format(GalnovexLocale.T("mobile.debts.detail", "Cuotas {0} · próxima {1}"), d.Cuotas, d.NextPayment),
            AmountLabel = MobileMoneyFormatter.Format(d.Remaining, d.Currency),
            Badge = d.IsLate ? GalnovexLocale.T("mobile.debts.late", "Vencida") : "",
            StatusKey = d.EstadoKey,
        }).ToList();
        ApplyFilter();
    });

    private void ApplyFilter()
    {
        var q = SearchText.Trim();
        // The trimmed search is a case-insensitive substring test on the title, which holds the
        // creditor; an empty or all-space search shows the whole list. IsEmpty follows the
        // filtered count, so it is true when nothing matches as well as when there are no debts.
        Items = q.Length == 0 ? _all : _all.Where(i => i.Title.Contains(q, StringComparison.OrdinalIgnoreCase)).ToList();
        IsEmpty = Items.Count == 0;
    }
}
