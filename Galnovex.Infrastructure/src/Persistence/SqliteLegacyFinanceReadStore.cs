/*
 * Builds the dashboard read model from the SQLite database written by the 1.x app, running only
 * SELECT queries against it. LoadDashboardAsync resolves the selected period to a date range,
 * opens one connection and resolves the active user id. It then calls each private reader in turn
 * on that same connection, passing the user id and range. The snapshot feeds the period KPIs and
 * the goals feed the upcoming-dues list, so those reads must stay ahead of their consumers. Core
 * readers throw into a single catch that returns an error model, while optional sections go
 * through Safe* wrappers that fall back to empty values.
 */
using System.Data.Common;
using System.Globalization;
using Galnovex.Application.Abstractions;
using Galnovex.Application.Projects;
using Galnovex.Application.Finance;
using Galnovex.Application.ReadModels;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;

namespace Galnovex.Infrastructure.Persistence;

/// <summary>
/// Read-only bridge to the migrated v1 SQLite database.
/// 2.0 reads what 1.x already wrote.
/// </summary>
public sealed class SqliteLegacyFinanceReadStore : ILegacyFinanceReadStore
{
    /// <summary>
    /// Fixed order of the seven expense rows. ReadExpenseCategoriesAsync emits one row per key in
    /// this order even when its amount is zero. NormalizeExpenseCategoryKey and
    /// ExpenseCategoryLabel must recognise the same keys, or sums would land in 'other' and show
    /// the 'Otro' label.
    /// </summary>
    private static readonly string[] ExpenseCategoryOrder =
    [
        "necessary",
        "variable",
        "luxury",
        "investment",
        "wealth",
        "emergency",
        "other",
    ];

    private readonly SqliteConnectionFactory _factory;
    private readonly IAppDataPaths _paths;
    /// <summary>
    /// Used only to ask whether an enabled cloud connection has a stored credential sidecar; every
    /// other value comes from the SQLite connection.
    /// </summary>
    private readonly ICloudSyncStore _cloudSyncStore;
    private readonly ILogger<SqliteLegacyFinanceReadStore> _logger;

    public SqliteLegacyFinanceReadStore(
        SqliteConnectionFactory factory,
        IAppDataPaths paths,
        ICloudSyncStore cloudSyncStore,
        ILogger<SqliteLegacyFinanceReadStore> logger)
    {
        _factory = factory;
        _paths = paths;
        _cloudSyncStore = cloudSyncStore;
        _logger = logger;
    }

    /// <summary>
    /// A missing database file and a failed core read both come back as a model rather than an
    /// exception. A missing file gives DatabaseFound false; a failed read gives DatabaseFound true
    /// with ErrorMessage set. A null period means the current month.
    /// </summary>
    public async Task<LiveDashboardReadModel> LoadDashboardAsync(
        FinancePeriodSelection? period = null,
        CancellationToken cancellationToken = default)
    {
        // Formats today as a Spanish long date (weekday, day, month name, year). The weekday comes
        // out in lowercase, so the next line upper-cases only the first character.
        var today = DateTime.Now.ToString("dddd, d 'de' MMMM 'de' yyyy", new CultureInfo("es-ES"));
        today = char.ToUpper(today[0], new CultureInfo("es-ES")) + today[1..];

        var selection = period ?? FinancePeriodSelection.CurrentMonth();
        // The range is anchored on today's date, so relative periods such as the current month are
        // measured from when the dashboard loads. from and to drive the income, expense and
        // category queries, while the period key also picks the trend shape.
        var dashboardAnchor = DateOnly.FromDateTime(DateTime.Today);
        var (from, to, periodHint) = ProjectsPeriodFilter.ResolveRange(
            selection.PeriodKey,
            selection.Year,
            selection.SubPeriod,
            dashboardAnchor);

        // Without a database file nothing is opened. The returned model carries only source, path,
        // date label and an instruction message, leaving every data section at its default.
        if (!_paths.DatabaseExists)
        {
            return new LiveDashboardReadModel
            {
                DatabaseFound = false,
                SourceLabel = _paths.DatabaseSourceLabel,
                DatabasePath = _paths.DatabasePath,
                TodayLabel = today,
                ErrorMessage = "No hay base 1.x. Instala/abre Galnovex365 1.x o copia database.sqlite a %APPDATA%\\galnovex365\\database\\.",
            };
        }

        try
        {
            // One connection is shared by every reader below, which run one after another. It is
            // disposed when the try block ends, including on failure.
            await using var connection = _factory.OpenReadOnly();
            // Resolved once here and passed to most readers. ReadProjectsAsync,
            // ReadBaseCurrencyAsync and SafeReadSetupAsync resolve it again on their own.
            var userId = await SqliteCurrentUser.ResolveReadOnlyAsync(connection, cancellationToken).ConfigureAwait(false);
            // Must run before ReadPeriodAsync, which takes net worth and debts from it, and before
            // the currency choice further down.
            var snapshot = await ReadSnapshotAsync(connection, cancellationToken);
            // These core reads are not wrapped. An exception in any of them, such as a missing
            // table, skips every later read and lands in the catch below.
            var periodKpis = await ReadPeriodAsync(connection, snapshot, userId, from, to, selection.Year, cancellationToken);
            var funds = await ReadFundsAsync(connection, userId, cancellationToken);
            var goals = await ReadGoalsAsync(connection, userId, cancellationToken);
            var debts = await ReadDebtsAsync(connection, userId, cancellationToken);
            var cash = await ReadRecentCashAsync(connection, userId, cancellationToken);
            var trend = await ReadTrendAsync(connection, userId, selection.PeriodKey, from, to, cancellationToken);
            var expenses = await ReadExpenseCategoriesAsync(connection, userId, from, to, cancellationToken);
            // Optional lists: a failure here is logged at debug level and replaced with an empty
            // list, so the rest of the dashboard still loads.
            var projects = await SafeReadAsync(() => ReadProjectsAsync(connection, cancellationToken));
            var habits = await SafeReadAsync(() => ReadHabitsAsync(connection, userId, cancellationToken));
            // Takes the goals already read above, so goal deadlines can be mixed into the upcoming
            // list without a second query.
            var upcoming = await SafeReadAsync(() => ReadUpcomingDuesAsync(connection, userId, goals, cancellationToken));
            var setup = await SafeReadSetupAsync(connection, cancellationToken);
            var backup = await SafeReadBackupSyncAsync(connection, cancellationToken);
            var user = await SafeScalarAsync(() => ReadUserNameAsync(connection, userId, cancellationToken), "Usuario");
            // The snapshot currency wins when a snapshot exists. Its query already COALESCEs to
            // 'USD', so the base-currency lookup runs only when the snapshot table has no rows.
            var currency = snapshot?.Currency ?? await SafeScalarAsync(() => ReadBaseCurrencyAsync(connection, cancellationToken), "USD");

            return new LiveDashboardReadModel
            {
                DatabaseFound = true,
                SourceLabel = _paths.DatabaseSourceLabel,
                DatabasePath = _paths.DatabasePath,
                TodayLabel = today,
                PeriodHint = periodHint,
                UserDisplayName = user,
                BaseCurrency = currency,
                Snapshot = snapshot,
                Period = periodKpis,
                Funds = funds,
                Goals = goals,
                Debts = debts,
                RecentCash = cash,
                UpcomingDues = upcoming,
                Trend = trend,
                ExpenseCategories = expenses,
                Projects = projects,
                Habits = habits,
                Setup = setup,
                BackupSync = backup,
            };
        }
        catch (Exception ex)
        {
            // The exception message becomes the model's ErrorMessage.
            _logger.LogError(ex, "Read-only SQLite load failed");
            // The setup section is still filled with the empty readiness checklist at zero
            // progress, so the UI can list every item as unconfigured instead of showing an empty
            // panel.
            var emptyReadiness = InitialSetupReadinessReader.EmptyPanel();
            return new LiveDashboardReadModel
            {
                DatabaseFound = true,
                SourceLabel = _paths.DatabaseSourceLabel,
                DatabasePath = _paths.DatabasePath,
                TodayLabel = today,
                ErrorMessage = ex.Message,
                Setup = new SetupProgress
                {
                    Complete = false,
                    Configured = 0,
                    Total = emptyReadiness.Total,
                    Percentage = 0,
                    Items = emptyReadiness.Items,
                },
            };
        }
    }

