/*
 * Builds the read models for the expenses, debts, liabilities-report and assets list screens,
 * using an already open SQLite connection and a user id from the caller. Each loader gathers data
 * through query helpers in the same partial class, aggregates it in memory with LINQ, and fills
 * one ModuleListReadModel with KPI strings, donut slices, trend series, table rows and actions.
 * The liabilities report does not query debts itself: it calls the debts loader and overlays
 * wealth fields with a record `with` copy, so it runs every debts query plus one asset sum.
 */
using Galnovex.Application.Abstractions;
using Galnovex.Application.Finance;
using Galnovex.Application.ReadModels;
using Microsoft.Data.Sqlite;

namespace Galnovex.Infrastructure.Persistence;

/// <summary>Expenses, debts, liabilities and assets modules of the list dispatcher.</summary>
public sealed partial class SqliteModuleListStore : IModuleListStore
{
    /// <summary>Gastos del periodo (mes actual por defecto), con pendientes y recurrentes aparte.</summary>
    private async Task<ModuleListReadModel> LoadExpensesAsync(SqliteConnection c, long userId, ExpenseListPeriodRequest? period, CancellationToken ct)
    {
        // A null period falls back to the current month, so the history query and the history
        // label always get a concrete period.
        period ??= ExpenseListPeriodRequest.CurrentMonth();
        var rows = await QueryExpenseHistoryRowsAsync(c, userId, period, ct).ConfigureAwait(false);
        // The recurring list is not limited to the month (monthOnly: false), and KPIs 4 and 5
        // count over this list rather than over the period rows, so those counts can include
        // expenses outside the selected period.
        var recurring = await GetExpenseDetailsAsync(c, userId, monthOnly: false, ct).ConfigureAwait(false);
        var total = rows.Sum(r => r.Amount);
        // Pending is total minus paid, so every status other than "paid" counts as pending; for
        // example, rows of 100, 50 and 30 with only the first paid give paid 100 and pending 80.
        var paid = rows.Where(r => r.EstadoKey == "paid").Sum(r => r.Amount);
        // The trend always covers the last 30 days of expenses by spent_at and does not follow the
        // selected period.
        var trend = SliceTrend(await LoadDailyTrendAsync(c, userId, "expenses", "spent_at", 30, ct).ConfigureAwait(false), 30);
        // Categories are ordered by descending total, so the donut slices and the filter list
        // share the same largest-first order.
        var byCategory = rows.GroupBy(r => r.CategoriaKey).OrderByDescending(g => g.Sum(r => r.Amount)).ToList();
        // Each donut slice's percent is its share of the period total, rounded to one decimal (30
        // of 180 gives 16.7). A zero total yields 0 instead of dividing.
        return new ModuleListReadModel
        {
            Title = "Gastos",
            Subtitle = "Controla en qué se va tu dinero y qué pagos tienes pendientes.",
            Kpi1Label = "Gastos del periodo",
            Kpi1 = FormatKpiMoney(total),
            Kpi1Hint = $"{rows.Count} movimientos",
            Kpi2Label = "Pagados",
            Kpi2 = FormatKpiMoney(paid),
            Kpi3Label = "Pendientes",
            Kpi3 = FormatKpiMoney(total - paid),
            Kpi4Label = "Recurrentes",
            Kpi4 = recurring.Count(r => r.IsRecurring).ToString("0"),
            Kpi5Label = "Vencidos",
            Kpi5 = recurring.Count(r => r.IsLate).ToString("0"),
            DonutTitle = "Gastos por categoría",
            Donut = byCategory.Select(g => new DonutSlice
            {
                Label = ExpenseCategoryLabel(g.Key),
                Amount = g.Sum(r => r.Amount),
                Percent = total > 0 ? Math.Round((double)(g.Sum(r => r.Amount) / total) * 100d, 1) : 0d,
                Color = ExpenseCategoryColor(g.Key)
            }).ToList(),
            FilterCategories = byCategory.Select(g => (g.Key, ExpenseCategoryLabel(g.Key))).ToList(),
            ExpenseRows = rows,
            ExpenseHistoryLabel = BuildExpenseHistoryLabel(period, EsCo),
            RecurringRows = recurring,
            TrendLabels = trend.Labels,
            TrendValues = trend.Values,
            TrendStatMin = trend.Min,
            TrendStatMax = trend.Max,
            TrendStatBest = trend.Best,
            TrendStatAvg = trend.Avg,
            Rows = rows.Select(r => new ModuleListRow
            {
                Id = r.Id, Primary = r.Concepto, Secondary = r.Categoria, Tertiary = r.Fecha, Amount = r.Amount, Status = r.Estado
            }).ToList(),
            Actions = [new ModuleAction { Id = "create", Label = "Nuevo gasto", IsPrimary = true }, new ModuleAction { Id = "export", Label = "Exportar" }]
        };
    }

