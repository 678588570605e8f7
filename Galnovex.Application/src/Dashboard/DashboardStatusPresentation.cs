using Galnovex.Application.Localization;
using Galnovex.Application.ReadModels;

namespace Galnovex.Application.Dashboard;

/// <summary>Status chip shown on the dashboard: tone, short title, one-line message and the route it opens.</summary>
public sealed class DashboardStatusTeaser
{
    public DashboardChipTone Tone { get; init; } = DashboardChipTone.Good;
    public string Title { get; init; } = "";
    public string Message { get; init; } = "";
    public string Route { get; init; } = "diagnosis";
}

/// <summary>Turns the dashboard figures into the savings rate and the status chip.</summary>
public static class DashboardStatusPresentation
{
    /// <summary>Share of the period income left after expenses, in percent with one decimal; 0 without income.</summary>
    public static decimal SavingsRate(decimal monthIncome, decimal monthExpenses) =>
        monthIncome > 0 ? Math.Round((monthIncome - monthExpenses) / monthIncome * 100m, 1) : 0m;

    /// <summary>
    /// Critical when net worth is negative or cash flow is negative with no liquid money; warning when cash
    /// flow is negative, debts exceed half of the assets, liquid money covers less than a month of expenses
    /// or less than 10% of income is saved; good otherwise.
    /// </summary>
    public static DashboardStatusTeaser Build(
        decimal availableCapital,
        decimal monthExpenses,
        decimal debtsTotal,
        decimal totalAssets,
        decimal savingsRate,
        decimal cashFlow,
        decimal reservedVaults,
        decimal netWorth)
    {
        var liquid = availableCapital + reservedVaults;
        var debtRatio = totalAssets > 0 ? debtsTotal / totalAssets * 100m : debtsTotal > 0 ? 100m : 0m;

        if (netWorth < 0 || (cashFlow < 0 && liquid <= 0))
        {
            return new DashboardStatusTeaser
            {
                Tone = DashboardChipTone.Critical,
                Title = GalnovexLocale.T("dashboard.status.criticalTitle", "Atención urgente"),
                Message = GalnovexLocale.T("dashboard.status.criticalMessage", "Tu patrimonio o tu flujo de caja están en negativo y no hay liquidez que lo cubra."),
            };
        }

        if (cashFlow < 0 || debtRatio > 50m || (monthExpenses > 0 && liquid < monthExpenses) || (monthExpenses > 0 && savingsRate < 10m))
        {
            return new DashboardStatusTeaser
            {
                Tone = DashboardChipTone.Warn,
                Title = GalnovexLocale.T("dashboard.status.warnTitle", "Hay riesgos por revisar"),
                Message = GalnovexLocale.T("dashboard.status.warnMessage", "Revisa tu flujo de caja, tus deudas y tu colchón de liquidez."),
            };
        }

        return new DashboardStatusTeaser
        {
            Tone = DashboardChipTone.Good,
            Title = GalnovexLocale.T("dashboard.status.goodTitle", "Finanzas en orden"),
            Message = GalnovexLocale.T("dashboard.status.goodMessage", "Tu flujo, tus deudas y tu liquidez están en rango saludable."),
            Route = "capital",
        };
    }
}
