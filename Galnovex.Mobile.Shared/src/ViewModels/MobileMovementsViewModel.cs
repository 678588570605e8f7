/*
 * Loads incomes and expenses through LoadModuleList and merges them into one list of display
 * items, newest first. The view sees the part of that list chosen by Filter. LoadAsync fills the
 * private master list and then applies the filter. Changing Filter, directly or through SetFilter,
 * re-filters the same list without loading again.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Galnovex.Application.UseCases;
using Galnovex.Mobile.Shared.Formatting;
using Galnovex.Mobile.Shared.Models;

namespace Galnovex.Mobile.Shared.ViewModels;

/// <summary>The Movements tab: incomes and expenses, newest first, filtered by kind.</summary>
public sealed partial class MobileMovementsViewModel : MobileViewModelBase
{
    private readonly LoadModuleList _loadModuleList;
    /// <summary>
    /// Unfiltered master list from the last load; ApplyFilter always projects from it.
    /// </summary>
    private IReadOnlyList<MobileMovementItem> _all = [];

    /// <summary>"all", "income" or "expense".</summary>
    [ObservableProperty] private string filter = "all";
    [ObservableProperty] private IReadOnlyList<MobileMovementItem> items = [];
    [ObservableProperty] private bool isEmpty;

    public MobileMovementsViewModel(LoadModuleList loadModuleList) => _loadModuleList = loadModuleList;

    [RelayCommand]
    private void SetFilter(string value) => Filter = value is "income" or "expense" ? value : "all";

    partial void OnFilterChanged(string value) => ApplyFilter();

    [RelayCommand]
    private async Task LoadAsync(CancellationToken ct)
    {
        await RunAsync(async () =>
        {
            // The two modules load one after the other with the same token. Ids get a kind prefix,
            // so an income and an expense that share row id 7 stay distinct as "income-7" and
            // "expense-7".
            var incomes = await _loadModuleList.ExecuteAsync("incomes", ct);
            var expenses = await _loadModuleList.ExecuteAsync("expenses", ct);
            // A blank income description falls back to its source. Expense labels negate the
            // amount, but AmountValue stays as the row's amount. OrderByDescending is stable, so
            // on equal keys incomes stay ahead of expenses.
            _all = incomes.IncomeRows.Select(r => new MobileMovementItem
                {
                    Id = "income-" + r.Id,
                    EntityId = r.Id,
                    EntityKind = "income",
                    Kind = "income",
                    Title = string.IsNullOrWhiteSpace(r.Descripcion) ? r.Fuente : r.Descripcion,
                    Subtitle = r.Fuente,
                    AmountLabel = MobileMoneyFormatter.FormatSigned(r.Amount, r.Moneda),
                    AmountValue = r.Amount,
                    DateLabel = r.Fecha,
                    SortKey = SortKey(r.DueDate),
                    IsIncome = true,
                    IsRecurring = r.IsRecurring,
                })
                .Concat(expenses.ExpenseRows.Select(r => new MobileMovementItem
                {
                    Id = "expense-" + r.Id,
                    EntityId = r.Id,
                    EntityKind = "expense",
                    Kind = "expense",
                    Title = r.Concepto,
                    Subtitle = r.Categoria,
                    AmountLabel = MobileMoneyFormatter.FormatSigned(-r.Amount, r.Moneda),
                    AmountValue = r.Amount,
                    DateLabel = r.Fecha,
                    SortKey = SortKey(r.DueDate),
                    EstadoKey = r.EstadoKey,
                    StatusLabel = r.Estado,
                    IsRecurring = r.IsRecurring,
                }))
                .OrderByDescending(i => i.SortKey)
                .ToList();
            // Without this call Items would still show the previous load until the filter changed.
            ApplyFilter();
        });
    }

    private void ApplyFilter()
    {
        // The "all" case hands out the master list itself rather than a copy.
        Items = Filter switch
        {
            "income" => _all.Where(i => i.IsIncome).ToList(),
            "expense" => _all.Where(i => !i.IsIncome).ToList(),
            _ => _all,
        };
        IsEmpty = Items.Count == 0;
    }

    /// <summary>
    /// Later dates have larger DayNumber values, so they sort first. A missing date maps to 0 and
    /// sinks to the bottom.
    /// </summary>
    private static long SortKey(DateOnly? date) => date?.DayNumber ?? 0;
}