    /// <summary>
    /// Wraps an optional list read. Any exception, cancellation included, is logged at debug level
    /// and turned into an empty array, so callers get no null list from this wrapper.
    /// </summary>
    private async Task<IReadOnlyList<T>> SafeReadAsync<T>(Func<Task<IReadOnlyList<T>>> factory)
    {
        try
        {
            return await factory();
        }
        catch (Exception ex)
        {
            _logger.LogDebug(ex, "Optional dashboard list skipped");
            return Array.Empty<T>();
        }
    }

    /// <summary>
    /// Returns the factory's string, or the fallback when the string is null, empty or whitespace,
    /// or when the call throws. Failures are not logged. For example, a users row whose name is
    /// NULL becomes 'Usuario'.
    /// </summary>
    private async Task<string> SafeScalarAsync(Func<Task<string>> factory, string fallback)
    {
        try
        {
            var value = await factory();
            return string.IsNullOrWhiteSpace(value) ? fallback : value;
        }
        catch
        {
            return fallback;
        }
    }

    /// <summary>
    /// Reads only the newest snapshot row, ordered by date and then by id to break ties on the same
    /// date. Returns null when the table is empty. Nullable amounts stay null rather than becoming
    /// zero, and currency defaults to 'USD' in SQL.
    /// </summary>
    private static async Task<SnapshotStrip?> ReadSnapshotAsync(SqliteConnection connection, CancellationToken ct)
    {
        await using var cmd = connection.CreateCommand();
        cmd.CommandText = """
SELECT snapshot_date, net_worth, cash_flow, total_debts, available_capital, COALESCE(currency, 'USD')
FROM financial_snapshots
ORDER BY snapshot_date DESC, id DESC
LIMIT 1;
""";
        await using var reader = await cmd.ExecuteReaderAsync(ct);
        if (!await reader.ReadAsync(ct))
        {
            return null;
        }

        return new SnapshotStrip
        {
            SnapshotDate = reader.IsDBNull(0) ? null : reader.GetString(0),
            NetWorth = reader.IsDBNull(1) ? null : reader.GetDecimal(1),
            CashFlow = reader.IsDBNull(2) ? null : reader.GetDecimal(2),
            TotalDebts = reader.IsDBNull(3) ? null : reader.GetDecimal(3),
            AvailableCapital = reader.IsDBNull(4) ? null : reader.GetDecimal(4),
            Currency = reader.GetString(5),
        };
    }

