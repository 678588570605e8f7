/*
 * Stores and serves per-user exchange rates in SQLite. It keeps each user's currency settings,
 * pulls rates for the base currency from an external HTTP API, stores manual rates, and resolves a
 * stored rate for a currency pair, either to build a display board or to convert an amount. Each
 * public method that reads or writes the database opens its own connection and runs
 * EnsureSchemaAsync first. RefreshAsync stores provider rows keyed base→code, and manual rows keep
 * whatever pair the caller gives; ResolveRateAsync therefore tries each pair direct and inverted,
 * in the source order set by the mode. Refresh outcomes go to currency_settings and
 * exchange_rate_fetch_logs, which LoadBoardAsync reads back for its status text.
 */
using System.Globalization;
using System.Net.Http;
using System.Text;
using System.Text.Json;

using Galnovex.Application.Abstractions;
using Galnovex.Application.ReadModels;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;

namespace Galnovex.Infrastructure.Persistence;

/// <summary>
/// All helpers are static and take the connection as a parameter, so the single connection opened
/// by a public method is shared through its whole call chain.
/// </summary>
public sealed class SqliteCurrencyService : ICurrencyService
{
    /// <summary>
    /// One client is shared by all instances; a request running past 15 seconds throws, and
    /// RefreshAsync records that as a failed fetch.
    /// </summary>
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(15) };

    /// <summary>
    /// Fixed set of supported codes with display labels. NormalizeCurrency maps any other code to
    /// COP, RefreshAsync stores only these codes, and the board lists them in this order.
    /// </summary>
    private static readonly (string Code, string Label)[] Currencies =
    [
        ("COP", "COP Peso Colombiano"),
        ("USD", "USD Dólar Estadounidense"),
        ("EUR", "EUR Euro"),
        ("MXN", "MXN Peso Mexicano"),
        ("CLP", "CLP Peso Chileno"),
        ("PEN", "PEN Sol Peruano"),
        ("ARS", "ARS Peso Argentino"),
        ("GBP", "GBP Libra Esterlina"),
        ("JPY", "JPY Yen"),
        ("BRL", "BRL Real Brasileño"),
    ];

    /// <summary>
    /// Written to the provider column of stored rates and to each fetch log row; ProviderLabel is
    /// only shown on the board.
    /// </summary>
    private const string ProviderName = "open_er_api";
    private const string ProviderLabel = "Open ER API";
    /// <summary>
    /// The {base} placeholder is replaced with the user's base currency in RefreshAsync.
    /// </summary>
    private const string ProviderEndpoint = "https://open.er-api.com/v6/latest/{base}";

    private readonly SqliteConnectionFactory _factory;
    private readonly ILogger<SqliteCurrencyService> _logger;

    public SqliteCurrencyService(SqliteConnectionFactory factory, ILogger<SqliteCurrencyService> logger)
    {
        _factory = factory;
        _logger = logger;
    }

    /// <summary>
    /// Builds the board for one user. Each non-base currency is resolved as code→base, while
    /// refresh stores base→code, so automatic mode usually finds the inverse row: a stored COP→USD
    /// of 0.00025 becomes 1/0.00025 = 4000 and displays "1 USD = 4000 COP". Any exception,
    /// including one from schema creation, is logged and returned as a model with DatabaseFound
    /// false and the exception message.
    /// </summary>
    public async Task<CurrencyBoardReadModel> LoadBoardAsync(long userId = 1, CancellationToken cancellationToken = default)
    {
        // Built outside the try so the error model can still offer the currency choices.
        var options = Currencies.Select(c => new CurrencyOption { Code = c.Code, Label = c.Label }).ToArray();

        try
        {
            await using var c = _factory.OpenReadWriteCreate();
            await EnsureSchemaAsync(c, cancellationToken).ConfigureAwait(false);

            var settings = await LoadSettingsAsync(c, userId, cancellationToken).ConfigureAwait(false);

            var rates = new List<CurrencyRateRow>();
            foreach (var (code, label) in Currencies)
            {
                // The base currency gets no row of its own.
                if (string.Equals(code, settings.BaseCurrency, StringComparison.OrdinalIgnoreCase)) continue;

                var resolved = await ResolveRateAsync(c, userId, settings.Mode, code, settings.BaseCurrency, settings.FallbackMaxAgeDays, cancellationToken).ConfigureAwait(false);
                // A currency with no stored rate in any allowed source is left off the board
                // instead of appearing empty.
                if (resolved is not { } r) continue;
                rates.Add(new CurrencyRateRow
                {
                    From = code,
                    FromLabel = label,
                    RateDisplay = $"1 {code} = {FormatRate(r.Rate)} {settings.BaseCurrency}",
                    SourceLabel = r.Source == "manual" ? "Tasa manual" : "Proveedor externo",
                    Provider = r.Provider,
                    AsOfDisplay = r.AsOf.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture),
                    Stale = r.Stale,
                });
            }

            // Reads the newest fetch log row and the stored last_error to produce the status text.
            var (lastLogStatus, lastLogStatusLabel) = await ResolveStatusAsync(c, userId, settings.LastError, cancellationToken).ConfigureAwait(false);

            return new CurrencyBoardReadModel
            {
                DatabaseFound = true,
                BaseCurrency = settings.BaseCurrency,
                BaseCurrencyLabel = LabelFor(settings.BaseCurrency),
                Mode = settings.Mode,
                ModeLabel = ModeLabelFor(settings.Mode),
                UsesProviderRates = settings.Mode != "manual",
                UsesManualRates = settings.Mode != "automatic",
                ProviderLabel = ProviderLabel,
                AutoUpdateEnabled = settings.AutoUpdateEnabled,
                FallbackMaxAgeDays = settings.FallbackMaxAgeDays,
                LastSuccessHuman = HumanizePast(settings.LastSuccessAt),
                StatusMeta = lastLogStatusLabel,
                LastError = settings.LastError,
                LatestLogStatus = lastLogStatus,
                Rates = rates,
                CurrencyOptions = options,
            };
        }
        catch (Exception ex)
        {
            // Schema, settings or lookup failures all end here.
            _logger.LogWarning(ex, "Currency board load failed for user {UserId}", userId);
            return new CurrencyBoardReadModel
            {
                DatabaseFound = false,
                ErrorMessage = ex.Message,
                CurrencyOptions = options,
            };
        }
    }

    /// <summary>
    /// Unknown currencies become COP, unknown modes become automatic, and the fallback window is
    /// clamped to 0..365 days (400 becomes 365, -3 becomes 0). The values and the current UTC time
    /// text are then passed to CurrencySettingsUpsert.
    /// </summary>
    public async Task SaveSettingsAsync(long userId, string baseCurrency, string mode, bool autoUpdate, int fallbackDays, CancellationToken cancellationToken = default)
    {
        var normalizedBase = NormalizeCurrency(baseCurrency);
        var normalizedMode = NormalizeMode(mode);
        var days = Math.Clamp(fallbackDays, 0, 365);

        await using var c = _factory.OpenReadWriteCreate();
        await EnsureSchemaAsync(c, cancellationToken).ConfigureAwait(false);

        await CurrencySettingsUpsert.UpsertFullSettingsAsync(
            c,
            userId,
            normalizedBase,
            normalizedMode,
            autoUpdate,
            days,
            NowText(),
            cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Codes are normalized before the equality check. Two unknown codes, or an unknown code and
    /// COP, both become COP→COP and are rejected. The conflict key includes as_of, so a second call
    /// on the same UTC day overwrites that day's rate. A call on a later day adds a new row, and
    /// lookups pick the newest date.
    /// </summary>
    public async Task SetManualRateAsync(long userId, string fromCurrency, string toCurrency, decimal rate, CancellationToken cancellationToken = default)
    {
        var from = NormalizeCurrency(fromCurrency);
        var to = NormalizeCurrency(toCurrency);
        if (string.Equals(from, to, StringComparison.OrdinalIgnoreCase))
            throw new InvalidOperationException("No se puede definir una tasa manual entre la misma moneda.");
        if (rate <= 0m)
            throw new InvalidOperationException("La tasa manual debe ser mayor que cero.");

        await using var c = _factory.OpenReadWriteCreate();
        await EnsureSchemaAsync(c, cancellationToken).ConfigureAwait(false);

        // Manual rates are dated with today's UTC date; FindStoredQuoteAsync marks them stale from
        // the next UTC day on.
        var asOf = DateOnly.FromDateTime(DateTime.UtcNow).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        var now = NowText();

        await using var cmd = c.CreateCommand();
        cmd.CommandText = @"INSERT INTO exchange_rates
    (user_id, from_currency, to_currency, rate, source, provider, as_of, fetched_at, metadata, created_at, updated_at)
VALUES
    ($u, $f, $t, $rate, 'manual', NULL, $asOf, $now, $meta, $now, $now)
ON CONFLICT(user_id, from_currency, to_currency, source, as_of) DO UPDATE SET
    rate = excluded.rate, fetched_at = excluded.fetched_at, metadata = excluded.metadata, updated_at = excluded.updated_at;";
        cmd.Parameters.AddWithValue("$u", userId);
        cmd.Parameters.AddWithValue("$f", from);
        cmd.Parameters.AddWithValue("$t", to);
        // Rates are kept as invariant text in a TEXT column so decimal digits survive;
        // TryParseDecimalInvariant reads them back.
        cmd.Parameters.AddWithValue("$rate", rate.ToString(CultureInfo.InvariantCulture));
        cmd.Parameters.AddWithValue("$asOf", asOf);
        cmd.Parameters.AddWithValue("$now", now);
        cmd.Parameters.AddWithValue("$meta", "{\"origin\":\"manual\"}");
        await cmd.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Fetches all rates for the base currency in one request and upserts one provider row per
    /// supported code.
    /// </summary>
    public async Task<CurrencyRefreshResult> RefreshAsync(long userId = 1, CancellationToken cancellationToken = default)
    {
        await using var c = _factory.OpenReadWriteCreate();
        await EnsureSchemaAsync(c, cancellationToken).ConfigureAwait(false);

        var settings = await LoadSettingsAsync(c, userId, cancellationToken).ConfigureAwait(false);
        // LoadSettingsAsync returns defaults when no row exists, so a separate existence check is
        // needed to refuse refresh before setup.
        var hasSettings = await HasSettingsRowAsync(c, userId, cancellationToken).ConfigureAwait(false);
        if (!hasSettings)
            return new CurrencyRefreshResult(false, 0, "Configura primero la moneda base (onboarding o Configuración → Moneda).");

        // Reused as last_fetch_at, as fetched_at on every stored row, and as started_at in the
        // log.
        var startedAt = DateTime.UtcNow;

        // Written before the HTTP call so an attempt is recorded even when the fetch then fails.
        await ExecAsync(c, "UPDATE currency_settings SET last_fetch_at = $now WHERE user_id = $u;",
            new Dictionary<string, object?> { ["$now"] = ToText(startedAt), ["$u"] = userId }, cancellationToken).ConfigureAwait(false);

        try
        {
            int count = 0;
            // GALNOVEX365_EXCHANGE_RATES_URL, when set, names another server for the same API (path kept).
            var server = Environment.GetEnvironmentVariable("GALNOVEX365_EXCHANGE_RATES_URL");
            // When the variable is set, a trailing slash is trimmed before "/v6/latest/{base}" is
            // appended, so values with or without the slash give the same path.
            var endpoint = string.IsNullOrWhiteSpace(server) ? ProviderEndpoint : server.Trim().TrimEnd('/') + "/v6/latest/{base}";
            var url = endpoint.Replace("{base}", settings.BaseCurrency, StringComparison.Ordinal);

            using var response = await Http.GetAsync(url, cancellationToken).ConfigureAwait(false);
            // A non-success HTTP status throws into the catch and is logged as a failed fetch.
            response.EnsureSuccessStatusCode();

            var payload = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
            using var document = JsonDocument.Parse(payload);
            var root = document.RootElement;
            // The body is accepted only when "result" is "success" and "rates" is a JSON object.
            if (!root.TryGetProperty("result", out var resultEl) ||
                resultEl.GetString() != "success" ||
                !root.TryGetProperty("rates", out var rates) ||
                rates.ValueKind != JsonValueKind.Object)
            {
                throw new InvalidOperationException($"El proveedor {ProviderName} devolvió una respuesta inválida para la base {settings.BaseCurrency}.");
            }

            // The provider's update time becomes the as_of date, falling back to now. Two
            // refreshes between provider updates share one date and upsert the same rows instead
            // of adding new ones.
            var asOf = root.TryGetProperty("time_last_update_unix", out var tlu) && tlu.TryGetInt64(out var unix)
                ? DateTimeOffset.FromUnixTimeSeconds(unix).UtcDateTime
                : DateTime.UtcNow;

            var asOfDate = asOf.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            // Stored on every row and in the success log so each rate can be traced to the request
            // and the provider timestamp.
            var meta = JsonSerializer.Serialize(new Dictionary<string, string?>
            {
                ["endpoint"] = url,
                ["time_last_update_utc"] = root.TryGetProperty("time_last_update_utc", out var tlUtc) ? tlUtc.GetString() : null,
            });

            // Only supported codes are stored. The base currency, codes missing from the response,
            // unparseable values and values ≤ 0 are skipped, and count reflects only rows written.
            foreach (var (code, _) in Currencies)
            {
                if (string.Equals(code, settings.BaseCurrency, StringComparison.OrdinalIgnoreCase)) continue;
                if (!rates.TryGetProperty(code, out var valueEl) || !TryGetDecimal(valueEl, out var value) || value <= 0m) continue;

                await using var cmd = c.CreateCommand();
                // Stored as base→code with source 'provider'; lookups in the opposite direction
                // invert it.
                cmd.CommandText = @"INSERT INTO exchange_rates
    (user_id, from_currency, to_currency, rate, source, provider, as_of, fetched_at, metadata, created_at, updated_at)
VALUES
    ($u, $f, $t, $rate, 'provider', $prov, $asOf, $fetched, $meta, $now, $now)
ON CONFLICT(user_id, from_currency, to_currency, source, as_of) DO UPDATE SET
    rate = excluded.rate, provider = excluded.provider, fetched_at = excluded.fetched_at,
    metadata = excluded.metadata, updated_at = excluded.updated_at;";
                cmd.Parameters.AddWithValue("$u", userId);
                cmd.Parameters.AddWithValue("$f", settings.BaseCurrency);
                cmd.Parameters.AddWithValue("$t", code);
                cmd.Parameters.AddWithValue("$rate", value.ToString(CultureInfo.InvariantCulture));
                cmd.Parameters.AddWithValue("$prov", ProviderName);
                cmd.Parameters.AddWithValue("$asOf", asOfDate);
                cmd.Parameters.AddWithValue("$fetched", ToText(startedAt));
                cmd.Parameters.AddWithValue("$meta", meta);
                cmd.Parameters.AddWithValue("$now", NowText());
                await cmd.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
                count++;
            }

            var finishedAt = DateTime.UtcNow;
            // Clearing last_error matters because ResolveStatusAsync shows a stored error ahead of
            // the log status.
            await ExecAsync(c, "UPDATE currency_settings SET last_success_at = $now, last_error = NULL WHERE user_id = $u;",
                new Dictionary<string, object?> { ["$now"] = ToText(finishedAt), ["$u"] = userId }, cancellationToken).ConfigureAwait(false);

            await InsertFetchLogAsync(c, userId, ProviderName, settings.BaseCurrency, "success", count, null, startedAt, finishedAt, meta, cancellationToken).ConfigureAwait(false);

            return new CurrencyRefreshResult(true, count, null);
        }
        catch (Exception ex)
        {
            // No transaction wraps the loop, so rows written before an exception stay stored while
            // the refresh is still reported as failed.
            _logger.LogWarning(ex, "Currency refresh failed for user {UserId}", userId);

            var finishedAt = DateTime.UtcNow;
            // last_success_at is left as it was, so the board keeps showing the last good refresh
            // time.
            await ExecAsync(c, "UPDATE currency_settings SET last_error = $err WHERE user_id = $u;",
                new Dictionary<string, object?> { ["$err"] = ex.Message, ["$u"] = userId }, cancellationToken).ConfigureAwait(false);

            await InsertFetchLogAsync(c, userId, ProviderName, settings.BaseCurrency, "failed", 0, ex.Message, startedAt, finishedAt, null, cancellationToken).ConfigureAwait(false);

            return new CurrencyRefreshResult(false, 0, ex.Message);
        }
    }

    /// <summary>
    /// Identical codes (after normalization) return the amount rounded to 2 places with rate 1 and
    /// source "identity", without opening the database. Otherwise the from→to rate is resolved, and
    /// null is returned when no allowed source has one. Example: 100 USD to COP with a stored
    /// COP→USD of 0.00025 inverts to 4000 and gives 400000.00.
    /// </summary>
    public async Task<CurrencyConversionResult?> ConvertAsync(long userId, decimal amount, string fromCurrency, string toCurrency, CancellationToken cancellationToken = default)
    {
        var from = NormalizeCurrency(fromCurrency);
        var to = NormalizeCurrency(toCurrency);
        if (string.Equals(from, to, StringComparison.OrdinalIgnoreCase))
            return new CurrencyConversionResult(decimal.Round(amount, 2, MidpointRounding.AwayFromZero), from, to, 1m, false, "identity", null, DateOnly.FromDateTime(DateTime.UtcNow));

        await using var c = _factory.OpenReadWriteCreate();
        await EnsureSchemaAsync(c, cancellationToken).ConfigureAwait(false);

        var settings = await LoadSettingsAsync(c, userId, cancellationToken).ConfigureAwait(false);
        if (await ResolveRateAsync(c, userId, settings.Mode, from, to, settings.FallbackMaxAgeDays, cancellationToken).ConfigureAwait(false) is not { } resolved)
            return null;

        // AwayFromZero rounds a midpoint up in magnitude: 2.345 becomes 2.35 and -2.345 becomes
        // -2.35.
        var converted = decimal.Round(amount * resolved.Rate, 2, MidpointRounding.AwayFromZero);
        return new CurrencyConversionResult(converted, from, to, resolved.Rate, resolved.Stale, resolved.Source, resolved.Provider, resolved.AsOf);
    }

    /// <summary>
    /// Every statement uses IF NOT EXISTS, so running this on each call leaves existing data alone.
    /// Dates are stored as yyyy-MM-dd text, so the as_of &gt;= $minDate string comparison follows
    /// date order. The UNIQUE key is the ON CONFLICT target of both rate upserts, so they depend on
    /// it staying as declared.
    /// </summary>
    private static async Task EnsureSchemaAsync(SqliteConnection c, CancellationToken ct)
    {
        await CurrencySettingsUpsert.EnsureSchemaAsync(c, ct).ConfigureAwait(false);

        await using var cmd = c.CreateCommand();
        cmd.CommandText = @"CREATE TABLE IF NOT EXISTS exchange_rates (
    id INTEGER PRIMARY KEY AUTOINCREMENT,
    user_id INTEGER NOT NULL,
    from_currency TEXT NOT NULL,
    to_currency TEXT NOT NULL,
    rate TEXT NOT NULL,
    source TEXT NOT NULL,
    provider TEXT NULL,
    as_of TEXT NOT NULL,
    fetched_at TEXT NOT NULL,
    metadata TEXT NULL,
    created_at TEXT NULL,
    updated_at TEXT NULL,
    UNIQUE(user_id, from_currency, to_currency, source, as_of)
);
CREATE INDEX IF NOT EXISTS exchange_rates_user_pair_as_of_index
    ON exchange_rates(user_id, from_currency, to_currency, as_of);

CREATE TABLE IF NOT EXISTS exchange_rate_fetch_logs (
    id INTEGER PRIMARY KEY AUTOINCREMENT,
    user_id INTEGER NOT NULL,
    provider TEXT NOT NULL,
    base_currency TEXT NOT NULL,
    status TEXT NOT NULL,
    rates_count INTEGER NOT NULL DEFAULT 0,
    error TEXT NULL,
    started_at TEXT NULL,
    finished_at TEXT NULL,
    metadata TEXT NULL,
    created_at TEXT NULL,
    updated_at TEXT NULL
);
CREATE INDEX IF NOT EXISTS exchange_rate_fetch_logs_user_created_index
    ON exchange_rate_fetch_logs(user_id, created_at);";
        await cmd.ExecuteNonQueryAsync(ct).ConfigureAwait(false);
    }

    /// <summary>
    /// True when the user has a settings row, whatever its contents.
    /// </summary>
    private static async Task<bool> HasSettingsRowAsync(SqliteConnection c, long userId, CancellationToken ct)
    {
        await using var cmd = c.CreateCommand();
        cmd.CommandText = "SELECT 1 FROM currency_settings WHERE user_id = $u LIMIT 1;";
        cmd.Parameters.AddWithValue("$u", userId);
        var result = await cmd.ExecuteScalarAsync(ct).ConfigureAwait(false);
        return result is not null;
    }

    private readonly record struct SettingsRow(
        string BaseCurrency,
        string Mode,
        bool AutoUpdateEnabled,
        int FallbackMaxAgeDays,
        DateTime? LastSuccessAt,
        string? LastError);

    /// <summary>
    /// A missing row yields COP, automatic, auto-update on and a 7-day window. A present row with
    /// null columns falls back per column, but a null auto_update_enabled reads as off. Currency
    /// and mode are normalized again on the way out.
    /// </summary>
    private static async Task<SettingsRow> LoadSettingsAsync(SqliteConnection c, long userId, CancellationToken ct)
    {
        await using var cmd = c.CreateCommand();
        cmd.CommandText = @"SELECT base_currency, mode, auto_update_enabled, fallback_max_age_days, last_success_at, last_error
FROM currency_settings WHERE user_id = $u LIMIT 1;";
        cmd.Parameters.AddWithValue("$u", userId);
        await using var reader = await cmd.ExecuteReaderAsync(ct).ConfigureAwait(false);
        if (!await reader.ReadAsync(ct).ConfigureAwait(false))
            return new SettingsRow("COP", "automatic", true, 7, null, null);

        var baseCurrency = reader.IsDBNull(0) ? "COP" : reader.GetString(0);
        var mode = reader.IsDBNull(1) ? "automatic" : reader.GetString(1);
        var autoUpdate = !reader.IsDBNull(2) && reader.GetInt64(2) != 0;
        var fallback = reader.IsDBNull(3) ? 7 : (int)reader.GetInt64(3);
        // Stored timestamps carry no offset; ParseText tags them as UTC so HumanizePast compares
        // against UtcNow.
        DateTime? successAt = reader.IsDBNull(4) ? null : ParseText(reader.GetString(4));
        var error = reader.IsDBNull(5) ? null : reader.GetString(5);

        return new SettingsRow(NormalizeCurrency(baseCurrency), NormalizeMode(mode), autoUpdate, fallback, successAt, error);
    }

    /// <summary>
    /// Rate is always &gt; 0. Stale is true when the date is before today (UTC) or the row came
    /// from the age-ignoring pass.
    /// </summary>
    private readonly record struct ResolvedRate(decimal Rate, string Source, string? Provider, DateOnly AsOf, bool Stale);

    /// <summary>
    /// Mixed mode tries, in order: manual direct, manual inverse, provider direct and provider
    /// inverse within the age window. It then repeats the same four lookups without the window. The
    /// window only applies to provider rows, so the second pass can only add provider rows older
    /// than the window, and those always come back stale.
    /// </summary>
    private static async Task<ResolvedRate?> ResolveRateAsync(SqliteConnection c, long userId, string mode, string from, string to, int fallbackMaxAgeDays, CancellationToken ct)
    {
        var sources = SourcesFor(mode);

        // First pass — honours fallbackMaxAgeDays on provider rows so stale rates are hidden.
        foreach (var source in sources)
        {
            if (await FindStoredQuoteAsync(c, userId, from, to, source, fallbackMaxAgeDays, ignoreMaxAge: false, ct).ConfigureAwait(false) is { } direct)
                return direct;

            if (await FindStoredQuoteAsync(c, userId, to, from, source, fallbackMaxAgeDays, ignoreMaxAge: false, ct).ConfigureAwait(false) is { } inverse)
                return Invert(inverse);
        }

        // Second pass — drop the age gate and accept whatever row of the preferred source(s) we
        // have; such rates are flagged as stale.
        foreach (var source in sources)
        {
            if (await FindStoredQuoteAsync(c, userId, from, to, source, fallbackMaxAgeDays, ignoreMaxAge: true, ct).ConfigureAwait(false) is { } direct)
                return direct;

            if (await FindStoredQuoteAsync(c, userId, to, from, source, fallbackMaxAgeDays, ignoreMaxAge: true, ct).ConfigureAwait(false) is { } inverse)
                return Invert(inverse);
        }

        return null;
    }

    /// <summary>
    /// Returns the newest row for one pair and source; same-date ties go to the latest fetched_at,
    /// then the highest id. If that row's rate is unparseable or ≤ 0, it returns null rather than
    /// an older row. An as_of not in yyyy-MM-dd form makes ParseExact throw.
    /// </summary>
    private static async Task<ResolvedRate?> FindStoredQuoteAsync(SqliteConnection c, long userId, string from, string to, string source, int fallbackMaxAgeDays, bool ignoreMaxAge, CancellationToken ct)
    {
        var providerWindow = source == "provider" && !ignoreMaxAge;

        await using var cmd = c.CreateCommand();
        var sql = @"SELECT rate, provider, as_of FROM exchange_rates
WHERE user_id = $u AND from_currency = $f AND to_currency = $t AND source = $s";
        if (providerWindow) sql += " AND as_of >= $minDate";
        sql += " ORDER BY as_of DESC, fetched_at DESC, id DESC LIMIT 1;";
        cmd.CommandText = sql;
        cmd.Parameters.AddWithValue("$u", userId);
        cmd.Parameters.AddWithValue("$f", from);
        cmd.Parameters.AddWithValue("$t", to);
        cmd.Parameters.AddWithValue("$s", source);

        if (providerWindow)
        {
            var today = DateOnly.FromDateTime(DateTime.UtcNow);
            // With 7 days and today the 10th, rows dated the 3rd or later qualify; a negative
            // setting is treated as 0, allowing only today's rows.
            var minDate = today.AddDays(-Math.Max(0, fallbackMaxAgeDays));
            cmd.Parameters.AddWithValue("$minDate", minDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
        }

        await using var reader = await cmd.ExecuteReaderAsync(ct).ConfigureAwait(false);
        if (!await reader.ReadAsync(ct).ConfigureAwait(false)) return null;

        var rateText = reader.GetString(0);
        if (!TryParseDecimalInvariant(rateText, out var rate) || rate <= 0m) return null;
        var provider = reader.IsDBNull(1) ? null : reader.GetString(1);
        var asOfText = reader.GetString(2);
        var asOf = DateOnly.ParseExact(asOfText, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None);
        var todayUtc = DateOnly.FromDateTime(DateTime.UtcNow);
        var stale = asOf < todayUtc || ignoreMaxAge;
        return new ResolvedRate(rate, source, provider, asOf, stale);
    }

    /// <summary>
    /// Division cannot be by zero because FindStoredQuoteAsync rejects rates ≤ 0; source, provider,
    /// date and staleness carry over unchanged.
    /// </summary>
    private static ResolvedRate Invert(ResolvedRate q) => q with { Rate = 1m / q.Rate };

    /// <summary>
    /// List order is lookup priority, so in mixed mode a manual rate beats a provider rate for the
    /// same pair.
    /// </summary>
    private static IReadOnlyList<string> SourcesFor(string mode) => mode switch
    {
        "manual" => ["manual"],
        "mixed" => ["manual", "provider"],
        _ => ["provider"],
    };

    /// <summary>
    /// Returns the newest log status by id with a display label. A non-blank lastError wins over
    /// the log, any other status than "success" reads as failed, and no log at all gives the
    /// no-updates text.
    /// </summary>
    private static async Task<(string? STATUS, string Label)> ResolveStatusAsync(SqliteConnection c, long userId, string? lastError, CancellationToken ct)
    {
        await using var cmd = c.CreateCommand();
        cmd.CommandText = "SELECT status FROM exchange_rate_fetch_logs WHERE user_id = $u ORDER BY id DESC LIMIT 1;";
        cmd.Parameters.AddWithValue("$u", userId);
        // No row makes ExecuteScalarAsync return null, which stays null here.
        var logStatus = await cmd.ExecuteScalarAsync(ct).ConfigureAwait(false) as string;

        if (!string.IsNullOrWhiteSpace(lastError)) return (logStatus, "Error: " + lastError);
        if (logStatus is not null) return (logStatus, "Estado: " + (logStatus == "success" ? "Éxito" : "Fallido"));
        return (null, "Sin actualizaciones aún");
    }

    /// <summary>
    /// Null error or metadata are stored as SQL NULL.
    /// </summary>
    private static async Task InsertFetchLogAsync(SqliteConnection c, long userId, string provider, string baseCurrency, string status, int ratesCount, string? error, DateTime startedAt, DateTime finishedAt, string? metadata, CancellationToken ct)
    {
        await using var cmd = c.CreateCommand();
        cmd.CommandText = @"INSERT INTO exchange_rate_fetch_logs
    (user_id, provider, base_currency, status, rates_count, error, started_at, finished_at, metadata, created_at, updated_at)
VALUES
    ($u, $p, $b, $s, $rc, $err, $started, $finished, $meta, $now, $now);";
        cmd.Parameters.AddWithValue("$u", userId);
        cmd.Parameters.AddWithValue("$p", provider);
        cmd.Parameters.AddWithValue("$b", baseCurrency);
        cmd.Parameters.AddWithValue("$s", status);
        cmd.Parameters.AddWithValue("$rc", ratesCount);
        cmd.Parameters.AddWithValue("$err", error ?? (object)DBNull.Value);
        cmd.Parameters.AddWithValue("$started", ToText(startedAt));
        cmd.Parameters.AddWithValue("$finished", ToText(finishedAt));
        cmd.Parameters.AddWithValue("$meta", metadata ?? (object)DBNull.Value);
        cmd.Parameters.AddWithValue("$now", NowText());
        await cmd.ExecuteNonQueryAsync(ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Null dictionary values become DBNull so the parameter binds as SQL NULL.
    /// </summary>
    private static async Task ExecAsync(SqliteConnection c, string sql, IReadOnlyDictionary<string, object?> parameters, CancellationToken ct)
    {
        await using var cmd = c.CreateCommand();
        cmd.CommandText = sql;
        foreach (var (key, value) in parameters)
            cmd.Parameters.AddWithValue(key, value ?? DBNull.Value);
        await cmd.ExecuteNonQueryAsync(ct).ConfigureAwait(false);
    }

    private static string NowText() => ToText(DateTime.UtcNow);
    /// <summary>
    /// Second precision with no offset; ParseText reads this form back as UTC.
    /// </summary>
    private static string ToText(DateTime dt) => dt.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
    private static DateTime ParseText(string text) => DateTime.SpecifyKind(DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.None), DateTimeKind.Utc);

    /// <summary>
    /// Also accepts exponent notation, so "1.5E-3" parses to 0.0015.
    /// </summary>
    private static bool TryParseDecimalInvariant(string text, out decimal value) =>
        decimal.TryParse(text, NumberStyles.Number | NumberStyles.AllowLeadingSign | NumberStyles.AllowTrailingSign | NumberStyles.AllowExponent, CultureInfo.InvariantCulture, out value);

    /// <summary>
    /// Accepts a JSON number or a numeric string. The string path does not allow exponents, and
    /// numbers outside decimal range fail and are skipped by the caller.
    /// </summary>
    private static bool TryGetDecimal(JsonElement element, out decimal value)
    {
        if (element.ValueKind == JsonValueKind.Number && element.TryGetDecimal(out value)) return true;
        if (element.ValueKind == JsonValueKind.String && decimal.TryParse(element.GetString(), NumberStyles.Number, CultureInfo.InvariantCulture, out value)) return true;
        value = 0m;
        return false;
    }

    /// <summary>
    /// Up to ten decimals with trailing zeros dropped: 4000.0000 prints "4000", 0.000250 prints
    /// "0.00025".
    /// </summary>
    private static string FormatRate(decimal rate) => rate.ToString("0.##########", CultureInfo.InvariantCulture);

    /// <summary>
    /// " usd " becomes "USD"; null, blank or unsupported codes such as "XYZ" become "COP".
    /// </summary>
    private static string NormalizeCurrency(string? currency)
    {
        var upper = (currency ?? string.Empty).Trim().ToUpperInvariant();
        return Currencies.Any(c => c.Code == upper) ? upper : "COP";
    }

    /// <summary>
    /// Anything other than manual or mixed, including null, becomes automatic.
    /// </summary>
    private static string NormalizeMode(string? mode)
    {
        var lower = (mode ?? string.Empty).Trim().ToLowerInvariant();
        return lower is "manual" or "mixed" ? lower : "automatic";
    }

    /// <summary>
    /// Codes outside the list display as the bare code.
    /// </summary>
    private static string LabelFor(string code)
    {
        foreach (var (c, label) in Currencies)
            if (c == code) return label;
        return code;
    }

    private static string ModeLabelFor(string mode) => mode switch
    {
        "manual" => "Manual",
        "mixed" => "Mixto",
        _ => "Automático",
    };

    /// <summary>
    /// Buckets the elapsed time with Math.Round, which rounds halves to even. 3 h 20 min is 3.33 h
    /// and reads "hace 3 horas"; 100 days gives 100/30 = 3.33 and reads "hace 3 meses". A time in
    /// the future gives a negative span and falls into the seconds bucket.
    /// </summary>
    private static string HumanizePast(DateTime? at)
    {
        if (at is null) return "—";
        var span = DateTime.UtcNow - at.Value;

        if (span.TotalSeconds < 45) return "hace unos segundos";
        if (span.TotalMinutes < 1.5) return "hace un minuto";
        if (span.TotalMinutes < 45) return $"hace {(int)Math.Round(span.TotalMinutes)} minutos";
        if (span.TotalHours < 1.5) return "hace una hora";
        if (span.TotalHours < 22) return $"hace {(int)Math.Round(span.TotalHours)} horas";
        if (span.TotalDays < 1.5) return "hace un día";
        if (span.TotalDays < 25) return $"hace {(int)Math.Round(span.TotalDays)} días";
        if (span.TotalDays < 45) return "hace un mes";
        if (span.TotalDays < 320) return $"hace {(int)Math.Round(span.TotalDays / 30)} meses";
        if (span.TotalDays < 548) return "hace un año";
        return $"hace {(int)Math.Round(span.TotalDays / 365)} años";
    }
}
