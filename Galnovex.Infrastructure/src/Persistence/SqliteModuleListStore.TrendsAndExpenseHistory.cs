/*
 * Builds the read models behind the module list screens from an open SQLite connection: the
 * settings and help summary cards, daily and monthly trend series, and the expense history list,
 * along with the label, color and currency helpers they use. The trend loaders sum amounts per day
 * or per month in SQL, then walk every day or month in the window. Days or months with no row
 * become zero, so each series has a fixed length and runs oldest first. SliceTrend and SliceSpark
 * cut a shorter trailing window from a series that is already loaded, without querying again.
 * Money text goes through FormatKpiMoney, which reads the shared DisplayCurrency value, and
 * ToDisplayAsync converts amounts to that same currency. The trend, debt and expense queries catch
 * their failures and return zero-filled or empty results instead of throwing.
 */
using Galnovex.Application.Abstractions;
using Galnovex.Application.Finance;
using Galnovex.Application.ReadModels;
using Microsoft.Data.Sqlite;
using System.Globalization;

namespace Galnovex.Infrastructure.Persistence;

public sealed partial class SqliteModuleListStore : IModuleListStore
{
    /// <summary>
    /// Runs six separate COUNT queries, one per catalog, and treats each catalog as done when it
    /// has at least one matching row. Only the active, non-archived or non-deleted rows count, each
    /// by the filter its own table uses.
    /// </summary>
    private static async Task<ModuleListReadModel> LoadSettingsSummaryAsync(SqliteConnection c, long userId, CancellationToken ct)
    {
        decimal sources = await ScalarAsync(c, "SELECT COUNT(*) FROM income_sources WHERE user_id = $u AND COALESCE(is_active,1)=1;", ct, userId);
        decimal origins = await ScalarAsync(c, "SELECT COUNT(*) FROM financial_origins WHERE user_id = $u AND archived_at IS NULL;", ct, userId);
        decimal methods = await ScalarAsync(c, "SELECT COUNT(*) FROM payment_methods WHERE user_id = $u AND status = 'active';", ct, userId);
        decimal funds = await ScalarAsync(c, """
SELECT COUNT(*) FROM capital_funds
WHERE user_id = $u AND status='active' AND deleted_at IS NULL;
""", ct, userId);
        decimal vaults = await ScalarAsync(c, "SELECT COUNT(*) FROM money_vaults WHERE user_id = $u;", ct, userId);
        decimal categories = await ScalarAsync(c, "SELECT COUNT(*) FROM expense_categories WHERE user_id = $u AND status='active';", ct, userId);

        var flags = new[]
        {
            sources > 0, origins > 0, methods > 0, funds > 0, vaults > 0, categories > 0,
        };
        // Readiness is the share of non-empty catalogs. For example, 4 of 6 gives 4/6*100 = 66.67,
        // which rounds to "67%" with the hint "4/6 bloques".
        int ok = flags.Count(x => x);
        int pct = (int)Math.Round(ok / (double)flags.Length * 100);
        return new ModuleListReadModel
        {
            Title = "Configuración",
            Subtitle = "Progreso de catálogos (misma lógica que Centro de Configuración).",
            Kpi1Label = "Listo", Kpi1 = $"{pct}%", Kpi1Hint = $"{ok}/{flags.Length} bloques",
            Kpi2Label = "Fuentes / orígenes", Kpi2 = $"{sources:0} / {origins:0}",
            Kpi3Label = "Fondos / bóvedas", Kpi3 = $"{funds:0} / {vaults:0}",
            Insights = [$"Métodos de pago: {methods:0} · Categorías: {categories:0}.", "Abre SettingsMasterPage para el hub completo."],
            Actions =
            [
                new ModuleAction { Id = "account", Label = "Cuenta" },
                new ModuleAction { Id = "backups", Label = "Backups" },
                new ModuleAction { Id = "currency", Label = "Moneda", IsPrimary = true },
            ],
        };
    }