    /// <summary>Deudas del usuario con saldo, cuotas, próximos pagos y pagos de los últimos seis meses.</summary>
    private async Task<ModuleListReadModel> LoadDebtsAsync(SqliteConnection c, long userId, CancellationToken ct)
    {
        // The debt list is loaded once and feeds the KPIs, DebtRows and the table rows.
        var debts = await GetDebtDetailsAsync(c, userId, ct).ConfigureAwait(false);
        var (labels, values) = await QueryDebtMonthlySeriesAsync(c, userId, ct).ConfigureAwait(false);
        // Open debts exclude the "paid" and "closed" states. Only the active-count hint and the
        // next-payment search use this subset; the balance and paid sums cover all debts.
        var open = debts.Where(d => d.EstadoKey is not ("paid" or "closed")).ToList();
        // This picks the open debt with the earliest NextPaymentDate. When no open debt has a
        // date, next is null and KPI 3 shows a dash with an empty hint.
        var next = open.Where(d => d.NextPaymentDate is not null).MinBy(d => d.NextPaymentDate);
        // Installment totals treat a missing count as zero.
        return new ModuleListReadModel
        {
            Title = "Deudas",
            Subtitle = "Sigue el saldo, las cuotas y los próximos pagos de cada deuda.",
            Kpi1Label = "Saldo pendiente",
            Kpi1 = FormatKpiMoney(debts.Sum(d => d.Remaining)),
            Kpi1Hint = $"{open.Count} deudas activas",
            Kpi2Label = "Pagado",
            Kpi2 = FormatKpiMoney(debts.Sum(d => d.Paid)),
            Kpi3Label = "Próximo pago",
            Kpi3 = next is null ? "—" : FormatKpiMoney(next.NextAmount),
            Kpi3Hint = next is null ? "" : $"{next.Acreedor} · {next.NextPayment}",
            Kpi4Label = "Vencidas",
            Kpi4 = debts.Count(d => d.IsLate).ToString("0"),
            DebtRows = debts,
            InstallmentsPaid = debts.Sum(d => d.InstallmentsPaid ?? 0),
            InstallmentsLeft = debts.Sum(d => d.InstallmentsLeft ?? 0),
            TrendLabels = labels,
            TrendValues = values,
            Rows = debts.Select(d => new ModuleListRow
            {
                Id = d.Id, Primary = d.Acreedor, Secondary = d.Cuotas, Tertiary = d.NextPayment, Amount = d.Remaining, Status = d.Estado
            }).ToList(),
            Actions = [new ModuleAction { Id = "create", Label = "Nueva deuda", IsPrimary = true }, new ModuleAction { Id = "export", Label = "Exportar" }]
        };
    }

    /// <summary>Reporte de pasivos: las deudas frente al valor de los activos.</summary>
    private async Task<ModuleListReadModel> LoadLiabilitiesReportAsync(SqliteConnection c, long userId, CancellationToken ct)
    {
        // The whole debts model is reused, so its KPIs, rows and trend carry over; only the title,
        // the subtitle and the wealth fields are replaced in the `with` copy.
        var model = await LoadDebtsAsync(c, userId, ct).ConfigureAwait(false);
        // Liabilities sum Remaining over every debt row, including paid or closed ones.
        var liabilities = model.DebtRows.Sum(d => d.Remaining);
        // Assets are the current values of non-archived assets, where a null is_archived counts as
        // not archived; COALESCE returns 0 when the user has no assets.
        var assets = await ScalarAsync(c, "SELECT COALESCE(SUM(current_value),0) FROM assets WHERE user_id = $u AND COALESCE(is_archived,0) = 0;", ct, userId);
        // The debt ratio is liabilities as a percent of assets, rounded to one decimal (40 000
        // against 160 000 gives 25.0). Without positive assets it is 0.
        return model with
        {
            Title = "Pasivos",
            Subtitle = "Tus obligaciones frente a tu patrimonio.",
            WealthAssets = FormatKpiMoney(assets),
            WealthLiabilities = FormatKpiMoney(liabilities),
            WealthNet = FormatKpiMoney(assets - liabilities),
            DebtRatio = assets > 0 ? Math.Round((double)(liabilities / assets) * 100d, 1) : 0d
        };
    }

