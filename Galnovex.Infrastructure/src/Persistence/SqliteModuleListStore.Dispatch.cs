/*
 * Builds the read models behind the module list screens from a local SQLite database. LoadAsync
 * maps a module key to a per-module loader. Before the loader runs, it opens a read-only
 * connection, resolves the current user and stores that user's base currency in
 * DisplayCurrency.Value, which loaders such as LoadIncomesAsync read when formatting amounts.
 * LoadExpensesWithPeriodAsync follows the same sequence for expenses only, adding a period filter.
 * If the database file is missing or anything throws, the caller gets an EmptyShell placeholder
 * instead of an exception. The helpers read debt payment history, parse stored dates, format money
 * and build relative or signed labels.
 */
using Galnovex.Application.Abstractions;
using Galnovex.Application.Finance;
using Galnovex.Application.Navigation;
using Galnovex.Application.ReadModels;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;
using System.Globalization;
using System.Text.Json;

namespace Galnovex.Infrastructure.Persistence;

public sealed partial class SqliteModuleListStore : IModuleListStore
{
    /// <summary>Lista de gastos con filtro de periodo opcional.</summary>
    public Task<ModuleListReadModel> LoadExpensesModuleAsync(
        ExpenseListPeriodRequest? period = null,
        CancellationToken cancellationToken = default)
        => LoadExpensesWithPeriodAsync(period, cancellationToken);

    /// <summary>
    /// Repeats LoadAsync's open, resolve-user and read-currency steps but passes the optional
    /// period through. Unlike LoadAsync, it does not stamp DisplayCurrency onto the returned model
    /// and logs failures at Error level.
    /// </summary>
    private async Task<ModuleListReadModel> LoadExpensesWithPeriodAsync(
        ExpenseListPeriodRequest? period,
        CancellationToken cancellationToken)
    {
        // With no database file there is nothing to query, so the placeholder is returned without
        // opening a connection.
        if (!_paths.DatabaseExists)
            return EmptyShell("expenses");
        try
        {
            await using var connection = _factory.OpenReadOnly();
            var userId = await SqliteCurrentUser.ResolveReadOnlyAsync(connection, cancellationToken).ConfigureAwait(false);
            var currency = await ReadBaseCurrencyAsync(connection, userId, cancellationToken).ConfigureAwait(false);
            // This must be set before LoadExpensesAsync runs so that amounts formatted inside it
            // use the user's base currency.
            DisplayCurrency.Value = currency;
            return await LoadExpensesAsync(connection, userId, period, cancellationToken);
        }
        catch (Exception ex)
        {
            // Every exception, including cancellation, ends here and becomes an empty shell, so
            // callers always receive a model.
            _logger.LogError(ex, "Load expenses module failed");
            return EmptyShell("expenses");
        }
    }

