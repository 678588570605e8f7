/*
 * Stores and reads a per-user money display mode, "full" or "abbreviated", in SQLite, and builds
 * formatted money previews. Each public call opens a connection and creates the two tables if
 * absent. Reads check the cache table first, where the mode is a PHP-serialized string with an
 * expiration, then the UI preferences table, and default to full. Saving writes both tables. The
 * last loaded or saved mode and user id stay in instance fields so IsAbbreviatedEnabledAsync can
 * skip the database for that user, and load and save both pass the mode to AppearanceDisplayMode.
 */
using System.Text.RegularExpressions;
using Galnovex.Application;
using Galnovex.Application.Abstractions;
using Galnovex.Application.Events;
using Galnovex.Application.ReadModels;

using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;

namespace Galnovex.Infrastructure.Persistence;

/// <summary>Persists display mode as serialized PHP string (full | abbreviated) in the cache table + UI prefs.</summary>
public sealed class SqliteAppearanceStore : IAppearanceStore
{
    /// <summary>
    /// These are the only two stored modes, and Normalize maps any other text to full.
    /// </summary>
    private const string DisplayFull = "full";
    private const string DisplayAbbreviated = "abbreviated";
    /// <summary>
    /// Prepended to PrefKey to form the cache key, e.g. user 7 gives
    /// "galnovex365-cache-ui.money_display.7".
    /// </summary>
    private const string CachePrefix = "galnovex365-cache-";
    private readonly SqliteConnectionFactory _factory;
    private readonly ILogger<SqliteAppearanceStore> _logger;

    /// <summary>
    /// Mode and user from the last successful load or save, starting as full with user -1 before
    /// any load.
    /// </summary>
    private string _cachedMode = DisplayFull;
    private long _cachedUserId = -1;

    public SqliteAppearanceStore(SqliteConnectionFactory factory, ILogger<SqliteAppearanceStore> logger)
    {
        _factory = factory;
        _logger = logger;
    }

    /// <summary>
    /// Any exception, including one from schema creation, is caught and returns DatabaseFound false
    /// with the message, full mode and COP previews; the cached fields and AppearanceDisplayMode
    /// are then left unchanged.
    /// </summary>
    public async Task<AppearanceBoardReadModel> LoadAsync(long userId = 1, CancellationToken cancellationToken = default)
    {
        try
        {
            await using SqliteConnection c = _factory.OpenReadWriteCreate();
            await EnsureSchemaAsync(c, cancellationToken).ConfigureAwait(false);
            string mode = await ReadModeAsync(c, userId, cancellationToken).ConfigureAwait(false);
            string currency = await ReadBaseCurrencyAsync(c, userId, cancellationToken).ConfigureAwait(false);
            // The cache is updated only after both the mode and currency reads succeed.
            _cachedMode = mode;
            _cachedUserId = userId;
            AppearanceDisplayMode.Apply(mode);

            // With the default PreviewAmount and COP, the previews are "$35.500.000 COP" and
            // "$35,5M COP".
            return new AppearanceBoardReadModel
            {
                DatabaseFound = true,
                MoneyDisplay = mode,
                BaseCurrency = currency,
                FullExample = FormatMoney(PreviewAmount, currency, compact: false),
                AbbreviatedExample = FormatMoney(PreviewAmount, currency, compact: true, forceAbbreviate: true),
            };
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Appearance board load failed");
            return new AppearanceBoardReadModel
            {
                DatabaseFound = false,
                ErrorMessage = ex.Message,
                MoneyDisplay = DisplayFull,
                FullExample = FormatMoney(PreviewAmount, "COP", compact: false),
                AbbreviatedExample = FormatMoney(PreviewAmount, "COP", compact: true, forceAbbreviate: true),
            };
        }
    }

    /// <summary>
    /// Any input other than "abbreviated" in any letter case, including null, is saved as full.
    /// </summary>
    public async Task SaveMoneyDisplayAsync(long userId, string moneyDisplay, CancellationToken cancellationToken = default)
    {
        string mode = string.Equals(moneyDisplay, DisplayAbbreviated, StringComparison.OrdinalIgnoreCase)
            ? DisplayAbbreviated
            : DisplayFull;

        await using SqliteConnection c = _factory.OpenReadWriteCreate();
        await EnsureSchemaAsync(c, cancellationToken).ConfigureAwait(false);
        await WriteModeAsync(c, userId, mode, cancellationToken).ConfigureAwait(false);
        // Unlike LoadAsync, a database failure here propagates and leaves the cache as it was;
        // only saving raises AppearanceSettingsChanged.
        _cachedMode = mode;
        _cachedUserId = userId;
        AppearanceDisplayMode.Apply(mode);
        AppearanceSettingsChanged.Notify();
    }