    /// <summary>
    /// Counts the database's own tables. Names starting with sqlite_ are excluded so SQLite's
    /// internal tables do not inflate the figure.
    /// </summary>
    private static async Task<ModuleListReadModel> LoadHelpSummaryAsync(SqliteConnection c, CancellationToken ct)
    {
        decimal tables = await ScalarAsync(c, "SELECT COUNT(*) FROM sqlite_master WHERE type='table' AND name NOT LIKE 'sqlite_%';", ct);
        return new ModuleListReadModel
        {
            Title = "Centro de Ayuda",
            Subtitle = "Ayuda del producto Galnovex365 (HelpCenterPage).",
            Kpi1Label = "Tablas SQLite", Kpi1 = tables.ToString("0"),
            Insights = ["Contenido editorial en LoadHelpCenter — no inventa KPIs financieros."],
            Actions = [new ModuleAction { Id = "open", Label = "Abrir ayuda", IsPrimary = true }],
        };
    }

    /// <summary>
    /// Wraps already-loaded rows in a list model whose first KPI is simply the row count and whose
    /// only action is the one passed in.
    /// </summary>
    private static ModuleListReadModel ShellList(string title, string subtitle, IReadOnlyList<ModuleListRow> rows, ModuleAction primary)
        => new()
        {
            Title = title,
            Subtitle = subtitle,
            Kpi1Label = "Registros",
            Kpi1 = rows.Count.ToString("0"),
            Rows = rows,
            Actions = [primary],
            Insights = [$"{title}: mismos use cases que Livewire 1.x."],
        };

    /// <summary>
    /// Returns one entry per calendar day, from days-1 days ago through today. Each entry pairs a
    /// Spanish "dd MMM" label with that day's summed amount. Min, max, best day and average are
    /// computed over days with a positive amount only. table and dateCol are spliced into the SQL
    /// text, so they must be valid column and table names.
    /// </summary>
    private static async Task<(IReadOnlyList<string> Labels, IReadOnlyList<double> Values, string Min, string Max, string Best, string Avg)> LoadDailyTrendAsync(
        SqliteConnection c, long userId, string table, string dateCol, int days, CancellationToken ct)
    {
        var labels = new List<string>();
        var values = new List<double>();
        var es = CultureInfo.GetCultureInfo("es-ES");
        // min starts at decimal.MaxValue so the first positive day always replaces it. max starts
        // at 0 because only amounts above zero are considered.
        decimal min = decimal.MaxValue, max = 0, sum = 0;
        string best = "—";
        int activeDays = 0;

        // A days value of zero or less is treated as 1, so the window always contains at least
        // today.
        int span = Math.Max(1, days);
        // SQLite date() yields yyyy-MM-dd text, so the >= $from comparison orders correctly as a
        // plain string comparison.
        string from = DateTime.Today.AddDays(-(span - 1)).ToString("yyyy-MM-dd");
        var map = new Dictionary<string, decimal>(StringComparer.Ordinal);
        try
        {
            await using var cmd = c.CreateCommand();
            cmd.CommandText = $"""
SELECT date({dateCol}) AS d, COALESCE(SUM(amount),0)
FROM {table}
WHERE user_id = $u AND date({dateCol}) >= $from
GROUP BY date({dateCol});
""";
            cmd.Parameters.AddWithValue("$u", userId);
            cmd.Parameters.AddWithValue("$from", from);
            await using var r = await cmd.ExecuteReaderAsync(ct);
            while (await r.ReadAsync(ct))
            {
                var key = r.GetValue(0)?.ToString() ?? "";
                // Only the first ten characters are kept as the key, so the key matches the
                // yyyy-MM-dd strings built in the loop below. Shorter or null values are dropped.
                if (key.Length >= 10) map[key[..10]] = Convert.ToDecimal(r.GetValue(1));
            }
        }
        catch { /* tabla opcional o fecha inválida */ }

        // Counting i down from span-1 to 0 emits the oldest day first. For example, days = 7
        // yields today-6 through today.
        for (int i = span - 1; i >= 0; i--)
        {
            var d = DateTime.Today.AddDays(-i);
            var key = d.ToString("yyyy-MM-dd");
            labels.Add(d.ToString("dd MMM", es));
            decimal amt = map.TryGetValue(key, out var v) ? v : 0;
            values.Add((double)amt);
            if (amt > 0)
            {
                activeDays++;
                sum += amt;
                if (amt < min) min = amt;
                // Using >= lets a later day with an equal maximum take over best. For example,
                // daily amounts 0, 50, 0, 80, 80 give min 50, max 80, best on the last day and an
                // average of 210/3 = 70.
                if (amt >= max)
                {
                    max = amt;
                    best = d.ToString("d MMM yyyy", es) + " · " + FormatKpiMoney(amt);
                }
            }
        }

        // With no positive day, min would still hold decimal.MaxValue, so it is reset here to show
        // zero.
        if (activeDays == 0) min = 0;
        var avgDaily = activeDays > 0 ? sum / activeDays : 0;
        return (labels, values, FormatKpiMoney(min == decimal.MaxValue ? 0 : min), FormatKpiMoney(max), best, FormatKpiMoney(avgDaily));
    }