    /// <summary>
    /// Computes the KPI strip. The Month* fields cover the resolved from..to range, which may be a
    /// quarter or a year. YearIncome covers the whole calendar year given, matched on the
    /// four-digit year of received_at.
    /// </summary>
    private static async Task<PeriodKpis> ReadPeriodAsync(
        SqliteConnection connection,
        SnapshotStrip? snap,
        long userId,
        DateOnly from,
        DateOnly to,
        int calendarYear,
        CancellationToken ct)
    {
        decimal monthIncome = 0;
        decimal yearIncome = 0;
        decimal monthExpenses = 0;
        var reserved = 0m;
        // Dates are sent as yyyy-MM-dd text so they compare correctly with SQLite's date() output
        // in BETWEEN, which includes both ends.
        var fromStr = from.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        var toStr = to.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        var yearStr = calendarYear.ToString(CultureInfo.InvariantCulture);

        await using (var cmd = connection.CreateCommand())
        {
            // Three independent sums in one round trip. COALESCE turns an empty set into 0, so
            // GetDecimal does not meet NULL.
            cmd.CommandText = """
SELECT
  COALESCE((SELECT SUM(amount) FROM incomes
            WHERE user_id = $u AND date(received_at) BETWEEN $from AND $to), 0),
  COALESCE((SELECT SUM(amount) FROM incomes
            WHERE user_id = $u AND strftime('%Y', received_at) = $y), 0),
  COALESCE((SELECT SUM(amount) FROM expenses
            WHERE user_id = $u AND date(spent_at) BETWEEN $from AND $to), 0);
""";
            cmd.Parameters.AddWithValue("$u", userId);
            cmd.Parameters.AddWithValue("$from", fromStr);
            cmd.Parameters.AddWithValue("$to", toStr);
            cmd.Parameters.AddWithValue("$y", yearStr);
            await using var reader = await cmd.ExecuteReaderAsync(ct);
            if (await reader.ReadAsync(ct))
            {
                monthIncome = reader.GetDecimal(0);
                yearIncome = reader.GetDecimal(1);
                monthExpenses = reader.GetDecimal(2);
            }
        }

        // Vault reserves are optional. If the vault tables are missing or the query fails,
        // reserved stays 0 and the error is swallowed.
        try
        {
            await using var cmd = connection.CreateCommand();
            cmd.CommandText = """
SELECT COALESCE(SUM(m.amount), 0)
FROM money_vault_movements m
INNER JOIN money_vaults v ON v.id = m.money_vault_id
WHERE v.user_id = $u;
""";
            cmd.Parameters.AddWithValue("$u", userId);
            // SUM is already COALESCEd to 0; the null and DBNull checks guard the scalar before
            // conversion.
            var res = await cmd.ExecuteScalarAsync(ct);
            if (res != null && res is not DBNull)
            {
                reserved = Convert.ToDecimal(res);
            }
        }
        catch
        {
        }

        // Without a snapshot, both values fall back to 0. TotalAssets adds debts back onto net
        // worth: net worth 1000 and debts 400 give assets of 1400. PendingUtility is reported as 0
        // here.
        var netWorth = snap?.NetWorth ?? 0;
        var debts = snap?.TotalDebts ?? 0;
        return new PeriodKpis
        {
            MonthIncome = monthIncome,
            YearIncome = yearIncome,
            MonthExpenses = monthExpenses,
            PendingUtility = 0,
            TotalAssets = netWorth + debts,
            ReservedVaults = reserved,
        };
    }


    /// <summary>
    /// Builds one point per month from BuildTrendMonths, running a separate query per month that
    /// sums incomes and expenses in that yyyy-MM. Labels are English three-letter month names.
    /// Savings is a running total of positive cash flow only: flows of 100, -50 and 30 give savings
    /// of 100, 100 and 130. A negative month adds nothing and does not reduce the total.
    /// </summary>
    private static async Task<TrendSeries> ReadTrendAsync(
        SqliteConnection connection,
        long userId,
        string periodKey,
        DateOnly from,
        DateOnly to,
        CancellationToken ct)
    {
        var labels = new List<string>();
        var income = new List<double>();
        var expenses = new List<double>();
        var cashFlow = new List<double>();
        var savings = new List<double>();
        double accumulated = 0;
        var culture = CultureInfo.GetCultureInfo("en-US");

        var months = BuildTrendMonths(periodKey, from, to);
        foreach (var monthStart in months)
        {
            // monthKey has the same form as strftime('%Y-%m') output, so each month is matched by
            // text equality.
            var monthKey = monthStart.ToString("yyyy-MM", CultureInfo.InvariantCulture);
            labels.Add(monthStart.ToString("MMM", culture));
            await using var cmd = connection.CreateCommand();
            cmd.CommandText = """
SELECT
  COALESCE((SELECT SUM(amount) FROM incomes
            WHERE user_id = $u AND strftime('%Y-%m', received_at) = $m), 0),
  COALESCE((SELECT SUM(amount) FROM expenses
            WHERE user_id = $u AND strftime('%Y-%m', spent_at) = $m), 0);
""";
            cmd.Parameters.AddWithValue("$u", userId);
            cmd.Parameters.AddWithValue("$m", monthKey);
            // The scalar-subquery SELECT returns one row even when nothing matches. The else
            // branch only keeps the five series aligned if no row comes back.
            await using var reader = await cmd.ExecuteReaderAsync(ct);
            if (await reader.ReadAsync(ct))
            {
                var inc = (double)reader.GetDecimal(0);
                var exp = (double)reader.GetDecimal(1);
                var flow = inc - exp;
                income.Add(inc);
                expenses.Add(exp);
                cashFlow.Add(flow);
                accumulated += Math.Max(0, flow);
                savings.Add(accumulated);
            }
            else
            {
                income.Add(0);
                expenses.Add(0);
                cashFlow.Add(0);
                savings.Add(accumulated);
            }
        }

        return new TrendSeries
        {
            Labels = labels,
            Income = income,
            Expenses = expenses,
            CashFlow = cashFlow,
            Savings = savings,
        };
    }

    /// <summary>
    /// The keys quarter, semester and year list every month from from's month to to's month
    /// inclusive, so a range from April to June gives April, May and June. Any other key, including
    /// null or 'month', gives the six months ending with to's month, so a month view in March shows
    /// October through March.
    /// </summary>
    private static IReadOnlyList<DateTime> BuildTrendMonths(string periodKey, DateOnly from, DateOnly to)
    {
        var key = (periodKey ?? "month").Trim().ToLowerInvariant();
        if (key is "quarter" or "semester" or "year")
        {
            var list = new List<DateTime>();
            var cursor = new DateTime(from.Year, from.Month, 1);
            var end = new DateTime(to.Year, to.Month, 1);
            while (cursor <= end)
            {
                list.Add(cursor);
                cursor = cursor.AddMonths(1);
            }

            return list;
        }

        var anchor = new DateTime(to.Year, to.Month, 1);
        return Enumerable
            .Range(0, 6)
            .Select(i => anchor.AddMonths(i - 5))
            .ToList();
    }