    public async Task<bool> IsAbbreviatedEnabledAsync(long userId = 1, CancellationToken cancellationToken = default)
    {
        // A hit for the same user needs no connection; another user triggers a full load, which
        // then replaces the cached user.
        if (_cachedUserId == userId)
        {
            return _cachedMode == DisplayAbbreviated;
        }

        // If the load fails, the board reports full, so this returns false.
        AppearanceBoardReadModel board = await LoadAsync(userId, cancellationToken).ConfigureAwait(false);
        return board.MoneyDisplay == DisplayAbbreviated;
    }

    /// <summary>
    /// Idempotent, so it runs before every read or write and a fresh database works;
    /// currency_settings is not created here.
    /// </summary>
    private static async Task EnsureSchemaAsync(SqliteConnection c, CancellationToken ct)
    {
        await using SqliteCommand cmd = c.CreateCommand();
        cmd.CommandText = """
            CREATE TABLE IF NOT EXISTS cache (
                key TEXT NOT NULL PRIMARY KEY,
                value TEXT NOT NULL,
                expiration INTEGER NOT NULL
            );
            """;
        await cmd.ExecuteNonQueryAsync(ct).ConfigureAwait(false);

        await using SqliteCommand cmd2 = c.CreateCommand();
        cmd2.CommandText = """
            CREATE TABLE IF NOT EXISTS galnovex_ui_preferences (
                user_id INTEGER NOT NULL,
                pref_key TEXT NOT NULL,
                pref_value TEXT NOT NULL,
                PRIMARY KEY (user_id, pref_key)
            );
            """;
        await cmd2.ExecuteNonQueryAsync(ct).ConfigureAwait(false);
    }

    private static async Task<string> ReadModeAsync(SqliteConnection c, long userId, CancellationToken ct)
    {
        // 1) Serialized PHP string in the cache table
        string cacheKey = CachePrefix + PrefKey(userId);
        // Cache rows whose expiration is at or before the current Unix second are ignored, so
        // reading falls through to the preferences table.
        long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        await using (SqliteCommand cmd = c.CreateCommand())
        {
            cmd.CommandText = "SELECT value FROM cache WHERE key = $k AND expiration > $exp LIMIT 1;";
            cmd.Parameters.AddWithValue("$k", cacheKey);
            cmd.Parameters.AddWithValue("$exp", now);
            // A non-string or unparsable cache value also falls through to the preferences table.
            if (await cmd.ExecuteScalarAsync(ct).ConfigureAwait(false) is string raw
                && TryParsePhpSerializedString(raw) is { } parsed)
            {
                return Normalize(parsed);
            }
        }

        // 2) UI prefs fallback
        await using (SqliteCommand cmd = c.CreateCommand())
        {
            cmd.CommandText = """
                SELECT pref_value FROM galnovex_ui_preferences
                WHERE user_id = $u AND pref_key = $k LIMIT 1;
                """;
            cmd.Parameters.AddWithValue("$u", userId);
            cmd.Parameters.AddWithValue("$k", PrefKey(userId));
            // A blank preference counts as missing, leaving the full default.
            if (await cmd.ExecuteScalarAsync(ct).ConfigureAwait(false) is string pref && !string.IsNullOrWhiteSpace(pref))
            {
                return Normalize(pref);
            }
        }

        return DisplayFull;
    }