    /// <summary>Patrimonio: tarjetas de activos ("assets" lista todos, "portfolio" la vista de cartera) y su evolución.</summary>
    private async Task<ModuleListReadModel> LoadAssetsAsync(SqliteConnection c, string mode, long userId, CancellationToken ct)
    {
        // The cards include archived assets, but only AssetCards and Rows show them. All totals,
        // the donut and the evolution use the active subset.
        var cards = await ListAssetCardsAsync(c, userId, ct).ConfigureAwait(false);
        var active = cards.Where(a => !a.IsArchived).ToList();
        var total = active.Sum(a => a.CurrentValue);
        // This liability figure sums remaining_balance over all of the user's debts rows, with
        // COALESCE giving 0 when there are none.
        var liabilities = await ScalarAsync(c, "SELECT COALESCE(SUM(remaining_balance),0) FROM debts WHERE user_id = $u;", ct, userId);
        // Wealth evolution is built only from active cards.
        var evolution = await QueryWealthEvolutionAsync(c, active, ct).ConfigureAwait(false);
        // Asset categories are ordered by descending current value, so the largest category comes
        // first in the donut.
        var byCategory = active.GroupBy(a => a.CategoryKey).OrderByDescending(g => g.Sum(a => a.CurrentValue)).ToList();
        // Mode "assets" gives the title Activos, and any other value gives Patrimonio. Mode is
        // also passed through unchanged as PatrimonioView. Missing monthly income and gain or loss
        // count as zero, and liquidity sums only assets flagged liquid.
        return new ModuleListReadModel
        {
            Title = mode == "assets" ? "Activos" : "Patrimonio",
            Subtitle = "Todo lo que tienes, cuánto vale y cuánto produce.",
            PatrimonioView = mode,
            Kpi1Label = "Valor total",
            Kpi1 = FormatKpiMoney(total),
            Kpi1Hint = $"{active.Count} activos",
            Kpi2Label = "Patrimonio neto",
            Kpi2 = FormatKpiMoney(total - liabilities),
            Kpi3Label = "Ingreso mensual",
            Kpi3 = FormatKpiMoney(active.Sum(a => a.MonthlyIncome ?? 0m)),
            Kpi4Label = "Liquidez",
            Kpi4 = FormatKpiMoney(active.Where(a => a.IsLiquid).Sum(a => a.CurrentValue)),
            Kpi5Label = "Ganancia",
            Kpi5 = FormatKpiMoney(active.Sum(a => a.GainLoss ?? 0m)),
            WealthAssets = FormatKpiMoney(total),
            WealthLiabilities = FormatKpiMoney(liabilities),
            WealthNet = FormatKpiMoney(total - liabilities),
            WealthEvolution = evolution,
            DonutCenterValue = FormatKpiMoney(total),
            Donut = byCategory.Select(g => new DonutSlice
            {
                Label = AssetCategoryMeta(g.Key).Label,
                Amount = g.Sum(a => a.CurrentValue),
                Percent = total > 0 ? Math.Round((double)(g.Sum(a => a.CurrentValue) / total) * 100d, 1) : 0d,
                Color = AssetCategoryMeta(g.Key).Color
            }).ToList(),
            AssetCards = cards,
            Rows = cards.Select(a => new ModuleListRow
            {
                Id = a.Id, Primary = a.Name, Secondary = a.TypeLabel, Tertiary = a.UpdatedAgo, Amount = a.CurrentValue, Status = a.IsArchived ? "archived" : "active"
            }).ToList(),
            Actions = [new ModuleAction { Id = "create", Label = "Nuevo activo", IsPrimary = true }]
        };
    }
}
