/*
 * Turns report KPI keys and rows into icon names and hex colour strings for the mobile report UI,
 * and unrecognised keys fall back to neutral values. Value, hint and sparkline colours read an
 * ExecutiveKpiRow, and two keys change colour by the sign of their formatted Display text. The
 * movement helpers choose by a single income flag.
 */
using Galnovex.Application.ReadModels;

namespace Galnovex.Mobile.Shared.Presentation;

public static class MobileReportPresentation
{
    public static string ResolveIcon(string key) => key switch
    {
        "income" => "trending-up",
        "expenses" => "wallet",
        "cash_flow" => "wallet",
        "available_capital" => "credit-card",
        "net_worth" => "pie-chart",
        "project_utility" => "briefcase",
        "rentability" => "percent",
        _ => "circle"
    };

    public static string ResolveIconBackground(string key) => key switch
    {
        "income" => "#E7F6F0",
        "expenses" => "#FFE9D2",
        "cash_flow" => "#E8F0FE",
        "available_capital" => "#E7F6F0",
        "net_worth" => "#F3EEFF",
        "project_utility" => "#E8F0FE",
        "rentability" => "#FFE9D2",
        _ => "#F7F8FA"
    };

    public static string ResolveIconTint(string key) => key switch
    {
        "income" => "#159A91",
        "expenses" => "#ED7E03",
        "cash_flow" => "#4B83E5",
        "available_capital" => "#159A91",
        "net_worth" => "#7C3AED",
        "project_utility" => "#4B83E5",
        "rentability" => "#ED7E03",
        _ => "#6B7280"
    };

    public static string ResolveValueColor(ExecutiveKpiRow kpi)
    {
        if (kpi.Key == "income") return "#159A91";
        if (kpi.Key == "expenses") return "#ED7E03";
        // The sign is read from the formatted Display text, not from a number: "-1.200" or "
        // −1.200" gives #EF4444, and "1.200" gives #65BA9A.
        if (kpi.Key == "cash_flow") return IsNegativeDisplay(kpi.Display) ? "#EF4444" : "#65BA9A";
        if (kpi.Key == "available_capital") return "#159A91";
        if (kpi.Key == "net_worth") return "#111827";
        if (kpi.Key == "project_utility") return "#111827";
        if (kpi.Key == "rentability") return IsNegativeDisplay(kpi.Display) ? "#EF4444" : "#65BA9A";
        return "#111827";
    }

    public static string ResolveHintColor(ExecutiveKpiRow kpi)
    {
        // A missing variation label, or the generic previous-period label matched
        // case-insensitively, leaves the hint neutral whatever Trend or Positive say.
        if (string.IsNullOrWhiteSpace(kpi.VariationLabel)
            || kpi.VariationLabel.Equals("vs período anterior", StringComparison.OrdinalIgnoreCase))
        {
            return "#6B7280";
        }

        if (kpi.Trend == "flat") return "#6B7280";
        return kpi.Positive ? "#65BA9A" : "#EF4444";
    }

    public static string ResolveSparkStroke(ExecutiveKpiRow kpi)
    {
        var valueColor = ResolveValueColor(kpi);
        // The shared neutral value colour is swapped for #ED7E03 so the line keeps an accent. For
        // example, net_worth draws in #ED7E03, while income keeps #159A91.
        return valueColor == "#111827" ? "#ED7E03" : valueColor;
    }

    public static bool IsFinancialKey(string key)
        => key is "income" or "expenses" or "cash_flow" or "available_capital";

    public static bool IsPatrimonialKey(string key)
        => key is "net_worth" or "project_utility";

    public static string MovementIcon(bool isIncome)
        => isIncome ? "arrow-down-left" : "arrow-up-right";

    public static string MovementIconBackground(bool isIncome)
        => isIncome ? "#E7F6F0" : "#FFE9D2";

    public static string MovementIconTint(bool isIncome)
        => isIncome ? "#65BA9A" : "#ED7E03";

    private static bool IsNegativeDisplay(string display)
    {
        var normalized = (display ?? "").TrimStart();
        // Null becomes empty and leading spaces are skipped; both the ASCII hyphen and the Unicode
        // minus sign count as negative.
        return normalized.StartsWith('-') || normalized.StartsWith("−", StringComparison.Ordinal);
    }
}