    /// <summary>
    /// Keeps only the last days entries of a series from LoadDailyTrendAsync and recomputes the
    /// statistics with the same positive-only rules. Here best is built from the stored "dd MMM"
    /// label, because the full date is no longer available.
    /// </summary>
    private static (IReadOnlyList<string> Labels, IReadOnlyList<double> Values, string Min, string Max, string Best, string Avg) SliceTrend(
        (IReadOnlyList<string> Labels, IReadOnlyList<double> Values, string Min, string Max, string Best, string Avg) full,
        int days)
    {
        // days is clamped to the range 1 through the series length. For example, a 30-entry series
        // with days = 7 gives skip = 23, which keeps the last 7 entries.
        int d = Math.Max(1, Math.Min(days, full.Values.Count));
        int skip = full.Values.Count - d;
        var labels = full.Labels.Skip(skip).Take(d).ToList();
        var values = full.Values.Skip(skip).Take(d).ToList();
        decimal min = decimal.MaxValue, max = 0, sum = 0;
        string best = "—";
        int activeDays = 0;
        var es = CultureInfo.GetCultureInfo("es-ES");
        for (int i = 0; i < values.Count; i++)
        {
            decimal amt = (decimal)values[i];
            if (amt <= 0) continue;
            activeDays++;
            sum += amt;
            if (amt < min) min = amt;
            if (amt >= max) { max = amt; best = labels[i] + " · " + FormatKpiMoney(amt); }
        }
        if (activeDays == 0) min = 0;
        var avgDaily = activeDays > 0 ? sum / activeDays : 0;
        return (labels, values, FormatKpiMoney(min == decimal.MaxValue ? 0 : min), FormatKpiMoney(max), best, FormatKpiMoney(avgDaily));
    }

    /// <summary>
    /// An empty input returns an empty array. Otherwise the last days values are returned, clamped
    /// the same way as in SliceTrend.
    /// </summary>
    private static IReadOnlyList<double> SliceSpark(IReadOnlyList<double> values, int days)
    {
        if (values.Count == 0) return Array.Empty<double>();
        int d = Math.Max(1, Math.Min(days, values.Count));
        return values.Skip(values.Count - d).Take(d).ToList();
    }

    /// <summary>
    /// Same zero-filled daily sums as LoadDailyTrendAsync, but with no user filter. Instead,
    /// extraWhere is appended verbatim after the date condition, so it must be empty or start with
    /// AND. Only the values are returned, oldest first.
    /// </summary>
    private static async Task<IReadOnlyList<double>> LoadSparkFilteredAsync(
        SqliteConnection c, string table, string dateCol, string extraWhere, int days, CancellationToken ct)
    {
        int span = Math.Max(1, days);
        string from = DateTime.Today.AddDays(-(span - 1)).ToString("yyyy-MM-dd");
        var map = new Dictionary<string, decimal>(StringComparer.Ordinal);
        try
        {
            await using var cmd = c.CreateCommand();
            cmd.CommandText = $"""
SELECT date({dateCol}) AS d, COALESCE(SUM(amount),0)
FROM {table}
WHERE date({dateCol}) >= $from {extraWhere}
GROUP BY date({dateCol});
""";
            cmd.Parameters.AddWithValue("$from", from);
            await using var r = await cmd.ExecuteReaderAsync(ct);
            while (await r.ReadAsync(ct))
            {
                var key = r.GetValue(0)?.ToString() ?? "";
                if (key.Length >= 10) map[key[..10]] = Convert.ToDecimal(r.GetValue(1));
            }
        }
        catch { /* ignore */ }

        var outv = new List<double>(span);
        for (int i = span - 1; i >= 0; i--)
        {
            var d = DateTime.Today.AddDays(-i).ToString("yyyy-MM-dd");
            outv.Add(map.TryGetValue(d, out var v) ? (double)v : 0);
        }
        return outv;
    }