    public async Task<ModuleListReadModel> LoadAsync(string moduleId, CancellationToken cancellationToken = default)
    {
        if (!_paths.DatabaseExists)
            return EmptyShell(moduleId);

        try
        {
            // Keys are compared after lowercasing, so "Funds" and "funds" reach the same loader.
            var moduleKey = moduleId.ToLowerInvariant();
            // These schema checks run through the factory before the read-only connection is
            // opened, and only for the fund, goal and vault families. Every other key skips
            // straight to the query.
            if (moduleKey is "funds" or "capital" or "assignments")
                await SqliteFinancialModulesSchema.EnsureFundReadSchemasAsync(_factory, cancellationToken).ConfigureAwait(false);
            else if (moduleKey == "goals")
                await SqliteFinancialModulesSchema.EnsureGoalReadSchemasAsync(_factory, cancellationToken).ConfigureAwait(false);
            else if (moduleKey == "money-vaults")
                await SqliteFinancialModulesSchema.EnsureVaultReadSchemasAsync(_factory, cancellationToken).ConfigureAwait(false);

            await using var connection = _factory.OpenReadOnly();
            var sessionUserId = await SqliteCurrentUser.ResolveReadOnlyAsync(connection, cancellationToken).ConfigureAwait(false);
            var currency = await ReadBaseCurrencyAsync(connection, sessionUserId, cancellationToken).ConfigureAwait(false);
            DisplayCurrency.Value = currency;
            // Several keys share a loader: "pasivos" and "liabilities", "capital" and
            // "assignments". "asset-items" loads in "assets" mode while "assets" loads in
            // "portfolio" mode. Any key not listed yields EmptyShell with the original moduleId as
            // its title.
            var model = moduleKey switch
            {
                "incomes" => await LoadIncomesAsync(connection, sessionUserId, cancellationToken),
                "income-sources" => await LoadIncomeSourcesAsync(connection, sessionUserId, cancellationToken),
                "expenses" => await LoadExpensesAsync(connection, sessionUserId, null, cancellationToken),
                "debts" => await LoadDebtsAsync(connection, sessionUserId, cancellationToken),
                "pasivos" or "liabilities" => await LoadLiabilitiesReportAsync(connection, sessionUserId, cancellationToken),
                "funds" => await LoadFundsAsync(connection, sessionUserId, cancellationToken),
                "capital" or "assignments" => await LoadCapitalAsync(connection, sessionUserId, cancellationToken),
                "asset-items" or "assets" => await LoadAssetsAsync(connection, moduleId.Equals("asset-items", StringComparison.OrdinalIgnoreCase) ? "assets" : "portfolio", sessionUserId, cancellationToken),
                "goals" => await LoadGoalsAsync(connection, cancellationToken),
                "projects" => await LoadProjectsModuleAsync(connection, cancellationToken),
                "projects-open" => await LoadOpenProjectsForNewRecordsAsync(connection, cancellationToken),
                "income-sources-open" => await LoadOpenIncomeSourcesForNewRecordsAsync(connection, cancellationToken),
                "habits" => await LoadHabitsModuleAsync(connection, cancellationToken),
                "categories" => await LoadExpenseCategoriesAsync(connection, cancellationToken),
                "diagnosis" => await LoadDiagnosisAsync(connection, sessionUserId, cancellationToken),
                "ceo" => await LoadCeoSummaryAsync(connection, sessionUserId, cancellationToken),
                "reports" => await LoadReportsSummaryAsync(connection, sessionUserId, cancellationToken),
                "settings" => await LoadSettingsSummaryAsync(connection, sessionUserId, cancellationToken),
                "help" => await LoadHelpSummaryAsync(connection, cancellationToken),
                "journal" => await LoadJournalModuleCoreAsync(connection, null, "all", "", "", "", cancellationToken),
                "decisions" => await LoadDecisionsAsync(connection, cancellationToken),
                "asset-types" => await GetAssetTypesListAsync(connection, cancellationToken),
                "payment-methods" => await LoadPaymentMethodsModuleAsync(connection, cancellationToken),
                "payment-methods-open" => await LoadNamedCatalogAsync(connection, "payment_methods", sessionUserId, cancellationToken),
                "financial-origins" => await LoadNamedCatalogAsync(connection, "financial_origins", sessionUserId, cancellationToken),
                "money-vaults-open" => await LoadNamedCatalogAsync(connection, "money_vaults", sessionUserId, cancellationToken),
                "suppliers" => await LoadSuppliersModuleAsync(connection, cancellationToken),
                "suppliers-open" => await LoadNamedCatalogAsync(connection, "suppliers", sessionUserId, cancellationToken),
                "financial-purposes" => await LoadNamedCatalogAsync(connection, "financial_purposes", sessionUserId, cancellationToken),
                _ => EmptyShell(moduleId)
            };
            // The currency is copied onto every result, including the empty shell produced for an
            // unknown key.
            return model with { DisplayCurrency = currency };
        }
        catch (Exception ex)
        {
            // Logged only at Debug level, unlike the Error level used on the expenses path.
            _logger.LogDebug(ex, "Module list {Module} failed", moduleId);
            return EmptyShell(moduleId);
        }
    }

