/*
 * Reads and writes one user's account data in a SQLite database: profile, preferences, password,
 * sessions, data export and account deletion. LoadAsync opens one read-only connection, hands it
 * to private loaders that each query one area, merges in the money-display setting from the
 * appearance store and returns a single board model. Any failure during that load becomes a board
 * with DatabaseFound false and the error text. Write methods open their own read-write connection
 * per call, validate input, update the users or sessions table and, for profile and preferences,
 * then upsert the base currency. Session upserts can also be copied into a second database file
 * found by DesktopDatabaseLocator.
 */
using Galnovex.Application.Abstractions;
using Galnovex.Application.Localization;
using Galnovex.Application.ReadModels;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Text.Json;

namespace Galnovex.Infrastructure.Persistence;

/// <summary>
/// Holds only readonly collaborators and no per-user state, so each call works only on the userId
/// it receives and the connection it opens itself.
/// </summary>
public sealed class SqliteAccountStore : IAccountStore
{
    /// <summary>
    /// Supplies the read-only and read-write connections to the main database; every method except
    /// the session upsert path gets its connection here.
    /// </summary>
    private readonly SqliteConnectionFactory _factory;
    /// <summary>
    /// DatabasePath is used both to measure storage size in LoadMetaAsync and as the primary target
    /// of session upserts.
    /// </summary>
    private readonly IAppDataPaths _paths;
    /// <summary>
    /// Separate store for the money-display preference, which is read and written outside the users
    /// table.
    /// </summary>
    private readonly IAppearanceStore _appearance;
    private readonly ILogger<SqliteAccountStore> _logger;

    public SqliteAccountStore(
        SqliteConnectionFactory factory,
        IAppDataPaths paths,
        IAppearanceStore appearance,
        ILogger<SqliteAccountStore> logger)
    {
        _factory = factory;
        _paths = paths;
        _appearance = appearance;
        _logger = logger;
    }

    /// <summary>
    /// Only the profile result feeds a later step: its BaseCurrency, read from currency_settings
    /// with a COP default, is passed into LoadPreferencesAsync. If the user row is missing,
    /// LoadProfileAsync throws and the catch below returns the fallback board.
    /// </summary>
    public async Task<AccountBoardReadModel> LoadAsync(
        long userId = 1,
        string tab = "profile",
        string? currentSessionId = null,
        CancellationToken ct = default)
    {
        try
        {
            // One read-only connection is shared by every loader in this block and disposed when
            // the try block exits.
            await using var c = _factory.OpenReadOnly();

            var profile = await LoadProfileAsync(c, userId, ct).ConfigureAwait(false);
            var prefsBase = await LoadPreferencesAsync(c, userId, profile.BaseCurrency, ct).ConfigureAwait(false);
            // Money display comes from the appearance store rather than the users table, so the
            // preferences model is rebuilt below to combine both sources.
            var appearanceSnap = await _appearance.LoadAsync(userId, ct).ConfigureAwait(false);
            var moneyDisplay = appearanceSnap.MoneyDisplay;
            var prefs = new AccountPreferencesReadModel
            {
                MoneyDisplay = moneyDisplay,
                BaseCurrency = prefsBase.BaseCurrency,
                Timezone = prefsBase.Timezone,
                Locale = prefsBase.Locale,
                DateFormat = prefsBase.DateFormat,
                TimeFormat = prefsBase.TimeFormat,
                NumberFormat = prefsBase.NumberFormat,
            };
            // LoadMetaAsync runs its own sync query internally, so the sync settings are read
            // twice per board load.
            var meta = await LoadMetaAsync(c, userId, ct).ConfigureAwait(false);
            var sessions = await LoadSessionsAsync(c, userId, currentSessionId, ct).ConfigureAwait(false);
            var recovery = await LoadRecoveryAsync(c, userId, ct).ConfigureAwait(false);
            var sync = await LoadSyncAsync(c, userId, ct).ConfigureAwait(false);
            var stats = await LoadStatsAsync(c, userId, ct).ConfigureAwait(false);

            // Tab is normalized here and in the catch block, so an unknown or null tab shows as
            // profile in both outcomes.
            return new AccountBoardReadModel
            {
                DatabaseFound = true,
                Tab = NormalizeTab(tab),
                Profile = profile,
                Preferences = prefs,
                Meta = meta,
                Sessions = sessions,
                Recovery = recovery,
                Sync = sync,
                Stats = stats,
            };
        }
        catch (Exception ex)
        {
            // Any exception, including a missing user or a failing appearance store, is logged and
            // turned into a board that carries only the message and the tab.
            _logger.LogWarning(ex, "Account board load failed");
            return new AccountBoardReadModel
            {
                DatabaseFound = false,
                ErrorMessage = ex.Message,
                Tab = NormalizeTab(tab),
            };
        }
    }

    /// <summary>
    /// Validation runs before any connection is opened. The email check only requires non-blank
    /// text containing '@', so "a@" passes.
    /// </summary>
    public async Task SaveProfileAsync(long userId, AccountProfileWriteData data, CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(data.FirstName))
            throw new InvalidOperationException(Galnovex.Application.Localization.UiStrings.CommonUiStrings.NameRequired);
        if (string.IsNullOrWhiteSpace(data.Email) || !data.Email.Contains('@'))
            throw new InvalidOperationException("El correo electrónico no es válido.");

        await using var c = _factory.OpenReadWrite();