    /// <summary>
    /// Sums paid expenses in the range per category and returns exactly seven rows in
    /// ExpenseCategoryOrder. A NULL payment_status counts as paid, and a NULL or blank category
    /// counts as 'other'.
    /// </summary>
    private static async Task<IReadOnlyList<ExpenseCategoryRow>> ReadExpenseCategoriesAsync(
        SqliteConnection connection,
        long userId,
        DateOnly from,
        DateOnly to,
        CancellationToken ct)
    {
        var fromStr = from.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        var toStr = to.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        const string sql = """
SELECT lower(COALESCE(NULLIF(trim(category), ''), 'other')) AS cat_key,
       SUM(amount) AS total
FROM expenses
WHERE user_id = $u
  AND lower(COALESCE(payment_status, 'paid')) = 'paid'
  AND date(spent_at) BETWEEN $from AND $to
GROUP BY cat_key;
""";

        await using var cmd = connection.CreateCommand();
        cmd.CommandText = sql;
        cmd.Parameters.AddWithValue("$u", userId);
        cmd.Parameters.AddWithValue("$from", fromStr);
        cmd.Parameters.AddWithValue("$to", toStr);

        // SQL groups by the raw lowered text, so several groups can normalise to one key. For
        // example, 'lujo' and 'luxury' both land in 'luxury', and the dictionary adds such groups
        // together.
        var buckets = new Dictionary<string, decimal>(StringComparer.OrdinalIgnoreCase);
        await using (var reader = await cmd.ExecuteReaderAsync(ct))
        {
            while (await reader.ReadAsync(ct))
            {
                var key = NormalizeExpenseCategoryKey(reader.GetString(0));
                var amount = reader.GetDecimal(1);
                buckets[key] = buckets.TryGetValue(key, out var prev) ? prev + amount : amount;
            }
        }

        // Every key normalises to one of the seven ordered keys, so the row percentages add up to
        // about 100. With necessary at 300 and luxury at 100, the total is 400, giving 75.0 and
        // 25.0 and 0 for every other row. A total of zero or less gives 0 percent on every row.
        var totalMonth = buckets.Values.Sum();
        var rows = new List<ExpenseCategoryRow>(ExpenseCategoryOrder.Length);
        foreach (var key in ExpenseCategoryOrder)
        {
            var amount = buckets.TryGetValue(key, out var v) ? v : 0m;
            rows.Add(new ExpenseCategoryRow
            {
                Label = ExpenseCategoryLabel(key),
                Amount = amount,
                Percent = totalMonth <= 0
                    ? 0
                    : Math.Round((double)(amount / totalMonth * 100m), 1),
            });
        }

        return rows;
    }

    /// <summary>
    /// Maps the English keys and the Spanish names, with or without accents, to the seven English
    /// keys; anything unrecognised becomes 'other'. Input is trimmed and lower-cased first, so '
    /// Lujo ' maps to 'luxury'.
    /// </summary>
    private static string NormalizeExpenseCategoryKey(string raw)
    {
        var key = (raw ?? "other").Trim().ToLowerInvariant();
        return key switch
        {
            "necessary" or "emergency" or "variable" or "luxury" or "wealth" or "investment" or "other" => key,
            "necesario" or "gasto basico mensual" or "gasto básico mensual" => "necessary",
            "gasto variable" => "variable",
            "gasto extraordinario" or "lujo" => "luxury",
            "inversion" or "inversión" => "investment",
            "patrimonio" => "wealth",
            "emergencia" => "emergency",
            _ => "other",
        };
    }

    /// <summary>
    /// Spanish display label for each key. 'other' and any unknown key fall to 'Otro'.
    /// </summary>
    private static string ExpenseCategoryLabel(string key) => key switch
    {
        "necessary" => "Gasto Básico Mensual",
        "variable" => "Gasto Variable",
        "luxury" => "Gasto Extraordinario",
        "investment" => "Inversión",
        "wealth" => "Patrimonio",
        "emergency" => "Emergencia",
        _ => "Otro",
    };

    /// <summary>
    /// Lists up to five in-progress projects, newest start date first. The user id is resolved
    /// again here because this reader is called without it. The status filter treats NULL as
    /// in_progress, so projects with no status appear too.
    /// </summary>
    private static async Task<IReadOnlyList<ProjectRow>> ReadProjectsAsync(
        SqliteConnection connection,
        CancellationToken ct)
    {
        var userId = await SqliteCurrentUser.ResolveReadOnlyAsync(connection, ct).ConfigureAwait(false);
        await using var cmd = connection.CreateCommand();
        cmd.CommandText = """
SELECT name,
       COALESCE(client, ''),
       lower(COALESCE(status, 'in_progress')),
       COALESCE(quote_amount, 0),
       COALESCE(expenses_amount, 0),
       COALESCE(utility_amount, 0)
FROM projects
WHERE user_id = $u
  AND lower(COALESCE(status, 'in_progress')) = 'in_progress'
ORDER BY start_date DESC, updated_at DESC, id DESC
LIMIT 5;
""";
        cmd.Parameters.AddWithValue("$u", userId);
        var list = new List<ProjectRow>();
        await using var reader = await cmd.ExecuteReaderAsync(ct);
        while (await reader.ReadAsync(ct))
        {
            var status = reader.IsDBNull(2) ? "in_progress" : reader.GetString(2);
            var quote = reader.GetDecimal(3);
            var utility = reader.GetDecimal(5);
            // Margin is utility over quote as a percentage to one decimal, so a quote of 2000 with
            // a utility of 500 gives 25.0. A zero or negative quote gives 0 instead of dividing.
            var margin = quote > 0 ? Math.Round((double)(utility / quote) * 100, 1) : 0;
            // Only the first element of the resolved tuple is kept, as the display status.
            var (resolvedStatus, _, _, _) = ProjectOperationalStatus.Resolve(status);
            list.Add(new ProjectRow
            {
                Name = reader.GetString(0),
                Client = reader.GetString(1),
                Status = resolvedStatus,
                Quote = quote,
                Costs = reader.GetDecimal(4),
                Utility = utility,
                MarginPercent = margin,
            });
        }

        return list;
    }