    /// <summary>
    /// Tries three parses in order: invariant round-trip format, then es-CO, then the current
    /// culture. Text that none of them accept is returned unchanged, and blank input shows "—".
    /// </summary>
    private static string FormatIncomeFecha(string? raw)
    {
        if (string.IsNullOrWhiteSpace(raw)) return "—";
        if (DateTime.TryParse(raw, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var dt)
            || DateTime.TryParse(raw, CultureInfo.GetCultureInfo("es-CO"), DateTimeStyles.None, out dt)
            || DateTime.TryParse(raw, out dt))
        {
            // Output uses es-CO "d MMM yyyy", with any periods removed that the culture puts in
            // abbreviated month names.
            return dt.ToString("d MMM yyyy", CultureInfo.GetCultureInfo("es-CO")).Replace(".", "", StringComparison.Ordinal);
        }
        return raw;
    }

    /// <summary>
    /// Matching is case-insensitive, but the fallback uses the original key with its first
    /// character upper-cased. For example, "defaulted" becomes "Defaulted".
    /// </summary>
    private static string DebtStatusLabel(string key)
        => key.ToLowerInvariant() switch
        {
            "active" => "Activa",
            "paid" => "Pagada",
            "closed" => "Cerrada",
            "overdue" => "Vencida",
            "paused" => "Pausada",
            "" => "—",
            _ => char.ToUpperInvariant(key[0]) + key[1..],
        };

    /// <summary>
    /// Produces exactly six monthly totals of debt_payment movements, from five months ago through
    /// the current month, oldest first.
    /// </summary>
    private static async Task<(IReadOnlyList<string> Labels, IReadOnlyList<double> Values)> QueryDebtMonthlySeriesAsync(
        SqliteConnection c,
        long userId,
        CancellationToken ct)
    {
        var es = CultureInfo.GetCultureInfo("es-CO");
        var labels = new List<string>(6);
        var values = new List<double>(6);
        var totals = new Dictionary<string, double>(StringComparer.Ordinal);

        try
        {
            await using var cmd = c.CreateCommand();
            // The SQL window starts at the first day of the month five months back, so it covers
            // the same six months as the loop below.
            cmd.CommandText = """
SELECT strftime('%Y-%m', occurred_at) AS ym, COALESCE(SUM(amount),0)
FROM capital_movements
WHERE user_id = $u
  AND movement_type = 'debt_payment'
  AND occurred_at >= date('now', 'start of month', '-5 months')
GROUP BY ym;
""";
            cmd.Parameters.AddWithValue("$u", userId);
            await using var r = await cmd.ExecuteReaderAsync(ct);
            while (await r.ReadAsync(ct))
            {
                var key = r.GetValue(0)?.ToString() ?? "";
                if (string.IsNullOrEmpty(key)) continue;
                totals[key] = Convert.ToDouble(r.GetValue(1));
            }
        }
        catch
        {
            /* ignore */
        }

        for (int i = 5; i >= 0; i--)
        {
            var d = DateTime.Today.AddMonths(-i);
            // Keys use the invariant culture so they match strftime('%Y-%m') text. Only the
            // visible label uses es-CO.
            var key = d.ToString("yyyy-MM", CultureInfo.InvariantCulture);
            labels.Add(d.ToString("MMM yyyy", es));
            values.Add(totals.TryGetValue(key, out var v) ? v : 0);
        }

        return (labels, values);
    }