        // Uniqueness is checked on the trimmed values against every other user id,
        // case-insensitively, before anything is written; a conflict throws and nothing is
        // updated.
        await EnsureUniqueEmailAsync(c, userId, data.Email.Trim(), ct).ConfigureAwait(false);
        // A blank username skips the format and uniqueness check and is stored as NULL below.
        if (!string.IsNullOrWhiteSpace(data.Username))
            await EnsureUniqueUsernameAsync(c, userId, data.Username.Trim(), ct).ConfigureAwait(false);

        // Example: first " Ana " and last null give first "Ana", last "" and display "Ana"; with
        // last "Ruiz" the display becomes "Ana Ruiz".
        var first = data.FirstName.Trim();
        var last = data.LastName?.Trim() ?? "";
        var display = string.IsNullOrWhiteSpace(last) ? first : $"{first} {last}";
        // UTC timestamp as sortable text in the same format used by the other updated_at writes in
        // this class.
        var now = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");

        await using var cmd = c.CreateCommand();
        // COALESCE keeps the stored avatar_path when $av is NULL, so a blank AvatarPath never
        // clears an existing avatar.
        cmd.CommandText = """
            UPDATE users SET
                first_name = $fn, last_name = $ln, name = $name,
                username = $un, email = $em, phone = $ph,
                company = $co, role_title = $rt,
                timezone = $tz, locale = $loc,
                avatar_path = COALESCE($av, avatar_path),
                updated_at = $now
            WHERE id = $id;
            """;
        cmd.Parameters.AddWithValue("$fn", first);
        cmd.Parameters.AddWithValue("$ln", string.IsNullOrWhiteSpace(last) ? DBNull.Value : last);
        cmd.Parameters.AddWithValue("$name", display);
        cmd.Parameters.AddWithValue("$un", string.IsNullOrWhiteSpace(data.Username) ? DBNull.Value : data.Username.Trim());
        cmd.Parameters.AddWithValue("$em", data.Email.Trim());
        cmd.Parameters.AddWithValue("$ph", string.IsNullOrWhiteSpace(data.Phone) ? DBNull.Value : data.Phone.Trim());
        cmd.Parameters.AddWithValue("$co", string.IsNullOrWhiteSpace(data.Company) ? DBNull.Value : data.Company.Trim());
        cmd.Parameters.AddWithValue("$rt", string.IsNullOrWhiteSpace(data.RoleTitle) ? DBNull.Value : data.RoleTitle.Trim());
        // Timezone and locale fall back to America/Bogota and es when blank, and unlike the other
        // text fields they are stored untrimmed.
        cmd.Parameters.AddWithValue("$tz", string.IsNullOrWhiteSpace(data.Timezone) ? "America/Bogota" : data.Timezone);
        cmd.Parameters.AddWithValue("$loc", string.IsNullOrWhiteSpace(data.Locale) ? "es" : data.Locale);
        cmd.Parameters.AddWithValue("$av", string.IsNullOrWhiteSpace(data.AvatarPath) ? DBNull.Value : data.AvatarPath);
        cmd.Parameters.AddWithValue("$now", now);
        cmd.Parameters.AddWithValue("$id", userId);
        // If no row has this id, the update changes nothing, no error is raised and the method
        // still goes on to the currency upsert.
        await cmd.ExecuteNonQueryAsync(ct).ConfigureAwait(false);