    /// <summary>
    /// Returns up to eight habits in sort order, each with a meta string of target and unit. If
    /// target_value is NULL the whole concatenation is NULL and COALESCE yields an empty string. A
    /// NULL unit leaves the number followed by a space, such as '5 '.
    /// </summary>
    private static async Task<IReadOnlyList<HabitRow>> ReadHabitsAsync(
        SqliteConnection connection,
        long userId,
        CancellationToken ct)
    {
        await using var cmd = connection.CreateCommand();
        cmd.CommandText = """
SELECT name, COALESCE(CAST(target_value AS TEXT) || ' ' || COALESCE(unit, ''), '')
FROM habits
WHERE user_id = $u
ORDER BY sort_order ASC, name ASC
LIMIT 8;
""";
        cmd.Parameters.AddWithValue("$u", userId);
        var list = new List<HabitRow>();
        await using var reader = await cmd.ExecuteReaderAsync(ct);
        while (await reader.ReadAsync(ct))
        {
            list.Add(new HabitRow
            {
                Name = reader.GetString(0),
                Meta = reader.IsDBNull(1) ? "" : reader.GetString(1),
            });
        }

        return list;
    }

    /// <summary>
    /// A missing user row gives null and so 'Usuario'. A NULL name comes back as DBNull, whose text
    /// is empty, and SafeScalarAsync then replaces it with its own fallback.
    /// </summary>
    private static async Task<string> ReadUserNameAsync(SqliteConnection connection, long userId, CancellationToken ct)
    {
        await using var cmd = connection.CreateCommand();
        cmd.CommandText = "SELECT name FROM users WHERE id = $u;";
        cmd.Parameters.AddWithValue("$u", userId);
        var result = await cmd.ExecuteScalarAsync(ct);
        return result?.ToString() ?? "Usuario";
    }

    /// <summary>
    /// Prefers a non-blank base currency set for the active user, then the lowest-id non-blank
    /// setting of any user. The value is returned trimmed and upper-cased, so ' cop ' becomes
    /// 'COP'. Any error, or no matching row, gives 'COP'.
    /// </summary>
    private static async Task<string> ReadBaseCurrencyAsync(SqliteConnection connection, CancellationToken ct)
    {
        try
        {
            var userId = await SqliteCurrentUser.ResolveReadOnlyAsync(connection, ct).ConfigureAwait(false);
            await using (var forUser = connection.CreateCommand())
            {
                forUser.CommandText = """
SELECT base_currency FROM currency_settings
WHERE user_id = $u AND base_currency IS NOT NULL AND TRIM(base_currency) != ''
LIMIT 1;
""";
                forUser.Parameters.AddWithValue("$u", userId);
                // The pattern accepts only a string result, so DBNull or a non-text value falls
                // through to the next query.
                if (await forUser.ExecuteScalarAsync(ct).ConfigureAwait(false) is string scopedUser
                    && !string.IsNullOrWhiteSpace(scopedUser))
                {
                    return scopedUser.Trim().ToUpperInvariant();
                }
            }

            await using var any = connection.CreateCommand();
            any.CommandText = """
SELECT base_currency FROM currency_settings
WHERE base_currency IS NOT NULL AND TRIM(base_currency) != ''
ORDER BY id ASC LIMIT 1;
""";
            if (await any.ExecuteScalarAsync(ct).ConfigureAwait(false) is string scopedAny
                && !string.IsNullOrWhiteSpace(scopedAny))
            {
                return scopedAny.Trim().ToUpperInvariant();
            }
        }
        catch
        {
            // COP por defecto en 2.0 (import 1.x a veces no rellena currency_settings).
        }

        return "COP";
    }

    /// <summary>
    /// Lists up to 50 funds that are not soft-deleted, meaning deleted_at is NULL or empty. Each
    /// fund's balance is the balance_after of its latest capital movement whose target_type
    /// contains 'CapitalFund', ordered by occurred_at and then id. A fund with no movements gets a
    /// null balance rather than 0.
    /// </summary>
    private static async Task<IReadOnlyList<FundRow>> ReadFundsAsync(SqliteConnection connection, long userId, CancellationToken ct)
    {
        const string sql = """
SELECT f.id, f.name, f.color,
       (
         SELECT m.balance_after
         FROM capital_movements m
         WHERE m.target_id = f.id
           AND m.target_type LIKE '%CapitalFund%'
         ORDER BY m.occurred_at DESC, m.id DESC
         LIMIT 1
       ) AS balance_after
FROM capital_funds f
WHERE f.user_id = $u
  AND (f.deleted_at IS NULL OR f.deleted_at = '')
ORDER BY f.sort_order ASC, f.name ASC
LIMIT 50;
""";
        await using var cmd = connection.CreateCommand();
        cmd.CommandText = sql;
        cmd.Parameters.AddWithValue("$u", userId);

        var list = new List<FundRow>();
        await using var reader = await cmd.ExecuteReaderAsync(ct);
        while (await reader.ReadAsync(ct))
        {
            list.Add(new FundRow
            {
                Id = reader.GetInt64(0),
                Name = reader.GetString(1),
                Color = reader.IsDBNull(2) ? null : reader.GetString(2),
                BalanceAfter = reader.IsDBNull(3) ? null : reader.GetDecimal(3),
            });
        }

        return list;
    }