    /// <summary>
    /// Returns up to 500 expenses for the requested period, newest first. Any failure returns an
    /// empty list instead of throwing.
    /// </summary>
    private static async Task<IReadOnlyList<ExpenseDetailRow>> QueryExpenseHistoryRowsAsync(
        SqliteConnection c,
        long userId,
        ExpenseListPeriodRequest period,
        CancellationToken ct)
    {
        try
        {
            await using var cmd = c.CreateCommand();
            var scope = BuildExpenseHistoryDateClause(period, out var ym);

            // Blank descriptions show as 'Gasto', and category falls back from category_group to
            // category to 'other'. A missing frequency is inferred from is_recurring. Template
            // rows are excluded. ReadExpenseDetailRowsFromCommandAsync receives the columns of
            // this SELECT, so changing their order or count changes what it reads.
            cmd.CommandText = $"""
SELECT e.id,
       COALESCE(NULLIF(e.description,''), 'Gasto'),
       COALESCE(NULLIF(e.category_group,''), NULLIF(e.category,''), 'other'),
       COALESCE(e.frequency, CASE WHEN COALESCE(e.is_recurring,0)=1 THEN 'monthly' ELSE 'one_time' END),
       e.spent_at,
       e.amount,
       COALESCE(e.currency, 'USD'),
       COALESCE(e.payment_status, ''),
       COALESCE(p.name, 'General'),
       COALESCE(e.is_recurring, 0)
FROM expenses e
LEFT JOIN projects p ON p.id = e.project_id
WHERE e.user_id = $u AND COALESCE(e.payment_status,'') != 'template'
  {scope}
ORDER BY e.spent_at DESC
LIMIT 500;
""";
            cmd.Parameters.AddWithValue("$u", userId);
            // @ym is bound only when the date clause references it. Binding it on the other paths
            // is not needed.
            if (ym != null)
                cmd.Parameters.AddWithValue("@ym", ym);

            return await ReadExpenseDetailRowsFromCommandAsync(cmd, ct);
        }
        catch
        {
            return Array.Empty<ExpenseDetailRow>();
        }
    }

    /// <summary>
    /// Three cases: AllDates adds no date filter; a positive Month and Year filter to that month;
    /// anything else, including a null period, filters to SQLite's current month.
    /// </summary>
    private static string BuildExpenseHistoryDateClause(ExpenseListPeriodRequest? period, out string? ym)
    {
        ym = null;
        if (period?.AllDates == true)
            return "";

        if (period?.Month is > 0 && period.Year > 0)
        {
            // D4 and D2 zero-padding produce the same yyyy-MM shape that strftime('%Y-%m')
            // returns. For example, month 3 becomes "03".
            ym = $"{period.Year:D4}-{period.Month:D2}";
            return " AND strftime('%Y-%m', e.spent_at) = @ym";
        }

        return " AND strftime('%Y-%m', e.spent_at) = strftime('%Y-%m', 'now')";
    }

    /// <summary>
    /// Mirrors the three cases of BuildExpenseHistoryDateClause so the heading matches the filter.
    /// The first letter is upper-cased because month names can be lower-case in the given culture.
    /// </summary>
    private static string BuildExpenseHistoryLabel(ExpenseListPeriodRequest? period, CultureInfo culture)
    {
        if (period?.AllDates == true)
            return "Todo el historial";
        if (period?.Month is > 0 && period.Year > 0)
        {
            var raw = new DateTime(period.Year, period.Month, 1).ToString("MMMM yyyy", culture);
            return char.ToUpper(raw[0], culture) + raw[1..];
        }

        var current = DateTime.Today.ToString("MMMM yyyy", culture);
        return "Movimientos de " + char.ToUpper(current[0], culture) + current[1..];
    }

    /// <summary>
    /// null and "other" or empty map to "Otros". Any other unknown key is shown as given.
    /// </summary>
    private static string ExpenseCategoryLabel(string key)
        => key?.ToLowerInvariant() switch
        {
            "housing" => "Vivienda",
            "food" => "Alimentación",
            "transport" => "Transporte",
            "services" => "Servicios",
            "business" => "Empresa",
            "trading" => "Trading",
            "health" => "Salud",
            "education" => "Educación",
            "entertainment" => "Entretenimiento",
            "technology" => "Tecnología",
            "taxes" => "Impuestos",
            "investment" => "Inversión",
            "necessary" => "Necesario",
            "variable" => "Variable",
            "luxury" => "Lujo",
            "other" or "" => "Otros",
            _ => key ?? "Otros",
        };

    /// <summary>
    /// Any key not listed, including null, gets the same default color. health and technology share
    /// a color.
    /// </summary>
    private static string ExpenseCategoryColor(string key)
        => key?.ToLowerInvariant() switch
        {
            "housing" => "#3B82F6",
            "food" => "#EF4444",
            "transport" => "#38BDF8",
            "services" => "#10B981",
            "business" => "#F59E0B",
            "trading" => "#8B5CF6",
            "health" => "#14B8A6",
            "education" => "#6366F1",
            "entertainment" => "#EC4899",
            "technology" => "#14B8A6",
            "taxes" => "#64748B",
            "investment" => "#6D5DF6",
            _ => "#94A3B8",
        };