    /// <summary>
    /// Returns at most the 50 newest debt_payment movements for the debt, newest first, with id
    /// breaking ties. A row matches if target_type equals the bound $tt value or ends in "Debt".
    /// Any query failure yields an empty list.
    /// </summary>
    private static async Task<IReadOnlyList<DebtPaymentHistoryItemVm>> QueryDebtPaymentHistoryAsync(
        SqliteConnection c,
        long debtId,
        string currency,
        CancellationToken ct)
    {
        try
        {
            await using var cmd = c.CreateCommand();
            cmd.CommandText = """
SELECT id, COALESCE(amount, 0), occurred_at, COALESCE(description, ''), COALESCE(metadata, '')
FROM capital_movements
WHERE movement_type = 'debt_payment'
  AND target_id = $id
  AND (target_type = $tt OR target_type LIKE '%Debt')
ORDER BY occurred_at DESC, id DESC
LIMIT 50;
""";
            cmd.Parameters.AddWithValue("$id", debtId);
            cmd.Parameters.AddWithValue("$tt", "App\\Models\\Debt");
            var items = new List<DebtPaymentHistoryItemVm>();
            await using var r = await cmd.ExecuteReaderAsync(ct);
            while (await r.ReadAsync(ct))
            {
                var amount = Convert.ToDecimal(r.GetValue(1));
                // A null or unparseable occurred_at is shown as today's date rather than dropping
                // the row.
                var paidAt = TryParseDate(r.IsDBNull(2) ? null : r.GetValue(2)?.ToString()) ?? DateOnly.FromDateTime(DateTime.Today);
                var metadata = r.GetValue(4)?.ToString() ?? "";
                var partial = false;
                // IsPartial is true only when the metadata JSON has a "partial" property that is
                // JSON true or a string bool.TryParse reads as true, such as "True". Malformed
                // JSON or a non-object root throws inside the try and leaves it false.
                if (!string.IsNullOrWhiteSpace(metadata))
                {
                    try
                    {
                        using var doc = JsonDocument.Parse(metadata);
                        if (doc.RootElement.TryGetProperty("partial", out var partialEl))
                            partial = partialEl.ValueKind == JsonValueKind.True ||
                                      (partialEl.ValueKind == JsonValueKind.String && bool.TryParse(partialEl.GetString(), out var pv) && pv);
                    }
                    catch
                    {
                    }
                }
                items.Add(new DebtPaymentHistoryItemVm
                {
                    MovementId = Convert.ToInt64(r.GetValue(0)),
                    Amount = amount,
                    AmountLabel = FormatMoney(amount, currency),
                    PaidAt = paidAt,
                    PaidAtLabel = paidAt.ToString("d MMM yyyy", EsCo),
                    Description = r.GetValue(3)?.ToString() ?? "",
                    IsPartial = partial
                });
            }
            return items;
        }
        catch
        {
            return Array.Empty<DebtPaymentHistoryItemVm>();
        }
    }

    /// <summary>
    /// Returns null for null, empty or whitespace input so callers can supply their own fallback
    /// date.
    /// </summary>
    private static DateOnly? TryParseDate(string? raw)
    {
        if (string.IsNullOrWhiteSpace(raw)) return null;
        var trimmed = raw.AsSpan().Trim();
        // ISO-style values such as "2024-03-05 14:30:00" are read from their first 10 characters
        // with the invariant culture. Otherwise the whole string is parsed in the EsCo culture.
        if (trimmed.Length >= 10 && DateOnly.TryParse(trimmed[..10], CultureInfo.InvariantCulture, DateTimeStyles.None, out var hotDate))
            return hotDate;
        // The fallback parses the original untrimmed string rather than the trimmed span.
        return DateOnly.TryParse(raw, EsCo, DateTimeStyles.None, out var date) ? date : null;
    }

    private static string FormatMoney(decimal amount, string currency) =>
        GalnovexMoneyFormatter.Format(amount, currency, compact: false);

    /// <summary>
    /// The title is the id exactly as passed, with its original casing, and the only action is a
    /// primary refresh.
    /// </summary>
    private static ModuleListReadModel EmptyShell(string id) => new()
    {
        Title = id,
        Subtitle = "Misma estructura Galnovex365 1.x — conecta database.sqlite para ver datos.",
        Actions = [new ModuleAction { Id = "refresh", Label = "Actualizar", IsPrimary = true }]
    };

