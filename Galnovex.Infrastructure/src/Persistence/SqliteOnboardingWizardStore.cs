/*
 * Keeps a per-user onboarding wizard in SQLite. Wizard state lives on the user's `users` row as a
 * step number (clamped to 1–12), a completion timestamp and a small JSON meta blob. The income
 * sources, capital funds, debts, assets, goals and recurring expenses that the steps create are
 * stored as ordinary domain rows. Every method opens its own connection, and most mutating methods
 * end by calling PersistStepAsync to record the step the user reached. LoadBoardAsync reads
 * everything back into one board for display. Many reads catch SqliteException and fall back to
 * defaults, and several writes try smaller UPDATE shapes in turn, so a database lacking some
 * tables or columns still works.
 */
using System.Globalization;
using System.Text.Json;
using Galnovex.Application.Abstractions;
using Galnovex.Application.ReadModels;
using Galnovex.Application.UseCases;
using Galnovex.Domain.Finance;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;

namespace Galnovex.Infrastructure.Persistence;

/// <summary>
/// SQLite-backed onboarding wizard (12 steps, per-user metadata on <c>users</c> + domain rows).
/// </summary>
public sealed class SqliteOnboardingWizardStore : IOnboardingWizardStore
{
    /// <summary>
    /// Source of connections; each method opens a fresh read-only or read-write-create connection
    /// from it rather than sharing one across calls.
    /// </summary>
    private readonly SqliteConnectionFactory _factory;
    /// <summary>
    /// Used only for informational repair messages and debug-level notes when a query is skipped.
    /// </summary>
    private readonly ILogger<SqliteOnboardingWizardStore> _logger;

    public SqliteOnboardingWizardStore(
        SqliteConnectionFactory factory,
        ILogger<SqliteOnboardingWizardStore> logger)
    {
        _factory = factory;
        _logger = logger;
    }