    private static async Task WriteModeAsync(SqliteConnection c, long userId, string mode, CancellationToken ct)
    {
        string cacheKey = CachePrefix + PrefKey(userId);
        string serialized = PhpSerializeString(mode);
        await using (SqliteCommand cmd = c.CreateCommand())
        {
            cmd.CommandText = """
                INSERT INTO cache (key, value, expiration) VALUES ($k, $v, $e)
                ON CONFLICT(key) DO UPDATE SET value = excluded.value, expiration = excluded.expiration;
                """;
            cmd.Parameters.AddWithValue("$k", cacheKey);
            cmd.Parameters.AddWithValue("$v", serialized);
            // This expiration is far larger than the current Unix time, so the row keeps passing
            // the expiration check in ReadModeAsync.
            cmd.Parameters.AddWithValue("$e", 253402300799L);
            await cmd.ExecuteNonQueryAsync(ct).ConfigureAwait(false);
        }

        // The preferences row holds the plain mode, so it works as a fallback when the cache row
        // expires or is unreadable.
        await using (SqliteCommand cmd = c.CreateCommand())
        {
            cmd.CommandText = """
                INSERT INTO galnovex_ui_preferences (user_id, pref_key, pref_value) VALUES ($u, $k, $v)
                ON CONFLICT(user_id, pref_key) DO UPDATE SET pref_value = excluded.pref_value;
                """;
            cmd.Parameters.AddWithValue("$u", userId);
            cmd.Parameters.AddWithValue("$k", PrefKey(userId));
            cmd.Parameters.AddWithValue("$v", mode);
            await cmd.ExecuteNonQueryAsync(ct).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// A missing table or any other SqliteException, a null value or a blank code all give COP; a
    /// value like " usd " becomes "USD".
    /// </summary>
    private static async Task<string> ReadBaseCurrencyAsync(SqliteConnection c, long userId, CancellationToken ct)
    {
        try
        {
            await using SqliteCommand cmd = c.CreateCommand();
            cmd.CommandText = "SELECT base_currency FROM currency_settings WHERE user_id = $u LIMIT 1;";
            cmd.Parameters.AddWithValue("$u", userId);
            if (await cmd.ExecuteScalarAsync(ct).ConfigureAwait(false) is string code && !string.IsNullOrWhiteSpace(code))
            {
                return code.Trim().ToUpperInvariant();
            }
        }
        catch (SqliteException)
        {
        }

        return "COP";
    }

    private static string PrefKey(long userId) => $"ui.money_display.{userId}";

    private static string Normalize(string mode)
        => string.Equals(mode, DisplayAbbreviated, StringComparison.OrdinalIgnoreCase) ? DisplayAbbreviated : DisplayFull;

    /// <summary>Serializes a string in PHP serialize() format.</summary>
    private static string PhpSerializeString(string value)
        => $"s:{value.Length}:\"{value}\";";

    /// <summary>
    /// Accepts a bare mode, a PHP-serialized string, or base64 of a serialized string, and returns
    /// null for anything else.
    /// </summary>
    private static string? TryParsePhpSerializedString(string raw)
    {
        if (string.IsNullOrWhiteSpace(raw))
        {
            return null;
        }

        string t = raw.Trim();
        // Only exact lower-case bare values are returned here; other casings must match the
        // serialized pattern.
        if (t == DisplayFull || t == DisplayAbbreviated)
        {
            return t;
        }

        // Only text without ':' and ';' is tried as base64; invalid base64 is kept as-is and then
        // fails the pattern.
        if (!t.Contains(':') && !t.Contains(';'))
        {
            try
            {
                byte[] bytes = Convert.FromBase64String(t);
                t = System.Text.Encoding.UTF8.GetString(bytes);
            }
            catch (FormatException)
            {
            }
        }

        // The pattern must span the whole text, and the declared length is never compared, e.g.
        // s:11:"abbreviated"; yields abbreviated.
        Match m = Regex.Match(t, @"^s:\d+:""(.*?)"";$", RegexOptions.CultureInvariant);
        if (!m.Success)
        {
            return null;
        }

        return m.Groups[1].Value;
    }

    internal static string FormatMoney(decimal amount, string currency, bool compact = false, bool forceAbbreviate = false)
    {
        currency = currency.Trim().ToUpperInvariant();
        // An unknown code is used as its own symbol, e.g. "XYZ" gives "XYZ1.234,00 XYZ".
        string symbol = Symbols.TryGetValue(currency, out string? s) ? s : currency;

        decimal abs = Math.Abs(amount);
        // Abbreviation needs both flags; compact alone still gives the full format.
        if (compact && forceAbbreviate)
        {
            (decimal Threshold, string Suffix)[] tiers =
            [
                (1_000_000_000m, "B"),
                (1_000_000m, "M"),
                (1_000m, "K"),
            ];
            // Tiers go from largest to smallest, so 35,500,000 matches M before K and gives 35.5,
            // shown as "35,5"; amounts under 1,000 fall through to the full format.
            foreach ((decimal threshold, string suffix) in tiers)
            {
                if (abs >= threshold)
                {
                    // Dividing the signed amount keeps negatives, e.g. -2,500 COP gives "$-2,5K
                    // COP".
                    decimal value = amount / threshold;
                    string core = value.ToString("0.0", System.Globalization.CultureInfo.GetCultureInfo("es-CO"));
                    return $"{symbol}{core}{suffix} {currency}";
                }
            }
        }

        // Zero-decimal currencies still get two decimals when the amount has a fraction, e.g.
        // 1234.5 COP gives "$1.234,50 COP".
        sbyte decimals = ZeroDecimal.Contains(currency) ? (sbyte)0 : (sbyte)2;
        if (decimals == 0 && Math.Abs(amount - Math.Round(amount)) > 0.00001m)
        {
            decimals = 2;
        }

        System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.GetCultureInfo("es-CO");
        // The N format groups with "." and rounds to the chosen decimals under es-CO.
        string number = amount.ToString($"N{decimals}", culture);
        return $"{symbol}{number} {currency}";
    }

    /// <summary>
    /// Lookups ignore case, though FormatMoney already upper-cases the code before using these
    /// tables.
    /// </summary>
    private static readonly HashSet<string> ZeroDecimal = new(StringComparer.OrdinalIgnoreCase) { "JPY", "CLP", "COP" };
    private static readonly Dictionary<string, string> Symbols = new(StringComparer.OrdinalIgnoreCase)
    {
        ["ARS"] = "$", ["BRL"] = "R$", ["CLP"] = "$", ["COP"] = "$", ["EUR"] = "€",
        ["GBP"] = "£", ["JPY"] = "¥", ["MXN"] = "$", ["PEN"] = "S/", ["USD"] = "$",
    };

    private const decimal PreviewAmount = 35_500_000m;
}