    /// <summary>
    /// Lists up to 50 non-deleted goals with dated goals first, because 'target_date IS NULL' sorts
    /// false before true; ties go by date, then title. Missing amounts become 0 and a missing
    /// currency becomes 'USD'. TargetDate stays raw text and is parsed later by
    /// ReadUpcomingDuesAsync.
    /// </summary>
    private static async Task<IReadOnlyList<GoalRow>> ReadGoalsAsync(SqliteConnection connection, long userId, CancellationToken ct)
    {
        const string sql = """
SELECT id, title, COALESCE(current_amount, 0), COALESCE(target_amount, 0),
       COALESCE(status, ''), COALESCE(currency, 'USD'), target_date
FROM goals
WHERE user_id = $u
  AND (deleted_at IS NULL OR deleted_at = '')
ORDER BY target_date IS NULL, target_date ASC, title ASC
LIMIT 50;
""";
        await using var cmd = connection.CreateCommand();
        cmd.CommandText = sql;
        cmd.Parameters.AddWithValue("$u", userId);

        var list = new List<GoalRow>();
        await using var reader = await cmd.ExecuteReaderAsync(ct);
        while (await reader.ReadAsync(ct))
        {
            list.Add(new GoalRow
            {
                Id = reader.GetInt64(0),
                Title = reader.GetString(1),
                CurrentAmount = reader.GetDecimal(2),
                TargetAmount = reader.GetDecimal(3),
                Status = reader.GetString(4),
                Currency = reader.GetString(5),
                TargetDate = reader.IsDBNull(6) ? null : reader.GetString(6),
            });
        }

        return list;
    }

    /// <summary>
    /// Lists up to 50 debts, highest priority first and then largest remaining balance. A NULL
    /// balance, status, priority or currency is replaced in SQL with 0, '', 0 or 'USD'.
    /// </summary>
    private static async Task<IReadOnlyList<DebtRow>> ReadDebtsAsync(SqliteConnection connection, long userId, CancellationToken ct)
    {
        const string sql = """
SELECT id, creditor, COALESCE(remaining_balance, 0), COALESCE(status, ''),
       COALESCE(priority, 0), COALESCE(currency, 'USD')
FROM debts
WHERE user_id = $u
ORDER BY priority DESC, remaining_balance DESC
LIMIT 50;
""";
        await using var cmd = connection.CreateCommand();
        cmd.CommandText = sql;
        cmd.Parameters.AddWithValue("$u", userId);

        var list = new List<DebtRow>();
        await using var reader = await cmd.ExecuteReaderAsync(ct);
        while (await reader.ReadAsync(ct))
        {
            list.Add(new DebtRow
            {
                Id = reader.GetInt64(0),
                Creditor = reader.GetString(1),
                RemainingBalance = reader.GetDecimal(2),
                Status = reader.GetString(3),
                Priority = reader.GetInt32(4),
                Currency = reader.GetString(5),
            });
        }

        return list;
    }

    /// <summary>
    /// Merges incomes and expenses into one feed of the 40 most recent events, ordered by their raw
    /// timestamp. Expenses are negated so Monto is signed: an expense of 50 shows as -50. The
    /// concept falls back from an empty description to source or nature, then to 'Ingreso' or
    /// 'Gasto'.
    /// </summary>
    private static async Task<IReadOnlyList<CashEventRow>> ReadRecentCashAsync(SqliteConnection connection, long userId, CancellationToken ct)
    {
        const string sql = """
SELECT fecha, concepto, monto, tipo FROM (
  SELECT date(received_at) AS fecha,
         COALESCE(NULLIF(description, ''), source, 'Ingreso') AS concepto,
         amount AS monto,
         'Ingreso' AS tipo,
         received_at AS sort_at
  FROM incomes
  WHERE user_id = $u
  UNION ALL
  SELECT date(spent_at) AS fecha,
         COALESCE(NULLIF(description, ''), nature, 'Gasto') AS concepto,
         -amount AS monto,
         'Gasto' AS tipo,
         spent_at AS sort_at
  FROM expenses
  WHERE user_id = $u
)
ORDER BY sort_at DESC
LIMIT 40;
""";
        await using var cmd = connection.CreateCommand();
        cmd.CommandText = sql;
        cmd.Parameters.AddWithValue("$u", userId);

        var list = new List<CashEventRow>();
        await using var reader = await cmd.ExecuteReaderAsync(ct);
        while (await reader.ReadAsync(ct))
        {
            list.Add(new CashEventRow
            {
                Fecha = reader.IsDBNull(0) ? "" : reader.GetString(0),
                Concepto = reader.IsDBNull(1) ? "" : reader.GetString(1),
                Monto = reader.GetDecimal(2),
                Tipo = reader.GetString(3),
            });
        }

        return list;
    }