    /// <summary>
    /// Chooses between two query shapes. When the table still needs canonical migration, it reads
    /// description or name and the category column straight from incomes. Otherwise it joins the
    /// income source and its category, skipping incomes with deleted_at or removed_at set and
    /// incomes whose source is removed. Both shapes return only the 80 most recent rows.
    /// </summary>
    private static async Task<ModuleListReadModel> LoadIncomesAsync(SqliteConnection c, long userId, CancellationToken ct)
    {
        await using var cmd = c.CreateCommand();
        var needsMigration = CanonicalDataMigration.ModuleTableNeedsCanonicalMigration(c, "incomes");
        cmd.CommandText = needsMigration
            ? """
SELECT id, COALESCE(description, name, ''), amount, category, received_at, notes
FROM incomes
WHERE user_id = $u
ORDER BY received_at DESC, id DESC
LIMIT 80;
"""
            : """
SELECT i.id, i.name, COALESCE(i.amount, 0), COALESCE(source_cat.name, ''), i.received_at, i.notes
FROM incomes i
LEFT JOIN income_sources source ON source.id = i.source_id
LEFT JOIN income_categories source_cat ON source_cat.id = source.category_id
WHERE i.user_id = $u
  AND (i.deleted_at IS NULL OR i.deleted_at = '')
  AND i.removed_at IS NULL
  AND COALESCE(source.removed_at, '') = ''
ORDER BY i.received_at DESC, i.id DESC
LIMIT 80;
""";
        cmd.Parameters.AddWithValue("$u", userId);
        var rows = new List<ModuleRowCardVm>();
        // The subtitle total sums only the rows loaded here, so it covers at most 80 incomes, not
        // the user's full history.
        decimal total = 0;
        await using var r = await cmd.ExecuteReaderAsync(ct);
        while (await r.ReadAsync(ct))
        {
            var amount = Convert.ToDecimal(r.GetValue(2));
            total += amount;
            // In the migrated query the category is the source's category name, blanked by
            // COALESCE when there is no source.
            var category = r.GetValue(3)?.ToString();
            var date = TryParseDate(r.GetValue(4)?.ToString()) ?? DateOnly.FromDateTime(DateTime.Today);
            rows.Add(new ModuleRowCardVm
            {
                Id = Convert.ToInt64(r.GetValue(0)),
                Title = r.GetValue(1)?.ToString() ?? "Ingreso",
                MetaLine = string.Join(" · ", new[] { category, date.ToString("d MMM yyyy", EsCo) }.Where(s => !string.IsNullOrWhiteSpace(s))),
                AmountLabel = GalnovexMoneyFormatter.Format(amount, DisplayCurrency.Value, compact: false),
                DetailBody = r.GetValue(5)?.ToString(),
                IsPositive = true
            });
        }
        return new ModuleListReadModel
        {
            Title = "Ingresos",
            Subtitle = $"Total {GalnovexMoneyFormatter.Format(total, DisplayCurrency.Value, compact: false)}",
            Rows = rows,
            IncomeRows = await QueryIncomeRowsAsync(c, userId, ct),
            Actions = [new ModuleAction { Id = "new", Label = "Nuevo", IsPrimary = true }],
            FinancialHotReloadKind = "incomes",
            FinancialListScopeCacheKey = BuildIncomesFinancialListScopeKey()
        };
    }

    /// <summary>
    /// Lists the income sources that pass the SqliteRecordScope filter for this user and are
    /// active. A row counts as active when is_active is null or one of 1, '1', 'true' or 'yes'.
    /// Sources are sorted by name ignoring case, and the subtitle reports the row count.
    /// </summary>
    private static async Task<ModuleListReadModel> LoadIncomeSourcesAsync(SqliteConnection c, long userId, CancellationToken ct)
    {
        await using var cmd = c.CreateCommand();
        cmd.CommandText = $"""
SELECT id, name
FROM income_sources
WHERE {SqliteRecordScope.Filter("income_sources", userId)}
  AND (is_active IS NULL OR is_active IN (1, '1', 'true', 'yes'))
ORDER BY name COLLATE NOCASE;
""";
        SqliteRecordScope.BindToCommand(cmd);
        var rows = new List<ModuleRowCardVm>();
        await using var r = await cmd.ExecuteReaderAsync(ct);
        while (await r.ReadAsync(ct))
        {
            rows.Add(new ModuleRowCardVm
            {
                Id = Convert.ToInt64(r.GetValue(0)),
                Title = r.GetValue(1)?.ToString() ?? "Fuente"
            });
        }
        return new ModuleListReadModel
        {
            Title = "Origenes de ingreso",
            Subtitle = $"{rows.Count} fuentes",
            Rows = rows,
            Actions = [new ModuleAction { Id = "new", Label = "Nuevo", IsPrimary = true }]
        };
    }

    /// <summary>
    /// Works from the gap between now and the given time. Anything under an hour, including future
    /// times with a negative gap, reads "hace unos minutos". Hours and days are truncated, so 5 h
    /// 40 min gives "hace 5 h" and 29.9 days gives "hace 29 d". From 30 days on, the date itself is
    /// shown.
    /// </summary>
    private static string RelativeLabel(DateTime when)
    {
        var diff = DateTime.Now - when;
        if (diff.TotalMinutes < 60) return "hace unos minutos";
        if (diff.TotalHours < 24) return $"hace {(int)diff.TotalHours} h";
        if (diff.TotalDays < 30) return $"hace {(int)diff.TotalDays} d";
        return when.ToString("dd MMM yyyy", EsCo);
    }

    /// <summary>
    /// Uses a dead band of ±0.009 so tiny changes count as flat: 0.005 gives 0, 0.01 gives 1, -0.02
    /// gives -1, and null gives 0.
    /// </summary>
    private static int Sign(float? delta) => delta switch
    {
        > 0.009f => 1,
        < -0.009f => -1,
        _ => 0
    };
}