        // A currency that is not exactly three letters after trimming is skipped silently by
        // UpsertBaseCurrencyAsync.
        await UpsertBaseCurrencyAsync(c, userId, data.BaseCurrency, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Values are written exactly as given, with no defaults or validation. The three steps run in
    /// order, so a throw in the users update prevents both the currency and the money-display
    /// writes.
    /// </summary>
    public async Task SavePreferencesAsync(long userId, AccountPreferencesWriteData data, CancellationToken ct = default)
    {
        await using var c = _factory.OpenReadWrite();
        var now = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");

        await using var cmd = c.CreateCommand();
        cmd.CommandText = """
            UPDATE users SET
                timezone = $tz, locale = $loc,
                date_format = $df, time_format = $tf, number_format = $nf,
                updated_at = $now
            WHERE id = $id;
            """;
        cmd.Parameters.AddWithValue("$tz", data.Timezone);
        cmd.Parameters.AddWithValue("$loc", data.Locale);
        cmd.Parameters.AddWithValue("$df", data.DateFormat);
        cmd.Parameters.AddWithValue("$tf", data.TimeFormat);
        cmd.Parameters.AddWithValue("$nf", data.NumberFormat);
        cmd.Parameters.AddWithValue("$now", now);
        cmd.Parameters.AddWithValue("$id", userId);
        await cmd.ExecuteNonQueryAsync(ct).ConfigureAwait(false);

        await UpsertBaseCurrencyAsync(c, userId, data.BaseCurrency, ct).ConfigureAwait(false);
        // Runs only after the users update and the currency upsert have finished without throwing.
        await _appearance.SaveMoneyDisplayAsync(userId, data.MoneyDisplay, ct).ConfigureAwait(false);
    }

    public async Task ChangePasswordAsync(long userId, string currentPassword, string newPassword, CancellationToken ct = default)
    {
        // The length rule is checked before the database is touched: seven characters, or only
        // whitespace, are rejected.
        if (string.IsNullOrWhiteSpace(newPassword) || newPassword.Length < 8)
            throw new InvalidOperationException("La nueva contraseña debe tener al menos 8 caracteres.");

        await using var c = _factory.OpenReadWrite();

        await using var q = c.CreateCommand();
        q.CommandText = "SELECT password FROM users WHERE id = $id;";
        q.Parameters.AddWithValue("$id", userId);
        // The as-cast yields null when the user row is missing or the column is not text, and both
        // cases fall into the wrong-password error below.
        var hash = await q.ExecuteScalarAsync(ct).ConfigureAwait(false) as string;
        if (string.IsNullOrEmpty(hash) || !BCrypt.Net.BCrypt.Verify(currentPassword, hash))
            throw new InvalidOperationException("La contraseña actual no es correcta.");

        // Only the new BCrypt hash is stored; the plain password is never written.
        var newHash = BCrypt.Net.BCrypt.HashPassword(newPassword);
        // The same timestamp is used for password_changed_at and updated_at, and LoadMetaAsync
        // derives the password age from password_changed_at.
        var now = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");

        await using var u = c.CreateCommand();
        u.CommandText = """
            UPDATE users SET password = $p, password_changed_at = $now, updated_at = $now
            WHERE id = $id;
            """;
        u.Parameters.AddWithValue("$p", newHash);
        u.Parameters.AddWithValue("$now", now);
        u.Parameters.AddWithValue("$id", userId);
        await u.ExecuteNonQueryAsync(ct).ConfigureAwait(false);

        // Passing null deletes every session of this user, including the caller's, through a
        // separate connection opened by LogoutOtherSessionsAsync.
        await LogoutOtherSessionsAsync(userId, null, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// A null or empty currentSessionId removes all of the user's sessions; otherwise every session
    /// except that exact id is removed.
    /// </summary>
    public async Task LogoutOtherSessionsAsync(long userId, string? currentSessionId, CancellationToken ct = default)
    {
        await using var c = _factory.OpenReadWrite();
        await using var cmd = c.CreateCommand();

        if (string.IsNullOrEmpty(currentSessionId))
        {
            cmd.CommandText = "DELETE FROM sessions WHERE user_id = $u;";
            cmd.Parameters.AddWithValue("$u", userId);
        }
        else
        {
            // The id comparison is an exact match against the stored text, and the id is not
            // trimmed here, unlike in the other session methods.
            cmd.CommandText = "DELETE FROM sessions WHERE user_id = $u AND id != $id;";
            cmd.Parameters.AddWithValue("$u", userId);
            cmd.Parameters.AddWithValue("$id", currentSessionId);
        }

        await cmd.ExecuteNonQueryAsync(ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Blank session ids and non-positive user ids are ignored without error. The primary database
    /// is always written first; the mirror write is optional and can only fail quietly.
    /// </summary>
    public async Task UpsertSessionAsync(
        long userId,
        string sessionId,
        string userAgent,
        string? payloadJson = null,
        string? ipAddress = null,
        bool mirrorToDesktopDatabase = false,
        CancellationToken ct = default)
    {
        if (userId <= 0 || string.IsNullOrWhiteSpace(sessionId))
            return;

        // The session id is trimmed and a null user agent becomes an empty string before the
        // write.
        await UpsertSessionOnPathAsync(_paths.DatabasePath, userId, sessionId.Trim(), userAgent ?? "", payloadJson, ipAddress, ct)
            .ConfigureAwait(false);

        if (!mirrorToDesktopDatabase)
            return;

        // Mirror failures are only logged, so the primary write already done stands even when the
        // second file cannot be reached.
        try
        {
            var desktopDb = DesktopDatabaseLocator.Find();
            // The mirror is skipped when no desktop file is found or when both paths resolve to
            // the same full path (compared case-insensitively), so one file is never written
            // twice.
            if (string.IsNullOrWhiteSpace(desktopDb)
                || string.Equals(Path.GetFullPath(desktopDb), Path.GetFullPath(_paths.DatabasePath), StringComparison.OrdinalIgnoreCase))
                return;

            await UpsertSessionOnPathAsync(desktopDb, userId, sessionId.Trim(), userAgent ?? "", payloadJson, ipAddress, ct)
                .ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "No se pudo espejar la sesión en la DB de Desktop");
        }
    }

    /// <summary>
    /// Updates last_activity in Unix seconds only for an existing row that matches both user and
    /// id; it never inserts a session.
    /// </summary>
    public async Task TouchSessionAsync(long userId, string sessionId, CancellationToken ct = default)
    {
        if (userId <= 0 || string.IsNullOrWhiteSpace(sessionId))
            return;

        var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        await using var c = _factory.OpenReadWrite();
        await using var cmd = c.CreateCommand();
        cmd.CommandText = """
            UPDATE sessions SET last_activity = $la
            WHERE user_id = $u AND id = $id;
            """;
        cmd.Parameters.AddWithValue("$la", now);
        cmd.Parameters.AddWithValue("$u", userId);
        cmd.Parameters.AddWithValue("$id", sessionId.Trim());
        await cmd.ExecuteNonQueryAsync(ct).ConfigureAwait(false);
    }

    /// <summary>
    /// A session is found only if the id belongs to this user, so a valid id owned by another user
    /// returns false.
    /// </summary>
    public async Task<bool> SessionExistsAsync(long userId, string sessionId, CancellationToken ct = default)
    {
        if (userId <= 0 || string.IsNullOrWhiteSpace(sessionId))
            return false;

        await using var c = _factory.OpenReadOnly();
        await using var cmd = c.CreateCommand();
        cmd.CommandText = "SELECT 1 FROM sessions WHERE user_id = $u AND id = $id LIMIT 1;";
        cmd.Parameters.AddWithValue("$u", userId);
        cmd.Parameters.AddWithValue("$id", sessionId.Trim());
        var v = await cmd.ExecuteScalarAsync(ct).ConfigureAwait(false);
        // ExecuteScalar returns null when no row matched; the DBNull test also treats a NULL
        // result as absent.
        return v is not null and not DBNull;
    }

    /// <summary>
    /// Deletes only when both user id and trimmed session id match; a missing row is not an error.
    /// </summary>
    public async Task DeleteSessionAsync(long userId, string sessionId, CancellationToken ct = default)
    {
        if (userId <= 0 || string.IsNullOrWhiteSpace(sessionId))
            return;

        await using var c = _factory.OpenReadWrite();
        await using var cmd = c.CreateCommand();
        cmd.CommandText = "DELETE FROM sessions WHERE user_id = $u AND id = $id;";
        cmd.Parameters.AddWithValue("$u", userId);
        cmd.Parameters.AddWithValue("$id", sessionId.Trim());
        await cmd.ExecuteNonQueryAsync(ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Builds its own connection from a file path rather than the factory, so the same insert can
    /// target both the primary and the mirror database.
    /// </summary>
    private static async Task UpsertSessionOnPathAsync(
        string databasePath,
        long userId,
        string sessionId,
        string userAgent,
        string? payloadJson,
        string? ipAddress,
        CancellationToken ct)
    {
        // A missing file is skipped; combined with ReadWrite mode this never creates a new
        // database file.
        if (string.IsNullOrWhiteSpace(databasePath) || !File.Exists(databasePath))
            return;

        // ReadWrite mode opens an existing file without creating it, and a private cache keeps
        // this connection separate from others in the process.
        var cs = new SqliteConnectionStringBuilder
        {
            DataSource = databasePath,
            Mode = SqliteOpenMode.ReadWrite,
            Cache = SqliteCacheMode.Private,
        }.ConnectionString;

        await using var c = new Microsoft.Data.Sqlite.SqliteConnection(cs);
        await c.OpenAsync(ct).ConfigureAwait(false);
        await using (var pragma = c.CreateCommand())
        {
            // Waits up to 5000 ms for a lock held by another connection instead of failing at once
            // with a busy error.
            pragma.CommandText = "PRAGMA busy_timeout=5000;";
            await pragma.ExecuteNonQueryAsync(ct).ConfigureAwait(false);
        }

        var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        await using var cmd = c.CreateCommand();
        // The conflict target is the session id alone, so an existing row with this id is
        // reassigned to the given user and all of its fields are overwritten.
        cmd.CommandText = """
            INSERT INTO sessions (id, user_id, ip_address, user_agent, payload, last_activity)
            VALUES ($id, $u, $ip, $ua, $payload, $la)
            ON CONFLICT(id) DO UPDATE SET
                user_id = excluded.user_id,
                ip_address = excluded.ip_address,
                user_agent = excluded.user_agent,
                payload = excluded.payload,
                last_activity = excluded.last_activity;
            """;
        cmd.Parameters.AddWithValue("$id", sessionId);
        cmd.Parameters.AddWithValue("$u", userId);
        // A null IP is stored as NULL while a null payload is stored as an empty string.
        cmd.Parameters.AddWithValue("$ip", ipAddress ?? (object)DBNull.Value);
        cmd.Parameters.AddWithValue("$ua", userAgent);
        cmd.Parameters.AddWithValue("$payload", payloadJson ?? "");
        cmd.Parameters.AddWithValue("$la", now);
        await cmd.ExecuteNonQueryAsync(ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Exports profile fields and per-table row counts only, not the rows themselves. A missing
    /// user makes LoadProfileAsync throw out of this method.
    /// </summary>
    public async Task<string> ExportDataJsonAsync(long userId, CancellationToken ct = default)
    {
        await using var c = _factory.OpenReadOnly();
        var profile = await LoadProfileAsync(c, userId, ct).ConfigureAwait(false);
        var stats = await LoadStatsAsync(c, userId, ct).ConfigureAwait(false);
        var export = new
        {
            exportedAt = DateTime.UtcNow.ToString("o"),
            profile = new
            {
                id = profile.Id,
                name = profile.DisplayName,
                firstName = profile.FirstName,
                lastName = profile.LastName,
                username = profile.Username,
                email = profile.Email,
                phone = profile.Phone,
                company = profile.Company,
                roleTitle = profile.RoleTitle,
                timezone = profile.Timezone,
                locale = profile.Locale,
            },
            stats = new
            {
                incomes = stats.Incomes,
                expenses = stats.Expenses,
                debts = stats.Debts,
                assets = stats.Assets,
                goals = stats.Goals,
                projects = stats.Projects,
            },
        };
        return JsonSerializer.Serialize(export, new JsonSerializerOptions { WriteIndented = true });
    }

    /// <summary>
    /// The password is verified against the stored BCrypt hash before the delete. This statement
    /// removes only the users row.
    /// </summary>
    public async Task DeleteAccountAsync(long userId, string password, CancellationToken ct = default)
    {
        await using var c = _factory.OpenReadWrite();

        await using var q = c.CreateCommand();
        q.CommandText = "SELECT password FROM users WHERE id = $id;";
        q.Parameters.AddWithValue("$id", userId);
        var hash = await q.ExecuteScalarAsync(ct).ConfigureAwait(false) as string;
        // A missing user and a wrong password both produce the same error message.
        if (string.IsNullOrEmpty(hash) || !BCrypt.Net.BCrypt.Verify(password, hash))
            throw new InvalidOperationException("La contraseña no es correcta.");

        await using var del = c.CreateCommand();
        del.CommandText = "DELETE FROM users WHERE id = $id;";
        del.Parameters.AddWithValue("$id", userId);
        await del.ExecuteNonQueryAsync(ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Any failure, including a missing user, returns a fixed placeholder tuple instead of
    /// throwing; a null role title gets a default label.
    /// </summary>
    public async Task<(string Name, string Role, string Initials, string Email)> GetShellUserAsync(long userId = 1, CancellationToken ct = default)
    {
        try
        {
            await using var c = _factory.OpenReadOnly();
            var p = await LoadProfileAsync(c, userId, ct).ConfigureAwait(false);
            return (p.DisplayName, p.RoleTitle ?? "CEO de mi vida", p.Initials, p.Email);
        }
        catch
        {
            return ("Usuario", "CEO de mi vida", "U", "");
        }
    }

    /// <summary>
    /// Returns "es" when the user is missing, the locale is blank, or any exception occurs.
    /// </summary>
    public async Task<string> GetPreferredLocaleAsync(long userId = 1, CancellationToken ct = default)
    {
        try
        {
            await using var c = _factory.OpenReadOnly();
            await using var cmd = c.CreateCommand();
            cmd.CommandText = """
                SELECT locale FROM users WHERE id = $id LIMIT 1;
                """;
            cmd.Parameters.AddWithValue("$id", userId);
            var loc = await cmd.ExecuteScalarAsync(ct).ConfigureAwait(false) as string;
            return string.IsNullOrWhiteSpace(loc) ? "es" : loc;
        }
        catch
        {
            return "es";
        }
    }

    /// <summary>
    /// Throws when no user row exists, which LoadAsync turns into its fallback board and
    /// ExportDataJsonAsync passes on to its caller.
    /// </summary>
    private static async Task<AccountProfileReadModel> LoadProfileAsync(
        SqliteConnection c, long userId, CancellationToken ct)
    {
        await using var cmd = c.CreateCommand();
        cmd.CommandText = """
            SELECT id, name, first_name, last_name, username, email, phone, company,
                   role_title, timezone, locale, avatar_path
            FROM users WHERE id = $id LIMIT 1;
            """;
        cmd.Parameters.AddWithValue("$id", userId);
        await using var r = await cmd.ExecuteReaderAsync(ct).ConfigureAwait(false);
        if (!await r.ReadAsync(ct).ConfigureAwait(false))
            throw new InvalidOperationException("Usuario no encontrado.");

        var displayName = r.IsDBNull(1) ? "" : r.GetString(1);
        var firstName = r.IsDBNull(2) ? "" : r.GetString(2);
        var lastName = r.IsDBNull(3) ? "" : r.GetString(3);
        // When first_name is blank but name is set, name is split at the first space: "Ana María
        // Ruiz" gives first "Ana" and last "María Ruiz"; a single word leaves the stored last name
        // unchanged.
        if (string.IsNullOrWhiteSpace(firstName) && !string.IsNullOrWhiteSpace(displayName))
        {
            var parts = displayName.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            firstName = parts.ElementAtOrDefault(0) ?? "";
            lastName = parts.ElementAtOrDefault(1) ?? lastName;
        }
        // With no stored name, the display name is built from the parts, and Trim drops the space
        // when one part is empty.
        if (string.IsNullOrWhiteSpace(displayName))
            displayName = $"{firstName} {lastName}".Trim();
        var email = r.IsDBNull(5) ? "" : r.GetString(5);
        // Initials use the final display name, falling back to the email when it is blank.
        var initials = InitialsFrom(displayName, email);

        // COP is kept as the default when the settings row is missing, blank or the table does not
        // exist.
        var baseCurrency = "COP";
        await using var cmdCur = c.CreateCommand();
        cmdCur.CommandText = "SELECT base_currency FROM currency_settings WHERE user_id = $u LIMIT 1;";
        cmdCur.Parameters.AddWithValue("$u", userId);
        // A SqliteException, such as a missing currency_settings table, is swallowed so the
        // profile still loads with the default currency.
        try
        {
            // The stored code is trimmed and upper-cased, so "cop " becomes "COP".
            if (await cmdCur.ExecuteScalarAsync(ct).ConfigureAwait(false) is string bc && !string.IsNullOrWhiteSpace(bc))
                baseCurrency = bc.Trim().ToUpperInvariant();
        }
        catch (SqliteException)
        {
        }

        return new AccountProfileReadModel
        {
            Id = Convert.ToInt64(r.GetValue(0)),
            DisplayName = displayName,
            FirstName = firstName,
            LastName = lastName,
            Username = r.IsDBNull(4) ? null : r.GetString(4),
            Email = email,
            Phone = r.IsDBNull(6) ? null : r.GetString(6),
            Company = r.IsDBNull(7) ? null : r.GetString(7),
            RoleTitle = r.IsDBNull(8) ? null : r.GetString(8),
            Timezone = r.IsDBNull(9) ? "America/Bogota" : r.GetString(9),
            Locale = r.IsDBNull(10) ? "es" : r.GetString(10),
            AvatarPath = r.IsDBNull(11) ? null : r.GetString(11),
            BaseCurrency = baseCurrency,
            Initials = initials,
        };
    }

    /// <summary>
    /// A missing user row yields a model with only BaseCurrency set, leaving every other field at
    /// the model's own defaults.
    /// </summary>
    private static async Task<AccountPreferencesReadModel> LoadPreferencesAsync(
        SqliteConnection c, long userId, string baseCurrency, CancellationToken ct)
    {
        await using var cmd = c.CreateCommand();
        cmd.CommandText = """
            SELECT timezone, locale, date_format, time_format, number_format
            FROM users WHERE id = $id;
            """;
        cmd.Parameters.AddWithValue("$id", userId);
        await using var r = await cmd.ExecuteReaderAsync(ct).ConfigureAwait(false);
        if (!await r.ReadAsync(ct).ConfigureAwait(false))
            return new AccountPreferencesReadModel { BaseCurrency = baseCurrency };

        // Each NULL column gets a fixed default: America/Bogota, es, d/m/Y, H:i and es-CO.
        return new AccountPreferencesReadModel
        {
            BaseCurrency = baseCurrency,
            Timezone = r.IsDBNull(0) ? "America/Bogota" : r.GetString(0),
            Locale = r.IsDBNull(1) ? "es" : r.GetString(1),
            DateFormat = r.IsDBNull(2) ? "d/m/Y" : r.GetString(2),
            TimeFormat = r.IsDBNull(3) ? "H:i" : r.GetString(3),
            NumberFormat = r.IsDBNull(4) ? "es-CO" : r.GetString(4),
        };
    }

    /// <summary>
    /// Instance method because it needs _paths to find the database file whose size is reported.
    /// </summary>
    private async Task<AccountMetaReadModel> LoadMetaAsync(
        SqliteConnection c, long userId, CancellationToken ct)
    {
        DateTime? created = null;
        DateTime? passwordChanged = null;

        await using (var q = c.CreateCommand())
        {
            q.CommandText = "SELECT created_at, password_changed_at FROM users WHERE id = $id;";
            q.Parameters.AddWithValue("$id", userId);
            await using var r = await q.ExecuteReaderAsync(ct).ConfigureAwait(false);
            if (await r.ReadAsync(ct).ConfigureAwait(false))
            {
                // DateTime.TryParse uses the current culture; text that does not parse leaves the
                // value null rather than throwing.
                if (!r.IsDBNull(0) && DateTime.TryParse(r.GetString(0), out var c0))
                    created = c0;
                if (!r.IsDBNull(1) && DateTime.TryParse(r.GetString(1), out var p))
                    passwordChanged = p;
            }
        }

        var sync = await LoadSyncAsync(c, userId, ct).ConfigureAwait(false);

        var dbPath = _paths.DatabasePath;
        long size = 0;
        // The size is that of the file at DatabasePath, or 0 when the file does not exist.
        if (File.Exists(dbPath))
            size = new FileInfo(dbPath).Length;
        // Fixed 1 GiB quota used for the percentage and the label.
        const long limit = 1024L * 1024 * 1024;
        // Example: a 256 MiB file gives 25.0; anything above the quota is capped at 100.
        var pct = limit > 0 ? Math.Min(100, (size * 100.0 / limit)) : 0;

        var sessions = 0;
        await using (var q = c.CreateCommand())
        {
            q.CommandText = "SELECT COUNT(*) FROM sessions WHERE user_id = $u;";
            q.Parameters.AddWithValue("$u", userId);
            sessions = Convert.ToInt32(await q.ExecuteScalarAsync(ct).ConfigureAwait(false) ?? 0);
        }

        // Days are counted inclusively: created 10.5 days ago gives (int)10.5 + 1 = 11. With no
        // creation date the result is 1, and Max keeps future dates at 1.
        var days = created.HasValue ? Math.Max(1, (int)(DateTime.UtcNow - created.Value.ToUniversalTime()).TotalDays + 1) : 1;
        int? passwordAge = null;
        // Password age falls back to the creation date when the password was never changed, and
        // stays null when neither date parsed.
        var last = passwordChanged ?? created;
        if (last.HasValue)
            passwordAge = (int)(DateTime.UtcNow - last.Value.ToUniversalTime()).TotalDays;

        return new AccountMetaReadModel
        {
            Plan = "Profesional",
            Version = "2.0.0",
            Database = "SQLite",
            SyncProvider = sync.ProviderLabel,
            LastBackup = sync.LastSyncLabel,
            StorageUsedBytes = size,
            StorageLimitBytes = limit,
            StorageLabel = $"{size / 1024.0 / 1024.0:0} MB / 1 GB",
            StoragePct = pct,
            DaysUsing = days,
            PasswordAgeDays = passwordAge,
            ActiveSessions = sessions,
        };
    }

    /// <summary>
    /// Returns at most the 20 sessions with the newest last_activity, in that order, each with
    /// labels derived from its user-agent text.
    /// </summary>
    private static async Task<IReadOnlyList<AccountSessionRow>> LoadSessionsAsync(
        SqliteConnection c, long userId, string? currentSessionId, CancellationToken ct)
    {
        var list = new List<AccountSessionRow>();
        await using var cmd = c.CreateCommand();
        cmd.CommandText = """
            SELECT id, ip_address, user_agent, last_activity
            FROM sessions WHERE user_id = $u
            ORDER BY last_activity DESC LIMIT 20;
            """;
        cmd.Parameters.AddWithValue("$u", userId);
        await using var r = await cmd.ExecuteReaderAsync(ct).ConfigureAwait(false);
        var first = true;
        while (await r.ReadAsync(ct).ConfigureAwait(false))
        {
            // Reads the id column as text directly, so a NULL id would throw here.
            var sid = r.GetString(0);
            var ua = r.IsDBNull(2) ? "" : r.GetString(2);
            var ual = ua.ToLowerInvariant();
            // Device kind is matched on lowercase markers, with the app markers checked before
            // "mobile".
            var deviceKind = ual.Contains("electron") || ual.Contains("galnovex")
                ? "Galnovex365 Desktop"
                : ual.Contains("mobile")
                    ? "Móvil"
                    : "Navegador";
            // The order of tests matters because user-agent strings carry several markers: "Edg/"
            // is tested before "Chrome/", and "Safari/" counts only when "Chrome/" is absent.
            var browser = ua.Contains("Edg/") ? "Edge"
                : ua.Contains("Chrome/") ? "Chrome"
                : ua.Contains("Firefox/") ? "Firefox"
                : ua.Contains("Safari/") && !ua.Contains("Chrome/") ? "Safari"
                : ual.Contains("electron") || ual.Contains("galnovex") ? "Desktop"
                : "Desconocido";
            // The first marker found wins, so the order of these tests decides the label when an
            // agent contains more than one.
            var os = ua.Contains("Windows") ? "Windows"
                : ua.Contains("Mac OS") || ua.Contains("Macintosh") ? "macOS"
                : ua.Contains("Linux") ? "Linux"
                : ua.Contains("Android") ? "Android"
                : ua.Contains("iPhone") || ua.Contains("iPad") ? "iOS"
                : "Desconocido";
            var started = "—";
            if (!r.IsDBNull(3))
            {
                var raw = r.GetValue(3);
                // last_activity may come back as long, int or text; any other type or unparsable
                // text becomes 0 and leaves the dash label.
                long ts = raw is long l ? l : raw is int i ? i : (raw as string) is { } s && long.TryParse(s, out var p) ? p : 0;
                if (ts > 0)
                {
                    // Unix seconds are shown in the local time zone of the machine running this
                    // code.
                    var dt = DateTimeOffset.FromUnixTimeSeconds(ts).ToLocalTime();
                    started = dt.ToString("dd/MM/yyyy HH:mm");
                }
            }

            // Without a current session id, the first row, which is the most recently active, is
            // marked as the current one.
            var isCurrent = !string.IsNullOrEmpty(currentSessionId)
                ? string.Equals(sid, currentSessionId, StringComparison.Ordinal)
                : first;

            var isMobileApp = os == "Android" || os == "iOS";
            // Mobile operating systems label the device type directly; otherwise the "desktop" or
            // app marker gives Desktop, falling back to the OS label.
            var deviceType = isMobileApp
                ? os
                : ual.Contains("desktop") || ual.Contains("galnovex")
                    ? "Desktop"
                    : os;

            var summaryDevice = isCurrent
                ? "Este dispositivo"
                : (isMobileApp ? os : deviceKind);

            list.Add(new AccountSessionRow
            {
                Id = sid,
                IsCurrent = isCurrent,
                Device = summaryDevice,
                Browser = browser,
                Os = os,
                Ip = r.IsDBNull(1) || string.IsNullOrWhiteSpace(r.GetString(1))
                    ? "—"
                    : r.GetString(1),
                StartedLabel = started,
                StatusLabel = "Activo",
                SummaryLabel = $"{summaryDevice} — {deviceType} — Activo",
            });
            // Cleared after the first row so at most one row can be picked by the fallback rule
            // above.
            first = false;
        }

        return list;
    }

    /// <summary>
    /// HasKey is set only when a non-blank fingerprint exists; a missing row or a missing table
    /// both return the default model.
    /// </summary>
    private static async Task<AccountRecoveryStatusReadModel> LoadRecoveryAsync(
        SqliteConnection c, long userId, CancellationToken ct)
    {
        try
        {
            await using var cmd = c.CreateCommand();
            cmd.CommandText = """
                SELECT recovery_key_fingerprint, recovery_key_created_at
                FROM cloud_sync_settings WHERE user_id = $u LIMIT 1;
                """;
            cmd.Parameters.AddWithValue("$u", userId);
            await using var r = await cmd.ExecuteReaderAsync(ct).ConfigureAwait(false);
            if (await r.ReadAsync(ct).ConfigureAwait(false) && !r.IsDBNull(0) && !string.IsNullOrWhiteSpace(r.GetString(0)))
            {
                return new AccountRecoveryStatusReadModel
                {
                    HasKey = true,
                    StatusLabel = "Clave de recuperación configurada",
                    CreatedLabel = r.IsDBNull(1) ? null : r.GetString(1),
                };
            }
        }
        catch (SqliteException)
        {
        }

        return new AccountRecoveryStatusReadModel();
    }

    /// <summary>
    /// Falls back to local mode and idle status when no settings row exists. The provider label is
    /// the display name of the enabled connection with the latest last_sync_at.
    /// </summary>
    private static async Task<AccountSyncSummaryReadModel> LoadSyncAsync(
        SqliteConnection c, long userId, CancellationToken ct)
    {
        try
        {
            var mode = "local";
            var status = "idle";
            string? last = null;
            string? err = null;

            await using (var cmd = c.CreateCommand())
            {
                cmd.CommandText = """
                    SELECT mode, status, last_sync_at, last_error
                    FROM cloud_sync_settings WHERE user_id = $u LIMIT 1;
                    """;
                cmd.Parameters.AddWithValue("$u", userId);
                await using var r = await cmd.ExecuteReaderAsync(ct).ConfigureAwait(false);
                if (await r.ReadAsync(ct).ConfigureAwait(false))
                {
                    // Both IsDBNull and ?? guard the string, so mode and status always end up with
                    // a value.
                    mode = r.IsDBNull(0) ? "local" : r.GetString(0) ?? "local";
                    status = r.IsDBNull(1) ? "idle" : r.GetString(1) ?? "idle";
                    last = r.IsDBNull(2) ? null : r.GetString(2);
                    err = r.IsDBNull(3) ? null : r.GetString(3);
                }
            }

            var provider = "Local";
            await using (var cmd = c.CreateCommand())
            {
                cmd.CommandText = """
                    SELECT display_name FROM cloud_storage_connections
                    WHERE user_id = $u AND is_enabled = 1
                    ORDER BY last_sync_at DESC LIMIT 1;
                    """;
                cmd.Parameters.AddWithValue("$u", userId);
                if (await cmd.ExecuteScalarAsync(ct).ConfigureAwait(false) is string name && !string.IsNullOrWhiteSpace(name))
                    provider = name;
            }

            var lastLabel = "Nunca";
            // TryParse on a null value fails, leaving "Nunca"; dates are formatted with es-CO
            // whatever the user's locale is.
            if (DateTime.TryParse(last, out var dt))
                lastLabel = dt.ToString("dd MMM yyyy · HH:mm", CultureInfo.GetCultureInfo("es-CO"));

            return new AccountSyncSummaryReadModel
            {
                Mode = mode,
                Status = status,
                ProviderLabel = provider,
                LastSyncLabel = lastLabel,
                LastError = err,
            };
        }
        catch (SqliteException)
        {
            return new AccountSyncSummaryReadModel();
        }
    }

    /// <summary>
    /// Counts rows per table for this user, with each count made independently.
    /// </summary>
    private static async Task<AccountQuickStatsReadModel> LoadStatsAsync(
        SqliteConnection c, long userId, CancellationToken ct)
    {
        // Any exception, such as a missing table, counts as 0, so a failure in one table never
        // hides the others.
        async Task<int> Count(string table)
        {
            try
            {
                await using var q = c.CreateCommand();
                // The table name is interpolated from the fixed list below while the user id stays
                // a parameter.
                q.CommandText = $"SELECT COUNT(*) FROM {table} WHERE user_id = $u;";
                q.Parameters.AddWithValue("$u", userId);
                var n = await q.ExecuteScalarAsync(ct).ConfigureAwait(false);
                return Convert.ToInt32(n ?? 0);
            }
            catch
            {
                return 0;
            }
        }

        // The counts are awaited one after another on the same connection.
        return new AccountQuickStatsReadModel
        {
            Incomes = await Count("incomes").ConfigureAwait(false),
            Expenses = await Count("expenses").ConfigureAwait(false),
            Debts = await Count("debts").ConfigureAwait(false),
            Assets = await Count("assets").ConfigureAwait(false),
            Goals = await Count("goals").ConfigureAwait(false),
            Projects = await Count("projects").ConfigureAwait(false),
        };
    }

    /// <summary>
    /// Example: " usd" becomes "USD" and is saved, while "US" or "EURO" are ignored. currency must
    /// not be null, since Trim is called on it first.
    /// </summary>
    private static async Task UpsertBaseCurrencyAsync(
        SqliteConnection c, long userId, string currency, CancellationToken ct)
    {
        currency = currency.Trim().ToUpperInvariant();
        if (currency.Length != 3)
            return;

        var now = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
        try
        {
            // The schema is ensured before the upsert. Any SqliteException is swallowed, so a
            // failure here does not undo or fail the profile or preferences save.
            await CurrencySettingsUpsert.EnsureSchemaAsync(c, ct).ConfigureAwait(false);
            await CurrencySettingsUpsert.UpsertBaseCurrencyAsync(c, userId, currency, now, ct).ConfigureAwait(false);
        }
        catch (SqliteException)
        {
        }
    }

    /// <summary>
    /// Compares with SQLite lower() on both sides and ignores this user's own row, so keeping one's
    /// own email in another case passes.
    /// </summary>
    private static async Task EnsureUniqueEmailAsync(
        SqliteConnection c, long userId, string email, CancellationToken ct)
    {
        await using var q = c.CreateCommand();
        q.CommandText = "SELECT 1 FROM users WHERE lower(email) = lower($e) AND id != $id LIMIT 1;";
        q.Parameters.AddWithValue("$e", email);
        q.Parameters.AddWithValue("$id", userId);
        if (await q.ExecuteScalarAsync(ct).ConfigureAwait(false) is not null)
            throw new InvalidOperationException("Ese correo ya está en uso.");
    }

    private static async Task EnsureUniqueUsernameAsync(
        SqliteConnection c, long userId, string username, CancellationToken ct)
    {
        // The format is checked before the query: only ASCII letters, digits, underscore and
        // hyphen pass, so "ana.r" is rejected.
        if (!Regex.IsMatch(username, "^[A-Za-z0-9_-]+$"))
            throw new InvalidOperationException("El usuario solo puede contener letras, números, guiones y guiones bajos.");

        await using var q = c.CreateCommand();
        q.CommandText = "SELECT 1 FROM users WHERE lower(username) = lower($u) AND id != $id LIMIT 1;";
        q.Parameters.AddWithValue("$u", username);
        q.Parameters.AddWithValue("$id", userId);
        if (await q.ExecuteScalarAsync(ct).ConfigureAwait(false) is not null)
            throw new InvalidOperationException("Ese nombre de usuario ya está en uso.");
    }

    /// <summary>
    /// Unknown, null or differently cased values such as "Security" fall back to "profile".
    /// </summary>
    private static string NormalizeTab(string? tab) =>
        tab is "security" or "sessions" or "preferences" or "sync" or "privacy"
            ? tab
            : "profile";

    private static string InitialsFrom(string name, string email)
    {
        var src = string.IsNullOrWhiteSpace(name) ? email : name;
        if (string.IsNullOrWhiteSpace(src))
            return "?";
        var parts = src.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length >= 2)
            return $"{char.ToUpperInvariant(parts[0][0])}{char.ToUpperInvariant(parts[1][0])}";
        // A single word, or an email without spaces, gives only its first character in upper case.
        var t = src.Trim();
        return char.ToUpperInvariant(t[0]).ToString();
    }
}