    /// <summary>
    /// Collects three kinds of upcoming items keyed by their due-date text. These are up to six
    /// pending or scheduled expenses, up to eight unpaid debts with an installment or due date, and
    /// goals with a future date not yet reached. The combined list is sorted by that key and cut to
    /// eight.
    /// </summary>
    private static async Task<IReadOnlyList<UpcomingDueRow>> ReadUpcomingDuesAsync(
        SqliteConnection connection,
        long userId,
        IReadOnlyList<GoalRow> goals,
        CancellationToken ct)
    {
        var items = new List<(string Key, UpcomingDueRow Row)>();

        try
        {
            await using var cmd = connection.CreateCommand();
            cmd.CommandText = """
SELECT COALESCE(NULLIF(description, ''), nature, 'Gasto recurrente') AS description,
       COALESCE(amount, 0),
       date(spent_at) AS due_at,
       COALESCE(payment_status, 'pending')
FROM expenses
WHERE user_id = $u
  AND payment_status IN ('pending', 'scheduled')
ORDER BY spent_at ASC
LIMIT 6;
""";
            cmd.Parameters.AddWithValue("$u", userId);
            await using var reader = await cmd.ExecuteReaderAsync(ct);
            while (await reader.ReadAsync(ct))
            {
                // date() returns NULL for unparseable timestamps. Such rows are skipped because
                // they have no key to sort by.
                var dueAt = reader.IsDBNull(2) ? null : reader.GetString(2);
                if (dueAt == null)
                {
                    continue;
                }

                // KindLabel shows the raw payment status text, such as 'pending'.
                items.Add((dueAt, new UpcomingDueRow
                {
                    Kind = "expense",
                    KindLabel = reader.IsDBNull(3) ? "Pendiente" : reader.GetString(3),
                    Description = reader.GetString(0),
                    Amount = reader.GetDecimal(1),
                    DueAt = dueAt,
                }));
            }
        }
        catch
        {
            // Table optional on all imports.
        }

        try
        {
            await using var cmd = connection.CreateCommand();
            // Amount prefers the installment and falls back to the remaining balance. The due date
            // prefers the next installment date over the final due date.
            cmd.CommandText = """
SELECT creditor,
       COALESCE(installment, remaining_balance, 0),
       COALESCE(next_installment_date, due_date) AS due_at
FROM debts
WHERE user_id = $u
  AND lower(COALESCE(status, '')) <> 'paid'
  AND COALESCE(next_installment_date, due_date) IS NOT NULL
ORDER BY due_at ASC
LIMIT 8;
""";
            cmd.Parameters.AddWithValue("$u", userId);
            await using var reader = await cmd.ExecuteReaderAsync(ct);
            while (await reader.ReadAsync(ct))
            {
                var dueAt = reader.IsDBNull(2) ? null : reader.GetString(2);
                if (dueAt == null)
                {
                    continue;
                }

                items.Add((dueAt, new UpcomingDueRow
                {
                    Kind = "debt",
                    KindLabel = "Deuda",
                    Description = reader.GetString(0),
                    Amount = reader.GetDecimal(1),
                    DueAt = dueAt,
                }));
            }
        }
        catch
        {
            // Table optional on all imports.
        }

        // A goal is skipped when its date is blank, cannot be parsed, or lies before today; a goal
        // due today still counts.
        var today = DateTime.Today;
        foreach (var goal in goals)
        {
            if (string.IsNullOrWhiteSpace(goal.TargetDate) ||
                !DateTime.TryParse(goal.TargetDate, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out var dt) ||
                dt.Date < today)
            {
                continue;
            }

            // Progress decides whether a goal is reached. At 300 of a 1000 target it is 30%, so
            // the goal is kept with 700 still to go. A target of zero or less counts as 0% and is
            // kept, with the amount held at no less than 0.
            var pct = goal.TargetAmount <= 0 ? 0 : (double)(goal.CurrentAmount / goal.TargetAmount * 100m);
            if (pct >= 100)
            {
                continue;
            }

            items.Add((goal.TargetDate!, new UpcomingDueRow
            {
                Kind = "goal",
                KindLabel = "Objetivo",
                Description = goal.Title,
                Amount = Math.Max(0, goal.TargetAmount - goal.CurrentAmount),
                DueAt = goal.TargetDate!,
            }));
        }

        // Keys are compared as text, which orders chronologically when keys share the yyyy-MM-dd
        // form. Expense keys arrive in that form through date(), while debt and goal keys are the
        // stored strings. OrderBy is stable, so equal keys keep the order expenses, debts, goals.
        return items
            .OrderBy(x => x.Key)
            .Take(8)
            .Select(x => x.Row)
            .ToList();
    }

    /// <summary>
    /// Loads the setup checklist for the active user. On any failure it logs at debug level and
    /// returns the empty checklist at zero progress, the same shape as the error fallback in
    /// LoadDashboardAsync.
    /// </summary>
    private async Task<SetupProgress> SafeReadSetupAsync(SqliteConnection connection, CancellationToken ct)
    {
        try
        {
            var active = await SqliteCurrentUser.ResolveReadOnlyAsync(connection, ct).ConfigureAwait(false);
            var panel = await InitialSetupReadinessReader.LoadAsync(connection, active, ct).ConfigureAwait(false);
            return new SetupProgress
            {
                Complete = panel.Complete,
                Configured = panel.Configured,
                Total = panel.Total,
                Percentage = panel.Percentage,
                Items = panel.Items,
            };
        }
        catch (Exception ex)
        {
            _logger.LogDebug(ex, "Setup readiness skipped");
            var empty = InitialSetupReadinessReader.EmptyPanel();
            return new SetupProgress
            {
                Complete = false,
                Configured = 0,
                Total = empty.Total,
                Percentage = 0,
                Items = empty.Items,
            };
        }
    }