    /// <summary>
    /// Runs in two ordered phases on one read-write connection. First it clears a completion
    /// timestamp stored while the step is still below 12. Then it auto-completes a legacy user who
    /// has a base currency, never advanced past step 1 and already has onboarding_completed_at.
    /// Because the repair runs first, such a user can be cleared and then immediately re-completed
    /// with step 12. Returns true after an auto-complete; otherwise it defers to
    /// IsWizardCompleteAsync on a separate read-only connection.
    /// </summary>
    public async Task<bool> EnsureLaunchStateAsync(long userId, CancellationToken ct = default)
    {
        await using var c = _factory.OpenReadWriteCreate();
        try
        {
            // A null wizard_step counts as 1 here, so a row with a completion time but no step is
            // treated as premature and cleared.
            await using var fix = c.CreateCommand();
            fix.CommandText = """
                              UPDATE users
                              SET wizard_completed_at = NULL, updated_at = $now
                              WHERE id = $u
                                AND wizard_completed_at IS NOT NULL
                                AND COALESCE(wizard_step, 1) < 12;
                              """;
            fix.Parameters.AddWithValue("$now", Now());
            fix.Parameters.AddWithValue("$u", userId);
            // The affected-row count is used only to decide whether to log; zero means the user
            // was already consistent or does not exist.
            var repaired = await fix.ExecuteNonQueryAsync(ct).ConfigureAwait(false);
            if (repaired > 0)
                _logger.LogInformation(
                    "Cleared premature wizard_completed_at for user {UserId} (wizard_step < 12)",
                    userId);
        }
        catch (SqliteException ex)
        {
            // A missing column or table makes this phase a logged no-op instead of failing the
            // launch check.
            _logger.LogDebug(ex, "wizard completion repair skipped");
        }

        try
        {
            await using var cmd = c.CreateCommand();
            // The first column is a subquery that yields 1 when a non-blank base currency exists
            // and NULL otherwise. The second is the step defaulting to 1, and the third is the raw
            // onboarding completion time.
            cmd.CommandText = """
                              SELECT
                                  (SELECT 1 FROM currency_settings
                                   WHERE user_id = $u AND base_currency IS NOT NULL AND TRIM(base_currency) != ''
                                   LIMIT 1),
                                  COALESCE(wizard_step, 1),
                                  onboarding_completed_at
                              FROM users WHERE id = $u LIMIT 1;
                              """;
            cmd.Parameters.AddWithValue("$u", userId);

            await using var r = await cmd.ExecuteReaderAsync(ct).ConfigureAwait(false);
            // All three must hold. For example, a currency row of COP, a step of 1 and a non-null
            // onboarding_completed_at trigger the auto-complete. A step of 2, a blank currency or
            // no user row skips it.
            if (await r.ReadAsync(ct).ConfigureAwait(false)
                && r.GetValue(0) is not DBNull
                && Convert.ToInt32(r.GetValue(1), CultureInfo.InvariantCulture) <= 1
                && r.GetValue(2) is not DBNull)
            {
                // Writes step 12 and a completion timestamp on the same connection, so the launch
                // check reports true without a second read.
                await MarkCompleteAsync(c, userId, ct).ConfigureAwait(false);
                _logger.LogInformation("Legacy onboarding auto-complete for user {UserId}", userId);
                return true;
            }
        }
        catch (SqliteException ex)
        {
            // Failures here fall through to the ordinary completion check below.
            _logger.LogDebug(ex, "Legacy onboarding auto-complete skipped");
        }

        // Reached when no legacy auto-complete happened, including after either phase failed.
        return await IsWizardCompleteAsync(userId, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Complete means the user row has a non-null, non-blank wizard_completed_at. A missing user,
    /// table or column yields false rather than an exception.
    /// </summary>
    public async Task<bool> IsWizardCompleteAsync(long userId, CancellationToken ct = default)
    {
        await using var c = _factory.OpenReadOnly();
        try
        {
            await using var cmd = c.CreateCommand();
            cmd.CommandText = "SELECT 1 FROM users\n" +
                              "WHERE id = $u AND wizard_completed_at IS NOT NULL AND TRIM(wizard_completed_at) != ''\n" +
                              "LIMIT 1;";
            cmd.Parameters.AddWithValue("$u", userId);
            var o = await cmd.ExecuteScalarAsync(ct).ConfigureAwait(false);
            return o is not null;
        }
        catch (SqliteException)
        {
            return false;
        }
    }

    /// <summary>
    /// The checks run in a fixed order: a completed wizard is never reported as dismissed, and
    /// neither is one without a base currency. Only then is the dismissed flag in the meta JSON
    /// consulted.
    /// </summary>
    public async Task<bool> IsWizardDismissedAsync(long userId, CancellationToken ct = default)
    {
        if (await IsWizardCompleteAsync(userId, ct).ConfigureAwait(false))
            return false; // Already completed — nothing to resume.

        if (!await HasBaseCurrencyAsync(userId, ct).ConfigureAwait(false))
            return false; // Never started the wizard — do not prompt.

        return await ReadDismissedFlagAsync(userId, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// The prompt is visible only when IsWizardDismissedAsync is true. The step shown comes from
    /// the stored value clamped to 1–12, and the total is always 12.
    /// </summary>
    public async Task<WizardResumePrompt> GetResumePromptAsync(long userId, CancellationToken ct = default)
    {
        if (!await IsWizardDismissedAsync(userId, ct).ConfigureAwait(false))
            return WizardResumePrompt.Hidden;

        var step = await ReadWizardStepAsync(userId, ct).ConfigureAwait(false);
        return new WizardResumePrompt
        {
            Visible = true,
            Step = step,
            TotalSteps = 12
        };
    }

    /// <summary>
    /// Saves the profile first, so its validation exceptions propagate before anything is marked
    /// dismissed. It then stores a resume step of at least 4, writes a meta blob flagged as
    /// dismissed and clears any completion timestamp. Throws when no user row was updated.
    /// </summary>
    public async Task DismissWizardAsync(
        long userId,
        string name,
        string email,
        string company,
        string countryCode,
        string currency,
        CancellationToken ct = default)
    {
        // Read before SaveProfileAsync because that call unconditionally sets the step to 3.
        // Without this, a user at step 7 would resume at 3.
        var priorStep = await ReadWizardStepAsync(userId, ct).ConfigureAwait(false);
        await SaveProfileAsync(userId, name, email, company, countryCode, currency, ct).ConfigureAwait(false);

        await using var c = _factory.OpenReadWriteCreate();
        await EnsureWizardUserColumnsAsync(c, ct).ConfigureAwait(false);
        // Takes the larger of the step before and after the profile save. For example, a prior 7
        // and a post-save 3 give 7, while a prior 2 and a post-save 3 give 3.
        var step = Math.Max(priorStep, await ReadWizardStepOnConnectionAsync(c, userId, ct).ConfigureAwait(false));
        // Steps below 4 are raised to 4 and the result is kept within 1–12. For example, 3 becomes
        // 4 and 9 stays 9.
        var resumeStep = Math.Clamp(step < 4 ? 4 : step, 1, 12);
        // Replaces the whole wizard_meta value. ParseDismissedMeta later looks for a boolean true
        // under the dismissed key.
        var meta = JsonSerializer.Serialize(new Dictionary<string, object?>
        {
            ["dismissed"] = true,
            ["dismissed_at"] = Now()
        });

        await using var cmd = c.CreateCommand();
        // onboarding_completed_at is set only if it was still null, so an earlier onboarding time
        // is preserved.
        cmd.CommandText = "UPDATE users SET\n" +
                          "    wizard_step = $step,\n" +
                          "    wizard_meta = $meta,\n" +
                          "    wizard_completed_at = NULL,\n" +
                          "    onboarding_completed_at = COALESCE(onboarding_completed_at, $now),\n" +
                          "    updated_at = $now\n" +
                          "WHERE id = $u;";
        cmd.Parameters.AddWithValue("$step", resumeStep);
        cmd.Parameters.AddWithValue("$meta", meta);
        cmd.Parameters.AddWithValue("$now", Now());
        cmd.Parameters.AddWithValue("$u", userId);

        // Zero affected rows means no user row matched the id, which is reported to the user in
        // Spanish.
        if (await cmd.ExecuteNonQueryAsync(ct).ConfigureAwait(false) == 0)
            throw new InvalidOperationException(
                "No se pudo posponer la guía. Cierra la app, vuelve a abrirla e intenta de nuevo.");
    }

    /// <summary>
    /// True when a currency_settings row for the user holds a non-blank base currency. Query errors
    /// become false through ScalarExistsAsync.
    /// </summary>
    private async Task<bool> HasBaseCurrencyAsync(long userId, CancellationToken ct)
    {
        await using var c = _factory.OpenReadOnly();
        return await ScalarExistsAsync(c,
            "SELECT 1 FROM currency_settings\n" +
            "WHERE user_id = $u AND base_currency IS NOT NULL AND TRIM(base_currency) != ''\n" +
            "LIMIT 1;", userId, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// A null or missing wizard_meta becomes a null string, which ParseDismissedMeta treats as not
    /// dismissed.
    /// </summary>
    private async Task<bool> ReadDismissedFlagAsync(long userId, CancellationToken ct)
    {
        await using var c = _factory.OpenReadOnly();
        try
        {
            await using var cmd = c.CreateCommand();
            cmd.CommandText = "SELECT wizard_meta FROM users WHERE id = $u LIMIT 1;";
            cmd.Parameters.AddWithValue("$u", userId);

            var raw = (await cmd.ExecuteScalarAsync(ct).ConfigureAwait(false))?.ToString();
            return ParseDismissedMeta(raw);
        }
        catch (SqliteException)
        {
            return false;
        }
    }

    /// <summary>
    /// Opens its own read-only connection. Use the OnConnection variant when a write connection is
    /// already open.
    /// </summary>
    private async Task<int> ReadWizardStepAsync(long userId, CancellationToken ct)
    {
        await using var c = _factory.OpenReadOnly();
        return await ReadWizardStepOnConnectionAsync(c, userId, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Returns the stored step clamped to 1–12; for example, 0 becomes 1 and 15 becomes 12. A
    /// missing row, a null value or a query error all give 1.
    /// </summary>
    private static async Task<int> ReadWizardStepOnConnectionAsync(
        SqliteConnection c,
        long userId,
        CancellationToken ct)
    {
        try
        {
            await using var cmd = c.CreateCommand();
            cmd.CommandText = "SELECT COALESCE(wizard_step, 1) FROM users WHERE id = $u LIMIT 1;";
            cmd.Parameters.AddWithValue("$u", userId);
            var o = await cmd.ExecuteScalarAsync(ct).ConfigureAwait(false);
            if (o is null || o is DBNull)
                return 1;
            return Math.Clamp(Convert.ToInt32(o, CultureInfo.InvariantCulture), 1, 12);
        }
        catch (SqliteException)
        {
            return 1;
        }
    }

    /// <summary>
    /// Only a JSON boolean true under dismissed counts. A string "true", the number 1, blank input
    /// or malformed JSON all return false.
    /// </summary>
    private static bool ParseDismissedMeta(string? raw)
    {
        if (string.IsNullOrWhiteSpace(raw))
            return false;
        try
        {
            using var doc = JsonDocument.Parse(raw);
            return doc.RootElement.TryGetProperty("dismissed", out var v)
                   && v.ValueKind == JsonValueKind.True;
        }
        catch (JsonException)
        {
            return false;
        }
    }

    /// <summary>
    /// Reads on a single read-only connection, and each section sits in its own try block. A
    /// failing table leaves only its own list empty or its default in place while the rest of the
    /// board still loads. The summary texts are built from the loaded counts.
    /// </summary>
    public async Task<OnboardingWizardBoard> LoadBoardAsync(long userId, CancellationToken ct = default)
    {
        await using var c = _factory.OpenReadOnly();

        // These defaults survive when the user row is missing or its query fails, so the board
        // always has a step, a country and a currency.
        var step = 1;
        var profileName = "";
        var profileEmail = "";
        var profileCompany = "";
        var country = "CO";
        var currency = "COP";

        try
        {
            await using var u = c.CreateCommand();
            u.CommandText = "SELECT COALESCE(wizard_step, 1), name, email,\n" +
                            "       COALESCE(company, ''), COALESCE(country_code, 'CO')\n" +
                            "FROM users WHERE id = $u LIMIT 1;";
            u.Parameters.AddWithValue("$u", userId);
            await using var r = await u.ExecuteReaderAsync(ct).ConfigureAwait(false);
            if (await r.ReadAsync(ct).ConfigureAwait(false))
            {
                // An out-of-range stored step is clamped into 1–12 before it selects the step
                // copy.
                step = Math.Clamp(Convert.ToInt32(r.GetValue(0), CultureInfo.InvariantCulture), 1, 12);
                profileName = r.GetValue(1)?.ToString() ?? "";
                profileEmail = r.GetValue(2)?.ToString() ?? "";
                profileCompany = r.GetValue(3)?.ToString() ?? "";
                // A null country is already replaced by CO in SQL, and this fallback covers a null
                // reader value.
                country = r.GetValue(4)?.ToString() ?? "CO";
            }
        }
        catch (SqliteException ex)
        {
            _logger.LogDebug(ex, "LoadBoard user shape fallback");
        }

        // A stored non-blank base currency wins; otherwise the currency is suggested from the
        // country, whether the row is absent or the query failed.
        try
        {
            await using var u = c.CreateCommand();
            u.CommandText = "SELECT base_currency FROM currency_settings WHERE user_id = $u LIMIT 1;";
            u.Parameters.AddWithValue("$u", userId);
            var bc = (await u.ExecuteScalarAsync(ct).ConfigureAwait(false))?.ToString();
            if (!string.IsNullOrWhiteSpace(bc))
                currency = bc;
            else
                currency = OnboardingWizardCopy.SuggestedCurrency(country);
        }
        catch (SqliteException)
        {
            currency = OnboardingWizardCopy.SuggestedCurrency(country);
        }

        // Sources are sorted by sort_order, with ties broken by name, which matters when seeded
        // and user-created sources share a sort value.
        var sources = await LoadNamedAsync(c,
                "SELECT id, name FROM income_sources\nWHERE user_id = $u ORDER BY sort_order, name;", userId, ct)
            .ConfigureAwait(false);

        var funds = new List<OnboardingFundItem>();
        // Maps each live fund's id to its default percentage, mirroring the funds list.
        // SaveDistributionAsync expects percentages keyed the same way.
        var percents = new Dictionary<long, decimal>();
        try
        {
            await using var u = c.CreateCommand();
            u.CommandText = "SELECT id, name, COALESCE(default_percentage, 0)\n" +
                            "FROM capital_funds\n" +
                            "WHERE user_id = $u AND (deleted_at IS NULL OR deleted_at = '')\n" +
                            "ORDER BY sort_order, name;";
            u.Parameters.AddWithValue("$u", userId);
            await using var r = await u.ExecuteReaderAsync(ct).ConfigureAwait(false);
            while (await r.ReadAsync(ct).ConfigureAwait(false))
            {
                var id = Convert.ToInt64(r.GetValue(0), CultureInfo.InvariantCulture);
                // A null percentage is already turned into 0 by COALESCE, so new funds contribute
                // nothing to the total.
                var pct = Convert.ToDecimal(r.GetValue(2), CultureInfo.InvariantCulture);
                funds.Add(new OnboardingFundItem(id, r.GetValue(1)?.ToString() ?? "", pct));
                percents[id] = pct;
            }
        }
        catch (SqliteException)
        {
        }

        // Sum of all live fund percentages rounded to 2 decimals; for example, the nine seeded
        // funds total 100.00.
        var distTotal = Math.Round(percents.Values.Sum(), 2);

        var debts = new List<OnboardingDebtItem>();
        try
        {
            await using var u = c.CreateCommand();
            // Debts are listed newest first by id, with null balances and rates shown as 0.
            u.CommandText = "SELECT id, creditor, COALESCE(remaining_balance, 0), COALESCE(interest_rate, 0)\n" +
                            "FROM debts WHERE user_id = $u ORDER BY id DESC;";
            u.Parameters.AddWithValue("$u", userId);
            await using var r = await u.ExecuteReaderAsync(ct).ConfigureAwait(false);
            while (await r.ReadAsync(ct).ConfigureAwait(false))
                debts.Add(new OnboardingDebtItem(
                    Convert.ToInt64(r.GetValue(0), CultureInfo.InvariantCulture),
                    r.GetValue(1)?.ToString() ?? "",
                    Convert.ToDecimal(r.GetValue(2), CultureInfo.InvariantCulture),
                    Convert.ToDecimal(r.GetValue(3), CultureInfo.InvariantCulture)));
        }
        catch (SqliteException)
        {
        }

        var assets = new List<OnboardingNamedAmountItem>();
        try
        {
            await using var u = c.CreateCommand();
            // Archived assets are excluded, and a null archive flag counts as not archived.
            u.CommandText = "SELECT id, name, COALESCE(current_value, 0)\n" +
                            "FROM assets\n" +
                            "WHERE user_id = $u AND COALESCE(is_archived, 0) = 0\n" +
                            "ORDER BY id DESC;";
            u.Parameters.AddWithValue("$u", userId);
            await using var r = await u.ExecuteReaderAsync(ct).ConfigureAwait(false);
            while (await r.ReadAsync(ct).ConfigureAwait(false))
                assets.Add(new OnboardingNamedAmountItem(
                    Convert.ToInt64(r.GetValue(0), CultureInfo.InvariantCulture),
                    r.GetValue(1)?.ToString() ?? "",
                    Convert.ToDecimal(r.GetValue(2), CultureInfo.InvariantCulture)));
        }
        catch (SqliteException)
        {
        }

        var goals = new List<OnboardingGoalItem>();
        try
        {
            await using var u = c.CreateCommand();
            u.CommandText =
                "SELECT id, title, COALESCE(target_amount, 0), COALESCE(current_amount, 0)\n" +
                "FROM goals WHERE user_id = $u ORDER BY id DESC;";
            u.Parameters.AddWithValue("$u", userId);
            await using var r = await u.ExecuteReaderAsync(ct).ConfigureAwait(false);
            while (await r.ReadAsync(ct).ConfigureAwait(false))
            {
                var t = Convert.ToDecimal(r.GetValue(2), CultureInfo.InvariantCulture);
                var cur = Convert.ToDecimal(r.GetValue(3), CultureInfo.InvariantCulture);
                // Progress is current over target as a percentage, rounded to 1 decimal and capped
                // at 100. For example, 250 of 1000 gives 25.0 and 1500 of 1000 gives 100. A target
                // of 0 or less gives 0, which avoids dividing by zero.
                var pct = t <= 0 ? 0 : Math.Min(100d, Math.Round((double)(cur / t) * 100, 1));
                goals.Add(new OnboardingGoalItem(
                    Convert.ToInt64(r.GetValue(0), CultureInfo.InvariantCulture),
                    r.GetValue(1)?.ToString() ?? "",
                    t,
                    cur,
                    pct));
            }
        }
        catch (SqliteException)
        {
        }

        var expenses = new List<OnboardingExpenseItem>();
        try
        {
            await using var u = c.CreateCommand();
            // Only expenses flagged recurring are listed, and a null frequency reaches
            // FrequencyLabel as null.
            u.CommandText = "SELECT id, description, COALESCE(amount, 0), frequency\n" +
                            "FROM expenses\n" +
                            "WHERE user_id = $u AND COALESCE(is_recurring, 0) = 1\n" +
                            "ORDER BY id DESC;";
            u.Parameters.AddWithValue("$u", userId);
            await using var r = await u.ExecuteReaderAsync(ct).ConfigureAwait(false);
            while (await r.ReadAsync(ct).ConfigureAwait(false))
                expenses.Add(new OnboardingExpenseItem(
                    Convert.ToInt64(r.GetValue(0), CultureInfo.InvariantCulture),
                    r.GetValue(1)?.ToString() ?? "",
                    Convert.ToDecimal(r.GetValue(2), CultureInfo.InvariantCulture),
                    OnboardingWizardCopy.FrequencyLabel(r.IsDBNull(3) ? null : r.GetValue(3)?.ToString())));
        }
        catch (SqliteException)
        {
        }

        // Any cloud storage connection counts unless it is explicitly disabled, since a null
        // is_enabled is treated as enabled.
        var hasBackup = await ScalarExistsAsync(c,
            "SELECT 1 FROM cloud_storage_connections\n" +
            "WHERE user_id = $u AND COALESCE(is_enabled, 1) = 1 LIMIT 1;", userId, ct).ConfigureAwait(false);

        // The distribution entry is the total rounded to a whole percent with the decimal default
        // midpoint rule, rounding to even. For example, 12.5 shows as 12 and 99.5 as 100.
        var summary = new Dictionary<string, string>
        {
            ["Perfil"] = string.IsNullOrWhiteSpace(profileName) ? "—" : profileName,
            ["Fuentes"] = $"{sources.Count} creadas",
            ["Fondos"] = $"{funds.Count} creados",
            ["Distribución"] = $"{Math.Round(distTotal, 0)}%",
            ["Deudas"] = $"{debts.Count} registradas",
            ["Patrimonio"] = $"{assets.Count} activos",
            ["Objetivos"] = $"{goals.Count} creados",
            ["Gastos fijos"] = $"{expenses.Count} recurrentes",
            ["Backup"] = hasBackup ? "Conectado" : "Local"
        };

        return new OnboardingWizardBoard
        {
            Step = step,
            StepTitle = OnboardingWizardCopy.Title(step),
            StepLead = OnboardingWizardCopy.Lead(step),
            StepWhy = OnboardingWizardCopy.Why(step),
            HelpTopicKey = OnboardingWizardCopy.HelpKeyForStep(step),
            ProfileName = profileName,
            ProfileEmail = profileEmail,
            ProfileCompany = profileCompany,
            Country = country,
            Currency = currency,
            HasCloudConnection = hasBackup,
            IncomeSources = sources,
            Funds = funds,
            FundPercents = percents,
            DistributionTotal = distTotal,
            Debts = debts,
            Assets = assets,
            Goals = goals,
            RecurringExpenses = expenses,
            Summary = summary
        };
    }

    /// <summary>
    /// Clamps the step to 1–12, ensures the wizard columns exist and overwrites the stored step.
    /// Calling it with a lower number moves the user back; for example, removing an income source
    /// at step 9 stores 4. Throws when the user row does not exist.
    /// </summary>
    public async Task PersistStepAsync(long userId, int step, CancellationToken ct = default)
    {
        step = Math.Clamp(step, 1, 12);
        await using var c = _factory.OpenReadWriteCreate();
        // Adding the columns first keeps the UPDATE from failing on a database created before
        // these fields existed.
        await EnsureWizardUserColumnsAsync(c, ct).ConfigureAwait(false);
        await using var cmd = c.CreateCommand();
        cmd.CommandText = "UPDATE users SET wizard_step = $s, updated_at = $now WHERE id = $u;";
        cmd.Parameters.AddWithValue("$s", step);
        cmd.Parameters.AddWithValue("$now", Now());
        cmd.Parameters.AddWithValue("$u", userId);
        if (await cmd.ExecuteNonQueryAsync(ct).ConfigureAwait(false) == 0)
            throw new InvalidOperationException(
                "No se pudo guardar el progreso del asistente. Cierra la app, vuelve a abrirla e intenta de nuevo.");
    }

    private static async Task EnsureWizardUserColumnsAsync(SqliteConnection c, CancellationToken ct)
    {
        await EnsureColumnAsync(c, "users", "wizard_step", "INTEGER NOT NULL DEFAULT 1", ct)
            .ConfigureAwait(false);
        await EnsureColumnAsync(c, "users", "wizard_completed_at", "TEXT", ct)
            .ConfigureAwait(false);
        await EnsureColumnAsync(c, "users", "wizard_meta", "TEXT", ct)
            .ConfigureAwait(false);
        await EnsureColumnAsync(c, "users", "country_code", "TEXT", ct)
            .ConfigureAwait(false);
        await EnsureColumnAsync(c, "users", "onboarding_completed_at", "TEXT", ct)
            .ConfigureAwait(false);
        await EnsureColumnAsync(c, "users", "company", "TEXT", ct)
            .ConfigureAwait(false);
    }

    private static async Task EnsureColumnAsync(
        SqliteConnection c,
        string table,
        string column,
        string ddl,
        CancellationToken ct)
    {
        var exists = false;
        await using (var info = c.CreateCommand())
        {
            info.CommandText = $"PRAGMA table_info(\"{table}\");";
            await using var r = await info.ExecuteReaderAsync(ct).ConfigureAwait(false);
            while (await r.ReadAsync(ct).ConfigureAwait(false))
            {
                if (string.Equals(r.GetString(1), column, StringComparison.OrdinalIgnoreCase))
                {
                    exists = true;
                    break;
                }
            }
        }

        if (exists)
            return;

        await using var alter = c.CreateCommand();
        alter.CommandText = $"ALTER TABLE \"{table}\" ADD COLUMN \"{column}\" {ddl};";
        await alter.ExecuteNonQueryAsync(ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Normalises and validates the inputs, then writes them with the fullest UPDATE shape the
    /// schema accepts. It upserts the base currency and finally sets the step to 3. Validation
    /// failures throw before any connection is opened.
    /// </summary>
    public async Task SaveProfileAsync(
        long userId,
        string name,
        string email,
        string company,
        string countryCode,
        string currency,
        CancellationToken ct = default)
    {
        name = name.Trim();
        email = email.Trim().ToLowerInvariant();
        countryCode = countryCode.Trim().ToUpperInvariant();
        currency = currency.Trim().ToUpperInvariant();
        // After trimming, the name must be 1–120 characters long.
        if (name.Length is > 120 or 0)
            throw new InvalidOperationException("El nombre es obligatorio (máx. 120).");
        // The email check is minimal: after trimming and lowercasing it must contain an at sign
        // and be at most 190 characters.
        if (string.IsNullOrWhiteSpace(email) || !email.Contains('@') || email.Length > 190)
            throw new InvalidOperationException("El correo electrónico no es válido.");
        // Country and currency must match a code in the wizard's lists exactly, which works
        // because both were uppercased above.
        if (OnboardingWizardCopy.Countries.All(x => x.Code != countryCode))
            throw new InvalidOperationException("País inválido.");
        if (OnboardingWizardCopy.Currencies.All(x => x.Code != currency))
            throw new InvalidOperationException("Moneda inválida.");

        // Splits on the first space only. For example, "Ana María Pérez" gives first "Ana" and
        // last "María Pérez", while a single word leaves the last name empty.
        var parts = name.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        var first = parts.Length > 0 ? parts[0] : name;
        var last = parts.Length > 1 ? parts[1] : "";
        var now = Now();

        await using var c = _factory.OpenReadWriteCreate();
        // Tried from the widest shape to the narrowest. The first one that runs without a
        // SqliteException wins, so older schemas lacking first_name, company or country_code still
        // get name and email saved.
        foreach (var update in new[]
                 {
                     "UPDATE users SET\n" +
                     "    name = $n, first_name = $f, last_name = $l, email = $e,\n" +
                     "    company = $co, country_code = $cc, updated_at = $now\nWHERE id = $u;",
                     "UPDATE users SET\n" +
                     "    name = $n, email = $e, country_code = $cc, updated_at = $now\nWHERE id = $u;",
                     "UPDATE users SET name = $n, email = $e, updated_at = $now WHERE id = $u;"
                 })
        {
            try
            {
                await using var cmd = c.CreateCommand();
                cmd.CommandText = update;
                cmd.Parameters.AddWithValue("$n", name);
                cmd.Parameters.AddWithValue("$e", email);
                cmd.Parameters.AddWithValue("$now", now);
                cmd.Parameters.AddWithValue("$u", userId);
                // Parameters are added to match the placeholders present in the chosen shape.
                if (update.Contains("$f", StringComparison.Ordinal))
                {
                    cmd.Parameters.AddWithValue("$f", first);
                    cmd.Parameters.AddWithValue("$l", last);
                    // A blank company is stored as NULL rather than an empty string.
                    cmd.Parameters.AddWithValue("$co",
                        !string.IsNullOrWhiteSpace(company) ? company.Trim() : DBNull.Value);
                    cmd.Parameters.AddWithValue("$cc", countryCode);
                }
                else if (update.Contains("$cc", StringComparison.Ordinal))
                {
                    cmd.Parameters.AddWithValue("$cc", countryCode);
                }

                await cmd.ExecuteNonQueryAsync(ct).ConfigureAwait(false);
                break;
            }
            catch (SqliteException)
            {
                // try next schema shape
            }
        }

        // Runs on the same connection after the user update and makes sure the currency settings
        // schema exists before the upsert.
        await CurrencySettingsUpsert.EnsureSchemaAsync(c, ct).ConfigureAwait(false);
        await CurrencySettingsUpsert.UpsertBaseCurrencyAsync(c, userId, currency, now, ct).ConfigureAwait(false);
        // Opens its own connection, and throws if the user row does not exist.
        await PersistStepAsync(userId, 3, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Renames an existing source when an id is given, or appends a new one with the next sort
    /// order. Either way the step then becomes 4. The rename matches on both id and user, so
    /// another user's id or an unknown id changes nothing.
    /// </summary>
    public async Task UpsertIncomeSourceAsync(long userId, long? editingId, string name, CancellationToken ct = default)
    {
        name = name.Trim();
        if (name.Length is > 120 or 0)
            throw new InvalidOperationException("El nombre de la fuente es obligatorio.");

        var now = Now();
        await using var c = _factory.OpenReadWriteCreate();
        if (editingId.HasValue)
        {
            var id = editingId.Value;
            await ExecAsync(c,
                "UPDATE income_sources SET name = $n, updated_at = $now\nWHERE id = $id AND user_id = $u;",
                new Dictionary<string, object?> { ["$n"] = name, ["$now"] = now, ["$id"] = id, ["$u"] = userId },
                ct).ConfigureAwait(false);
        }
        else
        {
            // One past the user's highest sort order; for example, existing orders 1, 2 and 5 give
            // 6, and no rows give 1.
            var next = await NextSortAsync(c, "income_sources", userId, ct).ConfigureAwait(false);
            await ExecAsync(c,
                    "INSERT INTO income_sources\n" +
                    "    (user_id, name, description, color, icon, is_active, sort_order, created_at, updated_at)\n" +
                    "VALUES ($u, $n, NULL, '#6D5DF6', 'wallet', 1, $s, $now, $now);",
                    new Dictionary<string, object?>
                    {
                        ["$u"] = userId,
                        ["$n"] = name,
                        ["$s"] = next,
                        ["$now"] = now
                    },
                    ct)
                .ConfigureAwait(false);
        }

        await PersistStepAsync(userId, 4, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Deletes the row outright, scoped to the user, then sets the step to 4 even if nothing was
    /// deleted.
    /// </summary>
    public async Task RemoveIncomeSourceAsync(long userId, long id, CancellationToken ct = default)
    {
        await using var c = _factory.OpenReadWriteCreate();
        await ExecAsync(c, "DELETE FROM income_sources WHERE id = $id AND user_id = $u;", new Dictionary<string, object?>
        {
            ["$id"] = id,
            ["$u"] = userId
        }, ct).ConfigureAwait(false);
        await PersistStepAsync(userId, 4, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Inserts the five suggested sources with sort orders 1–5 by position. A name already present,
    /// compared case-insensitively, is skipped, so repeated calls add nothing new.
    /// </summary>
    public async Task SeedSuggestedSourcesAsync(long userId, CancellationToken ct = default)
    {
        string[] names = ["Salario", "Trading", "Freelance", "Negocio", "Inversiones"];
        var now = Now();
        await using var c = _factory.OpenReadWriteCreate();
        for (var i = 0; i < names.Length; i++)
        {
            await ExecAsync(c,
                    "INSERT INTO income_sources\n" +
                    "    (user_id, name, description, color, icon, is_active, sort_order, created_at, updated_at)\n" +
                    "SELECT $u, $n, NULL, '#6D5DF6', 'wallet', 1, $s, $now, $now\n" +
                    "WHERE NOT EXISTS (\n" +
                    "    SELECT 1 FROM income_sources WHERE user_id = $u AND lower(name) = lower($n)\n" +
                    ");",
                    new Dictionary<string, object?>
                    {
                        ["$u"] = userId,
                        ["$n"] = names[i],
                        ["$s"] = i + 1,
                        ["$now"] = now
                    },
                    ct)
                .ConfigureAwait(false);
        }

        await PersistStepAsync(userId, 4, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Renames a live fund or appends a new one with a 0 percent default and the next sort order
    /// among live funds, then sets the step to 5. Soft-deleted funds cannot be renamed here.
    /// </summary>
    public async Task UpsertFundAsync(long userId, long? editingId, string name, CancellationToken ct = default)
    {
        name = name.Trim();
        if (name.Length is > 120 or 0)
            throw new InvalidOperationException("El nombre del fondo es obligatorio.");

        var now = Now();
        await using var c = _factory.OpenReadWriteCreate();
        if (editingId.HasValue)
        {
            var id = editingId.Value;
            await ExecAsync(c,
                "UPDATE capital_funds SET name = $n, updated_at = $now\nWHERE id = $id AND user_id = $u AND (deleted_at IS NULL OR deleted_at = '');",
                new Dictionary<string, object?> { ["$n"] = name, ["$now"] = now, ["$id"] = id, ["$u"] = userId },
                ct).ConfigureAwait(false);
        }
        else
        {
            var next = await NextFundSortAsync(c, userId, ct).ConfigureAwait(false);
            await ExecAsync(c,
                    "INSERT INTO capital_funds (\n" +
                    "    user_id, name, description, icon, color, status, priority,\n" +
                    "    default_percentage, sort_order, allows_automatic_assignments, created_at, updated_at\n" +
                    ") VALUES (\n" +
                    "    $u, $n, NULL, 'wallet', '#6545DF', 'active', 'medium',\n" +
                    "    0, $s, 1, $now, $now\n" +
                    ");",
                    new Dictionary<string, object?>
                    {
                        ["$u"] = userId,
                        ["$n"] = name,
                        ["$s"] = next,
                        ["$now"] = now
                    },
                    ct)
                .ConfigureAwait(false);
        }

        await PersistStepAsync(userId, 5, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Soft-deletes the fund by stamping deleted_at. If that UPDATE throws, for example because the
    /// column is missing, it falls back to a hard DELETE. Either way the step becomes 5.
    /// </summary>
    public async Task RemoveFundAsync(long userId, long id, CancellationToken ct = default)
    {
        await using var c = _factory.OpenReadWriteCreate();
        try
        {
            await ExecAsync(c,
                    "UPDATE capital_funds SET deleted_at = $now, updated_at = $now\nWHERE id = $id AND user_id = $u;",
                    new Dictionary<string, object?> { ["$now"] = Now(), ["$id"] = id, ["$u"] = userId },
                    ct)
                .ConfigureAwait(false);
        }
        catch (SqliteException)
        {
            await ExecAsync(c,
                "DELETE FROM capital_funds WHERE id = $id AND user_id = $u;",
                new Dictionary<string, object?> { ["$id"] = id, ["$u"] = userId }, ct).ConfigureAwait(false);
        }

        await PersistStepAsync(userId, 5, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Seeds nine suggested funds whose default percentages sum to 100 (25+20+10+15+10+5+5+5+5).
    /// Each name is inserted only when no live fund of that name exists. An existing live fund gets
    /// the suggested percentage only if its own is 0 or null.
    /// </summary>
    public async Task SeedSuggestedFundsAsync(long userId, CancellationToken ct = default)
    {
        var defaults = new[]
        {
            (Name: "Gastos Mensuales", Pct: 25m),
            (Name: "Deudas", Pct: 20m),
            (Name: "Emergencias", Pct: 10m),
            (Name: "Inversiones", Pct: 15m),
            (Name: "Patrimonio", Pct: 10m),
            (Name: "Vehículo", Pct: 5m),
            (Name: "Apartamento", Pct: 5m),
            (Name: "Viajes", Pct: 5m),
            (Name: "Capital Trading", Pct: 5m)
        };
        const string insertSql =
            "INSERT INTO capital_funds (\n" +
            "    user_id, name, description, icon, color, status, priority,\n" +
            "    default_percentage, sort_order, allows_automatic_assignments, created_at, updated_at\n" +
            ")\n" +
            "SELECT $u, $n, NULL, 'wallet', '#6545DF', 'active', 'medium',\n" +
            "       $pct, $s, 1, $now, $now\n" +
            "WHERE NOT EXISTS (\n" +
            "    SELECT 1 FROM capital_funds\n" +
            "    WHERE user_id = $u AND lower(name) = lower($n)\n" +
            "      AND (deleted_at IS NULL OR deleted_at = '')\n" +
            ");";
        // Fills a percentage only where none is set. For example, an existing "Deudas" at 0
        // becomes 20, while one at 30 keeps 30.
        const string updateSql =
            "UPDATE capital_funds\n" +
            "SET default_percentage = CASE\n" +
            "        WHEN COALESCE(default_percentage, 0) = 0 THEN $pct\n" +
            "        ELSE default_percentage\n" +
            "    END,\n" +
            "    updated_at = $now\n" +
            "WHERE user_id = $u AND lower(name) = lower($n)\n" +
            "  AND (deleted_at IS NULL OR deleted_at = '');";

        var now = Now();
        await using var c = _factory.OpenReadWriteCreate();
        // Increments for every default, even when the insert is skipped, so each seeded fund keeps
        // its list position as its sort order.
        var order = 1;
        foreach (var (name, pct) in defaults)
        {
            await ExecAsync(c, insertSql,
                    new Dictionary<string, object?>
                    {
                        ["$u"] = userId,
                        ["$n"] = name,
                        ["$pct"] = pct,
                        ["$s"] = order++,
                        ["$now"] = now
                    }, ct)
                .ConfigureAwait(false);

            await ExecAsync(c, updateSql,
                    new Dictionary<string, object?>
                    {
                        ["$pct"] = pct,
                        ["$now"] = now,
                        ["$u"] = userId,
                        ["$n"] = name
                    }, ct)
                .ConfigureAwait(false);
        }

        await PersistStepAsync(userId, 5, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Returns a user-facing error string, or null on success. With no live funds it just sets the
    /// step to 6 and ignores the percentages. Otherwise a rejected total writes nothing and leaves
    /// the step unchanged.
    /// </summary>
    public async Task<string?> SaveDistributionAsync(
        long userId,
        IReadOnlyDictionary<long, decimal> percents,
        CancellationToken ct = default)
    {
        await using var c = _factory.OpenReadWriteCreate();
        await using var q = c.CreateCommand();
        q.CommandText = "SELECT COUNT(1) FROM capital_funds\nWHERE user_id = $u AND (deleted_at IS NULL OR deleted_at = '');";
        q.Parameters.AddWithValue("$u", userId);
        // A null scalar is treated as a count of 0.
        var fundCount = Convert.ToInt64(await q.ExecuteScalarAsync(ct).ConfigureAwait(false) ?? 0L);
        if (fundCount == 0)
        {
            await PersistStepAsync(userId, 6, ct).ConfigureAwait(false);
            return null;
        }

        // The rule receives the total rounded to 2 decimals; for example, 33.333, 33.333 and
        // 33.334 sum to 100.000 and are passed as 100.00.
        var err = DistributionPercentageRules.ValidateOnboardingTemplateExact(
            Math.Round(percents.Values.Sum(), 2));
        if (err is not null)
            return err;

        var now = Now();
        // Each percentage is rounded to 2 decimals and written only to a live fund of this user.
        // Ids that match no such fund update nothing.
        foreach (var (fid, pct) in percents)
        {
            await ExecAsync(c,
                    "UPDATE capital_funds\nSET default_percentage = $pct, updated_at = $now\nWHERE id = $id AND user_id = $u AND (deleted_at IS NULL OR deleted_at = '');",
                    new Dictionary<string, object?>
                    {
                        ["$pct"] = Math.Round(pct, 2),
                        ["$now"] = now,
                        ["$id"] = fid,
                        ["$u"] = userId
                    }, ct)
                .ConfigureAwait(false);
        }

        await PersistStepAsync(userId, 6, ct).ConfigureAwait(false);
        return null;
    }

    /// <summary>
    /// Records a new debt whose principal and remaining balance both equal the given balance, with
    /// nothing paid yet, then sets the step to 7. The monthly payment goes into the installment
    /// column and the currency is always COP. The interest rate is stored without range checks.
    /// </summary>
    public async Task AddDebtAsync(
        long userId,
        string name,
        decimal balance,
        decimal interest,
        int installments,
        decimal monthlyPayment,
        CancellationToken ct = default)
    {
        name = name.Trim();
        if (name.Length is > 120 or 0)
            throw new InvalidOperationException("El nombre de la deuda es obligatorio.");
        if (balance < 0)
            throw new InvalidOperationException("El saldo no puede ser negativo.");

        var now = Now();
        // The start date is today's UTC date as yyyy-MM-dd, which can differ from the local date
        // near midnight.
        var start = DateOnly.FromDateTime(DateTime.UtcNow).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        await using var c = _factory.OpenReadWriteCreate();
        await ExecAsync(c,
                "INSERT INTO debts (\n" +
                "    user_id, creditor, principal, remaining_balance, paid_amount,\n" +
                "    installment, total_installments, interest_rate, currency,\n" +
                "    status, priority, start_date, created_at, updated_at\n" +
                ") VALUES (\n" +
                "    $u, $n, $b, $b, 0,\n" +
                "    $pay, $inst, $rate, 'COP',\n" +
                "    'active', 'medium', $start, $now, $now\n" +
                ");",
                new Dictionary<string, object?>
                {
                    ["$u"] = userId,
                    ["$n"] = name,
                    ["$b"] = balance,
                    ["$pay"] = monthlyPayment,
                    ["$inst"] = Math.Max(1, installments),
                    ["$rate"] = interest,
                    ["$start"] = start,
                    ["$now"] = now
                },
                ct)
            .ConfigureAwait(false);

        // The installment count is raised to at least 1 in the parameters above, so 0 or negative
        // input is stored as 1.
        await PersistStepAsync(userId, 7, ct).ConfigureAwait(false);
    }

    public async Task RemoveDebtAsync(long userId, long id, CancellationToken ct = default)
    {
        await using var c = _factory.OpenReadWriteCreate();
        await ExecAsync(c, "DELETE FROM debts WHERE id = $id AND user_id = $u;", new Dictionary<string, object?>
        {
            ["$id"] = id,
            ["$u"] = userId
        }, ct).ConfigureAwait(false);
        await PersistStepAsync(userId, 7, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Records a manual cash asset in COP whose purchase and current values both equal the given
    /// value, then sets the step to 8. Negative values are rejected.
    /// </summary>
    public async Task AddAssetAsync(long userId, string name, decimal value, CancellationToken ct = default)
    {
        name = name.Trim();
        if (name.Length is > 120 or 0)
            throw new InvalidOperationException("El nombre del activo es obligatorio.");
        if (value < 0)
            throw new InvalidOperationException("El valor no puede ser negativo.");

        var now = Now();
        await using var c = _factory.OpenReadWriteCreate();
        await ExecAsync(c,
                "INSERT INTO assets (\n" +
                "    user_id, name, type, currency, current_value, purchase_value,\n" +
                "    produces_income, origin, is_archived, last_valued_at, created_at, updated_at\n" +
                ") VALUES (\n" +
                "    $u, $n, 'cash', 'COP', $v, $v,\n" +
                "    0, 'manual', 0, $now, $now, $now\n" +
                ");",
                new Dictionary<string, object?>
                {
                    ["$u"] = userId,
                    ["$n"] = name,
                    ["$v"] = value,
                    ["$now"] = now
                },
                ct)
            .ConfigureAwait(false);

        await PersistStepAsync(userId, 8, ct).ConfigureAwait(false);
    }

    public async Task RemoveAssetAsync(long userId, long id, CancellationToken ct = default)
    {
        await using var c = _factory.OpenReadWriteCreate();
        await ExecAsync(c, "DELETE FROM assets WHERE id = $id AND user_id = $u;", new Dictionary<string, object?>
        {
            ["$id"] = id,
            ["$u"] = userId
        }, ct).ConfigureAwait(false);
        await PersistStepAsync(userId, 8, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// The title must be 1–160 characters after trimming, and the target must be at least 1, so 0.5
    /// is rejected. A fund id of null or 0 leaves the goal unlinked. The target date is trimmed and
    /// stored as given, with no parsing, or as NULL when blank. The step then becomes 9.
    /// </summary>
    public async Task AddGoalAsync(
        long userId,
        string title,
        decimal target,
        string? targetDate,
        long? fundId,
        CancellationToken ct = default)
    {
        title = title.Trim();
        if (title.Length is > 160 or 0)
            throw new InvalidOperationException("El objetivo es obligatorio.");
        if (target < 1)
            throw new InvalidOperationException("El valor objetivo debe ser mayor que cero.");

        var now = Now();
        await using var c = _factory.OpenReadWriteCreate();
        await ExecAsync(c,
                "INSERT INTO goals (\n" +
                "    user_id, capital_fund_id, type, title, target_amount, current_amount,\n" +
                "    currency, target_date, status, color, icon, created_at, updated_at\n" +
                ") VALUES (\n" +
                "    $u, $fund, 'custom', $t, $target, 0,\n" +
                "    'COP', $td, 'active', '#6545DF', 'target', $now, $now\n" +
                ");",
                new Dictionary<string, object?>
                {
                    ["$u"] = userId,
                    ["$fund"] = fundId is null or 0 ? DBNull.Value : fundId.Value,
                    ["$t"] = title,
                    ["$target"] = target,
                    ["$td"] = !string.IsNullOrWhiteSpace(targetDate) ? targetDate.Trim() : DBNull.Value,
                    ["$now"] = now
                },
                ct)
            .ConfigureAwait(false);

        await PersistStepAsync(userId, 9, ct).ConfigureAwait(false);
    }

    public async Task RemoveGoalAsync(long userId, long id, CancellationToken ct = default)
    {
        await using var c = _factory.OpenReadWriteCreate();
        await ExecAsync(c, "DELETE FROM goals WHERE id = $id AND user_id = $u;", new Dictionary<string, object?>
        {
            ["$id"] = id,
            ["$u"] = userId
        }, ct).ConfigureAwait(false);
        await PersistStepAsync(userId, 9, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Records an expense flagged recurring that starts today (UTC), with its next due date derived
    /// from the frequency, then sets the step to 10. A null frequency means monthly. An
    /// unrecognised one is stored as given but scheduled one month ahead by NextDue.
    /// </summary>
    public async Task AddRecurringExpenseAsync(
        long userId,
        string name,
        decimal amount,
        string frequency,
        CancellationToken ct = default)
    {
        name = name.Trim();
        frequency = (frequency ?? "monthly").Trim().ToLowerInvariant();
        if (name.Length is > 160 or 0)
            throw new InvalidOperationException("La descripción del gasto es obligatoria.");
        if (amount < 0)
            throw new InvalidOperationException("El monto no puede ser negativo.");

        var now = Now();
        var d = DateOnly.FromDateTime(DateTime.UtcNow);
        // Month-based steps follow DateOnly.AddMonths, which clamps to the last day of a shorter
        // month, so a start on the 31st falls due at that month's end.
        var next = NextDue(d, frequency).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        var spent = d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

        await using var c = _factory.OpenReadWriteCreate();
        await ExecAsync(c,
                "INSERT INTO expenses (\n" +
                "    user_id, category, amount, description, spent_at, is_recurring,\n" +
                "    nature, payment_status, commits_liquidity, currency,\n" +
                "    frequency, recurrence_starts_at, recurrence_status, next_due_at,\n" +
                "    created_at, updated_at\n" +
                ") VALUES (\n" +
                "    $u, 'necessary', $amt, $n, $spent, 1,\n" +
                "    'recurring', 'pending', 1, 'COP',\n" +
                "    $freq, $spent, 'active', $next,\n" +
                "    $now, $now\n" +
                ");",
                new Dictionary<string, object?>
                {
                    ["$u"] = userId,
                    ["$amt"] = amount,
                    ["$n"] = name,
                    ["$spent"] = spent,
                    ["$freq"] = frequency,
                    ["$next"] = next,
                    ["$now"] = now
                },
                ct)
            .ConfigureAwait(false);

        await PersistStepAsync(userId, 10, ct).ConfigureAwait(false);
    }

    public async Task RemoveExpenseAsync(long userId, long id, CancellationToken ct = default)
    {
        await using var c = _factory.OpenReadWriteCreate();
        await ExecAsync(c, "DELETE FROM expenses WHERE id = $id AND user_id = $u;", new Dictionary<string, object?>
        {
            ["$id"] = id,
            ["$u"] = userId
        }, ct).ConfigureAwait(false);
        await PersistStepAsync(userId, 10, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Refuses to finish until a non-blank base currency exists, then marks the wizard complete on
    /// the same connection. It does not check which step the user reached.
    /// </summary>
    public async Task FinishAsync(long userId, CancellationToken ct = default)
    {
        await using var c = _factory.OpenReadWriteCreate();
        if (!await ScalarExistsAsync(c,
                "SELECT 1 FROM currency_settings\nWHERE user_id = $u AND base_currency IS NOT NULL AND TRIM(base_currency) != ''\nLIMIT 1;",
                userId, ct).ConfigureAwait(false))
            throw new InvalidOperationException("Configura tu país y moneda antes de finalizar.");

        await MarkCompleteAsync(c, userId, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Sets step 12 and the completion time, and clears wizard_meta, which drops any dismissed
    /// flag. onboarding_completed_at is filled only if empty. The second shape omits that column
    /// for schemas without it. If both shapes throw, the method returns without writing.
    /// </summary>
    private static async Task MarkCompleteAsync(SqliteConnection c, long userId, CancellationToken ct)
    {
        var now = Now();
        foreach (var update in new[]
                 {
                     "UPDATE users SET\n" +
                     "    wizard_step = 12,\n" +
                     "    wizard_completed_at = $now,\n" +
                     "    wizard_meta = NULL,\n" +
                     "    onboarding_completed_at = COALESCE(onboarding_completed_at, $now),\n" +
                     "    updated_at = $now\nWHERE id = $u;",
                     "UPDATE users SET\n" +
                     "    wizard_step = 12,\n" +
                     "    wizard_completed_at = $now,\n" +
                     "    wizard_meta = NULL,\n" +
                     "    updated_at = $now\nWHERE id = $u;"
                 })
        {
            try
            {
                await using var cmd = c.CreateCommand();
                cmd.CommandText = update;
                cmd.Parameters.AddWithValue("$now", now);
                cmd.Parameters.AddWithValue("$u", userId);
                await cmd.ExecuteNonQueryAsync(ct).ConfigureAwait(false);
                break;
            }
            catch (SqliteException)
            {
                // Older DBs may not have all columns yet.
            }
        }
    }

    /// <summary>
    /// Runs a query that takes a $u parameter and returns id and name in that order. On a
    /// SqliteException it returns whatever rows were read before the error, which is an empty list
    /// if the query itself failed.
    /// </summary>
    private static async Task<List<OnboardingNamedItem>> LoadNamedAsync(
        SqliteConnection c,
        string sql,
        long userId,
        CancellationToken ct)
    {
        var list = new List<OnboardingNamedItem>();
        try
        {
            await using var cmd = c.CreateCommand();
            cmd.CommandText = sql;
            cmd.Parameters.AddWithValue("$u", userId);
            await using var r = await cmd.ExecuteReaderAsync(ct).ConfigureAwait(false);
            while (await r.ReadAsync(ct).ConfigureAwait(false))
                list.Add(new OnboardingNamedItem(
                    Convert.ToInt64(r.GetValue(0), CultureInfo.InvariantCulture),
                    r.GetValue(1)?.ToString() ?? ""));
        }
        catch (SqliteException)
        {
        }

        return list;
    }

    /// <summary>
    /// True when the query yields any non-null first value. A query with no rows gives null, which
    /// means false, and so does a query error.
    /// </summary>
    private static async Task<bool> ScalarExistsAsync(SqliteConnection c, string sql, long userId,
        CancellationToken ct)
    {
        try
        {
            await using var cmd = c.CreateCommand();
            cmd.CommandText = sql;
            cmd.Parameters.AddWithValue("$u", userId);
            var o = await cmd.ExecuteScalarAsync(ct).ConfigureAwait(false);
            return o is not null;
        }
        catch (SqliteException)
        {
            return false;
        }
    }

    /// <summary>
    /// Returns one past the user's highest sort_order in the given table, or 1 when the user has no
    /// rows. The table name is spliced into the SQL, and the only caller passes a constant.
    /// </summary>
    private static async Task<int> NextSortAsync(SqliteConnection c, string table, long userId,
        CancellationToken ct)
    {
        await using var cmd = c.CreateCommand();
        cmd.CommandText = $"SELECT COALESCE(MAX(sort_order), 0) + 1 FROM {table} WHERE user_id = $u;";
        cmd.Parameters.AddWithValue("$u", userId);
        var o = await cmd.ExecuteScalarAsync(ct).ConfigureAwait(false);
        return Convert.ToInt32(o ?? 1);
    }

    /// <summary>
    /// Counts only live funds, so a soft-deleted fund with the highest order does not push new
    /// funds further down the list.
    /// </summary>
    private static async Task<int> NextFundSortAsync(SqliteConnection c, long userId, CancellationToken ct)
    {
        await using var cmd = c.CreateCommand();
        cmd.CommandText = "SELECT COALESCE(MAX(sort_order), 0) + 1 FROM capital_funds\n" +
                          "WHERE user_id = $u AND (deleted_at IS NULL OR deleted_at = '');";
        cmd.Parameters.AddWithValue("$u", userId);
        var o = await cmd.ExecuteScalarAsync(ct).ConfigureAwait(false);
        return Convert.ToInt32(o ?? 1);
    }

    /// <summary>
    /// Binds each entry by its key, turning null values into DBNull. The affected-row count is
    /// discarded, so a write that matched nothing returns normally.
    /// </summary>
    private static async Task ExecAsync(
        SqliteConnection c,
        string sql,
        Dictionary<string, object?> args,
        CancellationToken ct)
    {
        await using var cmd = c.CreateCommand();
        cmd.CommandText = sql;
        foreach (var kv in args)
            cmd.Parameters.AddWithValue(kv.Key, kv.Value ?? DBNull.Value);

        await cmd.ExecuteNonQueryAsync(ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Maps each known frequency to its next due date; for example, biweekly adds 14 days and
    /// quarterly adds 3 months. Any other value, including an empty string, falls back to one
    /// month.
    /// </summary>
    private static DateOnly NextDue(DateOnly from, string frequency) =>
        frequency switch
        {
            "daily" => from.AddDays(1),
            "weekly" => from.AddDays(7),
            "biweekly" => from.AddDays(14),
            "monthly" => from.AddMonths(1),
            "quarterly" => from.AddMonths(3),
            "semiannual" => from.AddMonths(6),
            "annual" => from.AddYears(1),
            _ => from.AddMonths(1)
        };

    /// <summary>
    /// Timestamps are UTC text in yyyy-MM-dd HH:mm:ss form, so string comparison orders them
    /// chronologically.
    /// </summary>
    private static string Now() =>
        DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
}