    /// <summary>
    /// Synonyms such as biweekly and fortnightly collapse to one label. A blank or null key reads
    /// as "Único", and an unknown key is shown as given.
    /// </summary>
    private static string ExpenseFrequencyLabel(string? key)
        => key?.ToLowerInvariant() switch
        {
            "weekly" => "Semanal",
            "biweekly" or "fortnightly" => "Quincenal",
            "monthly" => "Mensual",
            "yearly" or "annual" => "Anual",
            "daily" => "Diario",
            "one_time" or "once" => "Único",
            _ => string.IsNullOrWhiteSpace(key) ? "Único" : key,
        };

    /// <summary>
    /// A blank or null status shows "—", and an unknown status is shown as given.
    /// </summary>
    private static string ExpenseStatusLabel(string? key)
        => key?.ToLowerInvariant() switch
        {
            "paid" => "Pagado",
            "pending" => "Pendiente",
            "scheduled" => "Programado",
            "due_soon" => "Por vencer",
            "cancelled" or "canceled" => "Cancelado",
            "template" => "Plantilla",
            _ => string.IsNullOrWhiteSpace(key) ? "—" : key,
        };

    /// <summary>
    /// Formats in the currency held by DisplayCurrency.Value, using COP when it is null.
    /// </summary>
    private static string FormatKpiMoney(decimal v) => GalnovexMoneyFormatter.FormatKpi(v, DisplayCurrency.Value ?? "COP");

    /// <summary>Moneda preferida del usuario (<c>currency_settings.base_currency</c>, fallback COP).</summary>
    private static async Task<string> ReadBaseCurrencyAsync(SqliteConnection c, long userId, CancellationToken ct)
    {
        // Only SqliteException is caught here. A missing row, a non-string value or blank text all
        // fall through to "COP".
        try
        {
            await using var cmd = c.CreateCommand();
            cmd.CommandText = "SELECT COALESCE(base_currency, 'COP') FROM currency_settings WHERE user_id = $u LIMIT 1;";
            cmd.Parameters.AddWithValue("$u", userId);
            if (await cmd.ExecuteScalarAsync(ct).ConfigureAwait(false) is string s && !string.IsNullOrWhiteSpace(s))
                return s.Trim().ToUpperInvariant();
        }
        catch (SqliteException) { /* tabla opcional */ }
        return "COP";
    }

    /// <summary>Convierte <paramref name="amount"/> de <paramref name="fromCurrency"/> a la moneda del usuario para mostrar.</summary>
    private static async Task<decimal> ToDisplayAsync(decimal amount, string fromCurrency, CancellationToken ct)
    {
        // The target currency comes from the same DisplayCurrency value that FormatKpiMoney uses,
        // so converted amounts and their formatting agree.
        var to = DisplayCurrency.Value ?? "COP";
        var from = string.IsNullOrWhiteSpace(fromCurrency) ? "COP" : fromCurrency.Trim().ToUpperInvariant();
        // An equal currency pair (compared case-insensitively), a missing conversion service or a
        // null conversion result all return the amount unconverted.
        if (string.Equals(from, to, StringComparison.OrdinalIgnoreCase)) return amount;
        if (_currencySvc is null) return amount;
        return (await _currencySvc.ConvertAsync(1, amount, from, to, ct).ConfigureAwait(false))?.Amount ?? amount;
    }

    /// <summary>
    /// When previous is zero or below, the result is 100 if current is positive, and 0 otherwise.
    /// Otherwise it is the change rounded to one decimal. For example, 150 against 120 gives 25.0.
    /// </summary>
    private static float? Pct(decimal current, decimal previous)
    {
        if (previous <= 0) return current > 0 ? 100f : 0f;
        return (float)Math.Round((double)((current - previous) / previous * 100), 1);
    }

    /// <summary>
    /// Zero counts as a decrease. For example, 0 gives "↓ 0.0% vs mes anterior" and 25 gives "↑
    /// 25.0% vs mes anterior". A null delta gives no label.
    /// </summary>
    private static string? DeltaLabel(float? delta)
        => delta is null ? null : (delta <= 0 ? "↓ " : "↑ ") + Math.Abs((double)delta).ToString("0.0") + "% vs mes anterior";
}