    /// <summary>
    /// Gathers local backup and cloud sync state from optional tables, guarding each query on its
    /// own so one missing table does not hide the others. Cloud details count only when the chosen
    /// connection is enabled and has a credential sidecar. Otherwise provider and the last cloud
    /// time are dropped, and the meta line falls back to the last local backup.
    /// </summary>
    private async Task<BackupSyncInfo> SafeReadBackupSyncAsync(SqliteConnection connection, CancellationToken ct)
    {
        try
        {
            string? lastBackup = null;
            string? lastCloud = null;
            string? provider = null;
            // Defaults used when the settings query returns nothing or fails: status 'idle' and no
            // settings.
            var status = "idle";
            var hasSettings = false;
            int? connectionId = null;
            string? connectionProvider = null;
            bool connectionEnabled = false;

            try
            {
                await using var cmd = connection.CreateCommand();
                cmd.CommandText = "SELECT created_at FROM backup_archives ORDER BY created_at DESC LIMIT 1;";
                lastBackup = (await cmd.ExecuteScalarAsync(ct))?.ToString();
            }
            catch
            {
                // table optional
            }

            try
            {
                await using var cmd = connection.CreateCommand();
                // The LEFT JOIN keeps the settings row even without an enabled connection, leaving
                // the connection columns NULL. With several enabled connections, the one with the
                // latest last_sync_at is taken. The last cloud time is the newest synced_at across
                // all versions.
                cmd.CommandText = """
SELECT s.status,
       (SELECT v.synced_at FROM cloud_sync_versions v ORDER BY v.synced_at DESC LIMIT 1),
       c.display_name, c.id, c.provider, c.is_enabled
FROM cloud_sync_settings s
LEFT JOIN cloud_storage_connections c
    ON c.user_id = s.user_id AND c.is_enabled = 1
ORDER BY c.last_sync_at DESC
LIMIT 1;
""";
                await using var reader = await cmd.ExecuteReaderAsync(ct);
                if (await reader.ReadAsync(ct))
                {
                    // A returned row alone marks that settings exist, which switches the label
                    // from 'Solo local' to a mapped status.
                    hasSettings = true;
                    if (!reader.IsDBNull(0))
                    {
                        status = reader.GetString(0);
                    }

                    if (!reader.IsDBNull(1))
                    {
                        lastCloud = reader.GetString(1);
                    }

                    if (!reader.IsDBNull(2))
                    {
                        provider = reader.GetString(2);
                    }

                    if (!reader.IsDBNull(3))
                    {
                        connectionId = reader.GetInt32(3);
                    }

                    if (!reader.IsDBNull(4))
                    {
                        connectionProvider = reader.GetString(4);
                    }

                    if (!reader.IsDBNull(5))
                    {
                        // is_enabled goes through Convert instead of a typed getter, so any
                        // integer-convertible value works; only exactly 1 counts as enabled.
                        connectionEnabled = Convert.ToInt32(reader.GetValue(5)) == 1;
                    }
                }
            }
            catch
            {
                // optional 2.x tables may not exist yet
            }

            var hasCredentials = false;
            // Credentials are checked only when both a connection id and a provider were read; any
            // failure counts as no credentials.
            if (connectionId is int conId
                && !string.IsNullOrWhiteSpace(connectionProvider))
            {
                try
                {
                    hasCredentials = await _cloudSyncStore
                        .HasCredentialSidecarAsync(conId, connectionProvider!, 1, ct)
                        .ConfigureAwait(false);
                }
                catch
                {
                    hasCredentials = false;
                }
            }

            var cloudUsable = connectionEnabled && hasCredentials;
            if (!cloudUsable)
            {
                provider = null;
                lastCloud = null;
            }

            // With settings present and status 'synced', a connection without credentials gives
            // 'Desconectado', and one with credentials gives 'Sincronizado'.
            var statusLabel = !hasSettings
                ? "Solo local"
                : MapCloudSyncStatusLabel(status, cloudUsable);
            // The meta line prefers the cloud provider with its age, then the age of the last
            // local backup, then a no-copies message.
            var meta = lastCloud != null && provider != null
                ? $"{provider} · {HumanDiff(lastCloud)}"
                : lastBackup != null
                    ? $"Última copia {HumanDiff(lastBackup)}"
                    : "Sin copias todavía";

            // Ok is true only when the cloud is usable and status is synced, idle, connected or
            // ok; the 'or' patterns all apply to status.
            return new BackupSyncInfo
            {
                Status = status,
                StatusLabel = statusLabel,
                LastBackupAt = lastBackup,
                LastCloudAt = lastCloud,
                Provider = provider,
                MetaLine = meta,
                Ok = cloudUsable && status is "synced" or "idle" or "connected" or "ok",
            };
        }
        catch (Exception ex)
        {
            _logger.LogDebug(ex, "Backup sync info skipped");
            return new BackupSyncInfo();
        }
    }

    /// <summary>
    /// When the cloud is unusable, only error and offline keep their own label and every other
    /// status reads as disconnected. When the cloud is usable, known statuses map to Spanish labels
    /// and unknown ones are shown unchanged.
    /// </summary>
    private static string MapCloudSyncStatusLabel(string status, bool cloudUsable)
    {
        if (!cloudUsable)
        {
            return status switch
            {
                "error" => "Error",
                "offline" => "Sin conexión",
                _ => "Desconectado",
            };
        }

        return status switch
        {
            "idle" => "Pendiente",
            "connecting" => "Conectando...",
            "authenticating" => "Autenticando...",
            "synced" or "ok" or "connected" => "Sincronizado",
            "syncing" => "Sincronizando...",
            "offline" => "Sin conexión",
            "error" => "Error",
            "disconnected" => "Desconectado",
            _ => status,
        };
    }

    /// <summary>
    /// Turns a timestamp into a Spanish relative age. Parsing is tried with the invariant culture
    /// first and then the current culture. Text that neither accepts is returned unchanged, and
    /// blank text gives 'Nunca'.
    /// </summary>
    private static string HumanDiff(string raw)
    {
        if (string.IsNullOrWhiteSpace(raw))
        {
            return "Nunca";
        }

        if (!DateTime.TryParse(
                raw,
                CultureInfo.InvariantCulture,
                DateTimeStyles.AllowLeadingWhite | DateTimeStyles.AllowTrailingWhite |
                DateTimeStyles.AllowInnerWhite | DateTimeStyles.AssumeLocal,
                out var parsed) &&
            !DateTime.TryParse(raw, out parsed))
        {
            return raw;
        }

        var diff = DateTime.Now - parsed;
        // Times in the future are treated as now, so they read as a few seconds ago.
        if (diff < TimeSpan.Zero)
        {
            diff = TimeSpan.Zero;
        }

        if (diff.TotalSeconds < 45)
        {
            return "hace unos segundos";
        }

        if (diff.TotalMinutes < 60)
        {
            // Math.Max keeps at least 1, so 50 seconds reads as 'hace 1 minuto'. Rounding can
            // reach the next unit's edge: 59.6 minutes reads as 'hace 60 minutos'.
            var m = Math.Max(1, (int)Math.Round(diff.TotalMinutes));
            return $"hace {m} minuto{(m == 1 ? "" : "s")}";
        }

        if (diff.TotalHours < 24)
        {
            // 90 minutes is 1.5 hours, which Math.Round rounds to the even value 2, giving 'hace 2
            // horas'.
            var h = Math.Max(1, (int)Math.Round(diff.TotalHours));
            return $"hace {h} hora{(h == 1 ? "" : "s")}";
        }

        if (diff.TotalDays < 30)
        {
            var d = Math.Max(1, (int)Math.Round(diff.TotalDays));
            return $"hace {d} día{(d == 1 ? "" : "s")}";
        }

        // Ages of 30 days or more show the plain date as day/month/year without leading zeros.
        return parsed.ToString("d/M/yyyy", CultureInfo.GetCultureInfo("es-ES"));
    }
}
