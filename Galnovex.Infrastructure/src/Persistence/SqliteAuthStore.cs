/*
 * Stores and reads user accounts in SQLite for registration, lookup, password checks and resets,
 * first-run setup and device linking. Each method opens its own connection from the factory:
 * read-only for queries, read-write for changes. Many methods catch SqliteException and retry with
 * narrower SQL that names fewer columns, so they still run against a users table without the newer
 * columns; several lookups return false on such errors instead. A user row counts as registered
 * only when its password is non-blank. Registration first reuses the lowest-id row without a
 * password, and only inserts when there is none. After a new account is committed the catalog
 * seeder runs, and a failure there is only logged.
 */
namespace Galnovex.Infrastructure.Persistence;

using System.Globalization;
using Galnovex.Application.Abstractions;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;

public sealed class SqliteAuthStore : IAuthStore
{
    private readonly SqliteConnectionFactory _factory;
    /// <summary>
    /// Seeder run by EnsureAsync after RegisterAsync and InsertDeviceLinkUserAsync commit; its
    /// exceptions are logged and never reach the caller.
    /// </summary>
    private readonly OfficialCatalogSeeder _catalogs;
    private readonly ILogger<SqliteAuthStore> _logger;

    public SqliteAuthStore(SqliteConnectionFactory factory, OfficialCatalogSeeder catalogs, ILogger<SqliteAuthStore> logger)
    {
        _factory = factory;
        _catalogs = catalogs;
        _logger = logger;
    }

    /// <summary>
    /// Rows whose password is NULL, empty or only spaces don't count, so a placeholder row alone
    /// gives false. Any SqliteException, such as a missing users table, also gives false.
    /// </summary>
    public async Task<bool> HasRegisteredUsersAsync(CancellationToken ct = default)
    {
        await using var c = _factory.OpenReadOnly();
        await using var cmd = c.CreateCommand();
        cmd.CommandText = """
SELECT 1 FROM users
WHERE password IS NOT NULL AND TRIM(password) != ''
LIMIT 1;
""";
        try
        {
            var o = await cmd.ExecuteScalarAsync(ct).ConfigureAwait(false);
            return o is not null;
        }
        catch (SqliteException) { return false; }
    }

    public async Task<bool> EmailExistsAsync(string email, CancellationToken ct = default)
    {
        await using var c = _factory.OpenReadOnly();
        await using var cmd = c.CreateCommand();
        cmd.CommandText = """
SELECT 1 FROM users
WHERE lower(email) = lower($e)
  AND password IS NOT NULL AND TRIM(password) != ''
LIMIT 1;
""";
        cmd.Parameters.AddWithValue("$e", email.Trim());
        try
        {
            var o = await cmd.ExecuteScalarAsync(ct).ConfigureAwait(false);
            return o is not null;
        }
        catch (SqliteException) { return false; }
    }

    /// <summary>
    /// Unlike EmailExistsAsync, this matches a row whether or not it has a password. If the
    /// seven-column select throws SqliteException, for example because a column is absent, it logs
    /// at debug level and retries on the same open connection through FindByEmailMinimalAsync.
    /// </summary>
    public async Task<AuthUserRecord?> FindByEmailAsync(string email, CancellationToken ct = default)
    {
        await using var c = _factory.OpenReadOnly();
        await using var cmd = c.CreateCommand();
        cmd.CommandText = """
SELECT id, name, email, password, country_code, onboarding_completed_at, wizard_completed_at
FROM users WHERE lower(email) = lower($e) LIMIT 1;
""";
        cmd.Parameters.AddWithValue("$e", email.Trim());
        try
        {
            await using var r = await cmd.ExecuteReaderAsync(ct).ConfigureAwait(false);
            if (!await r.ReadAsync(ct).ConfigureAwait(false)) return null;
            return ReadUser(r);
        }
        catch (SqliteException ex)
        {
            _logger.LogDebug(ex, "FindByEmail fallback shape");
            return await FindByEmailMinimalAsync(c, email, ct).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Same shape as FindByEmailAsync, but the narrow fallback query is written inline.
    /// </summary>
    public async Task<AuthUserRecord?> FindByIdAsync(long userId, CancellationToken ct = default)
    {
        await using var c = _factory.OpenReadOnly();
        await using var cmd = c.CreateCommand();
        cmd.CommandText = """
SELECT id, name, email, password, country_code, onboarding_completed_at, wizard_completed_at
FROM users WHERE id = $id LIMIT 1;
""";
        cmd.Parameters.AddWithValue("$id", userId);
        try
        {
            await using var r = await cmd.ExecuteReaderAsync(ct).ConfigureAwait(false);
            if (!await r.ReadAsync(ct).ConfigureAwait(false)) return null;
            return ReadUser(r);
        }
        catch (SqliteException)
        {
            // The fallback reads only id, name, email and password, so country and both timestamps
            // come back null.
            await using var cmd2 = c.CreateCommand();
            cmd2.CommandText = "SELECT id, name, email, password FROM users WHERE id = $id LIMIT 1;";
            cmd2.Parameters.AddWithValue("$id", userId);
            await using var r2 = await cmd2.ExecuteReaderAsync(ct).ConfigureAwait(false);
            if (!await r2.ReadAsync(ct).ConfigureAwait(false)) return null;
            return new AuthUserRecord(
                Convert.ToInt64(r2.GetValue(0)),
                r2.GetValue(1)?.ToString() ?? "",
                r2.GetValue(2)?.ToString() ?? "",
                r2.IsDBNull(3) ? null : r2.GetValue(3)?.ToString(),
            null,
            null,
            null);
        }
    }

    /// <summary>
    /// Hashing happens before any connection is opened. The email is stored trimmed and
    /// lower-cased, which keeps the lower() comparisons in the lookups consistent. Timestamps are
    /// UTC text in "yyyy-MM-dd HH:mm:ss" with invariant culture.
    /// </summary>
    public async Task<long> RegisterAsync(string name, string email, string password, CancellationToken ct = default)
    {
        var hash = BCrypt.Net.BCrypt.HashPassword(password);
        var now = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        email = email.Trim().ToLowerInvariant();
        name = name.Trim();

        await using var c = _factory.OpenReadWriteCreate();
        // The search for a reusable row and the write share one transaction, so the chosen row and
        // the new credentials are committed together.
        await using var tx = (SqliteTransaction)await c.BeginTransactionAsync(ct).ConfigureAwait(false);
        long userId;
        try
        {
            await using var find = c.CreateCommand();
            find.Transaction = tx;
            // Picks the lowest id among rows without a password. Example: id 1 has a NULL password
            // and id 2 has a hash, so id 1 is updated and returned instead of inserting a new row.
            find.CommandText = """
SELECT id FROM users
WHERE (password IS NULL OR TRIM(password) = '')
ORDER BY id ASC LIMIT 1;
""";
            var claimObj = await find.ExecuteScalarAsync(ct).ConfigureAwait(false);
            // ExecuteScalarAsync gives null when no row matches; DBNull covers a NULL id value.
            long? claimId = claimObj is null or DBNull
                ? null
                : Convert.ToInt64(claimObj);
            if (claimId is { } cid)
            {
                await using var cmd = c.CreateCommand();
                cmd.Transaction = tx;
                // COALESCE keeps an existing role_title and email_verified_at and fills them only
                // when they are NULL. Name, email and password are always overwritten.
                cmd.CommandText = """
UPDATE users SET
    name = $n, email = $e, password = $p,
    role_title = COALESCE(role_title, 'CEO de mi vida'),
    email_verified_at = COALESCE(email_verified_at, $now),
    updated_at = $now
WHERE id = $id;
""";
                cmd.Parameters.AddWithValue("$n", name);
                cmd.Parameters.AddWithValue("$e", email);
                cmd.Parameters.AddWithValue("$p", hash);
                cmd.Parameters.AddWithValue("$now", now);
                cmd.Parameters.AddWithValue("$id", cid);
                await cmd.ExecuteNonQueryAsync(ct).ConfigureAwait(false);
                userId = cid;
            }
            else
            {
                await using var cmd = c.CreateCommand();
                cmd.Transaction = tx;
                cmd.CommandText = """
INSERT INTO users (name, email, password, role_title, email_verified_at, created_at, updated_at)
VALUES ($n, $e, $p, 'CEO de mi vida', $now, $now, $now);
""";
                cmd.Parameters.AddWithValue("$n", name);
                cmd.Parameters.AddWithValue("$e", email);
                cmd.Parameters.AddWithValue("$p", hash);
                cmd.Parameters.AddWithValue("$now", now);
                await cmd.ExecuteNonQueryAsync(ct).ConfigureAwait(false);
                await using var idCmd = c.CreateCommand();
                idCmd.Transaction = tx;
                // last_insert_rowid() is tracked per connection, so it has to run on the same
                // connection and inside the same transaction as the INSERT.
                idCmd.CommandText = "SELECT last_insert_rowid();";
                var idObj = await idCmd.ExecuteScalarAsync(ct).ConfigureAwait(false);
                userId = Convert.ToInt64(idObj);
            }

            await tx.CommitAsync(ct).ConfigureAwait(false);
        }
        catch
        {
            // Any failure, cancellation included, undoes the claim or insert before the exception
            // is rethrown, so no partial account is left.
            await tx.RollbackAsync(ct).ConfigureAwait(false);
            throw;
        }

        try
        {
            // Seeding runs after the commit and outside the transaction. A seeding error is logged
            // and the new id is still returned.
            await _catalogs.EnsureAsync(ct).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Catalog seed after register for user {UserId}", userId);
        }

        return userId;
    }

    /// <summary>
    /// Returns false when the row is missing, the password is not a string (null or DBNull), or the
    /// password is blank. Any exception from BCrypt.Verify, such as for a value that isn't a valid
    /// hash, also gives false.
    /// </summary>
    public async Task<bool> VerifyPasswordAsync(long userId, string password, CancellationToken ct = default)
    {
        await using var c = _factory.OpenReadOnly();
        await using var cmd = c.CreateCommand();
        cmd.CommandText = "SELECT password FROM users WHERE id = $id LIMIT 1;";
        cmd.Parameters.AddWithValue("$id", userId);
        if (await cmd.ExecuteScalarAsync(ct).ConfigureAwait(false) is not string hash || string.IsNullOrWhiteSpace(hash))
            return false;
        try { return BCrypt.Net.BCrypt.Verify(password, hash); }
        catch { return false; }
    }

    public async Task ResetPasswordAsync(long userId, string newPassword, CancellationToken ct = default)
    {
        // Checked before hashing or opening a connection. Fewer than 8 characters, or only
        // whitespace, throws.
        if (string.IsNullOrWhiteSpace(newPassword) || newPassword.Length < 8)
            throw new InvalidOperationException("La nueva contraseña debe tener al menos 8 caracteres.");

        var next = BCrypt.Net.BCrypt.HashPassword(newPassword);
        var now = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);

        await using var c = _factory.OpenReadWriteCreate();
        var rows = 0;
        try
        {
            // If this three-column update throws SqliteException, the catch below repeats it
            // without password_changed_at.
            await using (var u = c.CreateCommand())
            {
                u.CommandText = """
UPDATE users SET password = $p, password_changed_at = $now, updated_at = $now
WHERE id = $id;
""";
                u.Parameters.AddWithValue("$p", next);
                u.Parameters.AddWithValue("$now", now);
                u.Parameters.AddWithValue("$id", userId);
                rows = await u.ExecuteNonQueryAsync(ct).ConfigureAwait(false);
            }
        }
        catch (SqliteException)
        {
            await using var u = c.CreateCommand();
            u.CommandText = "UPDATE users SET password = $p, updated_at = $now WHERE id = $id;";
            u.Parameters.AddWithValue("$p", next);
            u.Parameters.AddWithValue("$now", now);
            u.Parameters.AddWithValue("$id", userId);
            rows = await u.ExecuteNonQueryAsync(ct).ConfigureAwait(false);
        }
        // Zero affected rows means no user has this id. The exception is thrown before the session
        // cleanup, so sessions stay untouched in that case.
        if (rows == 0) throw new InvalidOperationException("No se encontró la cuenta. Tus datos no se modificaron.");

        try
        {
            await using var u = c.CreateCommand();
            // Deletes every sessions row for the user after a successful password change. A
            // SqliteException here, such as a missing sessions table, is ignored.
            u.CommandText = "DELETE FROM sessions WHERE user_id = $u;";
            u.Parameters.AddWithValue("$u", userId);
            await u.ExecuteNonQueryAsync(ct).ConfigureAwait(false);
        }
        catch (SqliteException) { }
    }

    /// <summary>
    /// True only when a currency_settings row for the user has a non-blank base_currency.
    /// SqliteException gives false.
    /// </summary>
    public async Task<bool> HasBaseCurrencyAsync(long userId, CancellationToken ct = default)
    {
        await using var c = _factory.OpenReadOnly();
        await using var cmd = c.CreateCommand();
        cmd.CommandText = """
SELECT 1 FROM currency_settings
WHERE user_id = $u
  AND base_currency IS NOT NULL
  AND TRIM(base_currency) != ''
LIMIT 1;
""";
        cmd.Parameters.AddWithValue("$u", userId);
        try
        {
            var o = await cmd.ExecuteScalarAsync(ct).ConfigureAwait(false);
            return o is not null;
        }
        catch (SqliteException) { return false; }
    }

    public async Task CompleteInitialSetupAsync(long userId, string countryCode, string baseCurrency, CancellationToken ct = default)
    {
        // Inputs are trimmed and upper-cased before the length check, so " mx " becomes "MX" and
        // "mxn" becomes "MXN". A country that isn't 2 characters, or a currency that isn't 3,
        // throws before any write.
        countryCode = countryCode.Trim().ToUpperInvariant();
        baseCurrency = baseCurrency.Trim().ToUpperInvariant();
        if (countryCode.Length != 2 || baseCurrency.Length != 3)
            throw new InvalidOperationException("País o moneda inválidos.");
        var now = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);

        await using var c = _factory.OpenReadWriteCreate();
        try
        {
            // Errors in the schema step or the upsert are only logged. The HasBaseCurrencyAsync
            // check at the end decides whether the method fails.
            await CurrencySettingsUpsert.EnsureSchemaAsync(c, ct).ConfigureAwait(false);
            await CurrencySettingsUpsert.UpsertBaseCurrencyAsync(c, userId, baseCurrency, now, ct).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "CompleteInitialSetup currency upsert failed for user {UserId}", userId);
        }

        // The three statements run in order and the first one that succeeds stops the loop. Each
        // later one drops columns that may be missing: first onboarding_completed_at, then
        // country_code. If all three throw SqliteException, the loop ends without error. The
        // onboarding timestamp is set only while it is still NULL.
        foreach (var attemptSql in new[] {
                     """
UPDATE users SET
    country_code = $co,
    onboarding_completed_at = COALESCE(onboarding_completed_at, $now),
    updated_at = $now
WHERE id = $id;
""",
                     """
UPDATE users SET country_code = $co, updated_at = $now WHERE id = $id;
""",
                     """
UPDATE users SET updated_at = $now WHERE id = $id;
""" })
        {
            try
            {
                await using var u = c.CreateCommand();
                u.CommandText = attemptSql;
                // The last statement has no $co, so the country parameter is added only to
                // statements that name it.
                if (attemptSql.Contains("$co", StringComparison.Ordinal)) u.Parameters.AddWithValue("$co", countryCode);
                u.Parameters.AddWithValue("$now", now);
                u.Parameters.AddWithValue("$id", userId);
                await u.ExecuteNonQueryAsync(ct).ConfigureAwait(false);
                break;
            }
            catch (SqliteException) { }
        }

        // Runs on a separate read-only connection after the writes. It throws whenever no base
        // currency is stored, even if the users update succeeded.
        if (!await HasBaseCurrencyAsync(userId, ct).ConfigureAwait(false))
            throw new InvalidOperationException("No se pudo guardar la moneda base. Reintenta o configura Moneda en Ajustes.");
    }

    public async Task EnsureDeviceLinkProfileAsync(long userId, string name, string email, CancellationToken ct = default)
    {
        // Ids of zero or below are rejected before anything is hashed or opened.
        if (userId <= 0)
            throw new InvalidOperationException("Usuario inválido para vinculación.");
        // The password becomes the hex form of 32 random bytes (64 characters), hashed with
        // BCrypt, so it comes from no user input. If no row has this id, the UPDATE changes
        // nothing and no error is raised.
        var hash = BCrypt.Net.BCrypt.HashPassword(Convert.ToHexString(System.Security.Cryptography.RandomNumberGenerator.GetBytes(32)));
        var now = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        email = email.Trim().ToLowerInvariant();
        name = name.Trim();

        await using var c = _factory.OpenReadWriteCreate();
        await using var cmd = c.CreateCommand();
        cmd.CommandText = """
UPDATE users SET
    name = $n,
    email = $e,
    password = $p,
    role_title = COALESCE(role_title, 'CEO de mi vida'),
    email_verified_at = COALESCE(email_verified_at, $now),
    updated_at = $now
WHERE id = $id;
""";
        cmd.Parameters.AddWithValue("$n", name);
        cmd.Parameters.AddWithValue("$e", email);
        cmd.Parameters.AddWithValue("$p", hash);
        cmd.Parameters.AddWithValue("$now", now);
        cmd.Parameters.AddWithValue("$id", userId);
        await cmd.ExecuteNonQueryAsync(ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Primera instalación vía QR: reutiliza el id del servidor y guarda la cuenta local
    /// con contraseña interna para que /settings/union mantenga consistentes id/email/sesión.
    /// </summary>
    public async Task<long> EnsureDeviceLinkUserAsync(long preferredUserId, string name, string email, CancellationToken ct = default)
    {
        // Resolution order: a row matching the email wins. Otherwise the preferred id is inserted
        // when absent, or reused when its email matches or it has no password. Otherwise a fresh
        // account is registered. Example: preferredUserId 7, no email match, and row 7 holds
        // another email with a password, so RegisterAsync runs and may return a different id.
        email = email.Trim().ToLowerInvariant();
        name = name.Trim();

        var byEmail = await FindByEmailAsync(email, ct).ConfigureAwait(false);
        if (byEmail is not null)
        {
            // A matched row that already has a password is returned as is; its name and hash are
            // not changed.
            if (!string.IsNullOrWhiteSpace(byEmail.PasswordHash))
                return byEmail.Id;
            await EnsureDeviceLinkProfileAsync(byEmail.Id, name, email, ct).ConfigureAwait(false);
            return byEmail.Id;
        }

        // Ids of zero or below skip the preferred-id path and go straight to registration.
        if (preferredUserId > 0)
        {
            var byId = await FindByIdAsync(preferredUserId, ct).ConfigureAwait(false);
            if (byId is null)
                return await InsertDeviceLinkUserAsync(preferredUserId, name, email, ct).ConfigureAwait(false);
            // The email comparison here ignores case, as the SQL lookups do through lower().
            if (string.Equals(byId.Email, email, StringComparison.OrdinalIgnoreCase)
                || string.IsNullOrWhiteSpace(byId.PasswordHash))
            {
                await EnsureDeviceLinkProfileAsync(preferredUserId, name, email, ct).ConfigureAwait(false);
                return preferredUserId;
            }
        }

        var internalPassword = Convert.ToHexString(System.Security.Cryptography.RandomNumberGenerator.GetBytes(32));
        // RegisterAsync may reuse a passwordless placeholder row instead of inserting, so the
        // returned id can be an older row.
        return await RegisterAsync(name, email, internalPassword, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Inserts with the caller's explicit id and a random internal password. Name and email are
    /// stored as given; the only caller has already trimmed them and lower-cased the email. If the
    /// INSERT fails, it is rolled back and the exception propagates.
    /// </summary>
    private async Task<long> InsertDeviceLinkUserAsync(long userId, string name, string email, CancellationToken ct)
    {
        var hash = BCrypt.Net.BCrypt.HashPassword(Convert.ToHexString(System.Security.Cryptography.RandomNumberGenerator.GetBytes(32)));
        var now = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);

        await using var c = _factory.OpenReadWriteCreate();
        await using var tx = (SqliteTransaction)await c.BeginTransactionAsync(ct).ConfigureAwait(false);
        try
        {
            await using var ins = c.CreateCommand();
            ins.Transaction = tx;
            ins.CommandText = """
INSERT INTO users (id, name, email, password, role_title, email_verified_at, created_at, updated_at)
VALUES ($id, $n, $e, $p, 'CEO de mi vida', $now, $now, $now);
""";
            ins.Parameters.AddWithValue("$id", userId);
            ins.Parameters.AddWithValue("$n", name);
            ins.Parameters.AddWithValue("$e", email);
            ins.Parameters.AddWithValue("$p", hash);
            ins.Parameters.AddWithValue("$now", now);
            await ins.ExecuteNonQueryAsync(ct).ConfigureAwait(false);
            await tx.CommitAsync(ct).ConfigureAwait(false);
        }
        catch
        {
            await tx.RollbackAsync(ct).ConfigureAwait(false);
            throw;
        }

        // Seeding follows the same rule as RegisterAsync: it runs after the commit and a failure
        // is only logged.
        try { await _catalogs.EnsureAsync(ct).ConfigureAwait(false); }
        catch (Exception ex) { _logger.LogWarning(ex, "Catalog seed after device-link insert for user {UserId}", userId); }
        return userId;
    }

    public async Task TouchLastLoginAsync(long userId, CancellationToken ct = default)
    {
        var now = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        // Uses OpenReadWrite rather than OpenReadWriteCreate.
        await using var c = _factory.OpenReadWrite();
        // Tries to set last_login_at first and falls back to updated_at alone. If both throw
        // SqliteException, nothing is reported.
        foreach (var sql in new[] {
                     "UPDATE users SET last_login_at = $now, updated_at = $now WHERE id = $id;",
                     "UPDATE users SET updated_at = $now WHERE id = $id;" })
        {
            try
            {
                await using var cmd = c.CreateCommand();
                cmd.CommandText = sql;
                cmd.Parameters.AddWithValue("$now", now);
                cmd.Parameters.AddWithValue("$id", userId);
                await cmd.ExecuteNonQueryAsync(ct).ConfigureAwait(false);
                break;
            }
            catch (SqliteException) { }
        }
    }

    /// <summary>
    /// Takes the caller's already-open connection. It returns only the four base fields and leaves
    /// the remaining record fields null.
    /// </summary>
    private static async Task<AuthUserRecord?> FindByEmailMinimalAsync(SqliteConnection c, string email, CancellationToken ct)
    {
        await using var cmd = c.CreateCommand();
        cmd.CommandText = "SELECT id, name, email, password FROM users WHERE lower(email) = lower($e) LIMIT 1;";
        cmd.Parameters.AddWithValue("$e", email.Trim());
        await using var r = await cmd.ExecuteReaderAsync(ct).ConfigureAwait(false);
        if (!await r.ReadAsync(ct).ConfigureAwait(false)) return null;
        return new AuthUserRecord(
            Convert.ToInt64(r.GetValue(0)),
            r.GetValue(1)?.ToString() ?? "",
            r.GetValue(2)?.ToString() ?? "",
            r.IsDBNull(3) ? null : r.GetValue(3)?.ToString(),
            null,
            null,
            null);
    }

    /// <summary>
    /// Reads by ordinal in the column order of the full select. The FieldCount checks let the same
    /// code handle a result with fewer than seven columns by leaving the missing fields null.
    /// </summary>
    private static AuthUserRecord ReadUser(SqliteDataReader r)
    {
        return new AuthUserRecord(
            Convert.ToInt64(r.GetValue(0)),
            r.GetValue(1)?.ToString() ?? "",
            r.GetValue(2)?.ToString() ?? "",
            r.IsDBNull(3) ? null : r.GetValue(3)?.ToString(),
            r.FieldCount > 4 && !r.IsDBNull(4) ? r.GetValue(4)?.ToString() : null,
            r.FieldCount > 5 ? ParseTs(5) : null,
            r.FieldCount > 6 ? ParseTs(6) : null);

        // Values are parsed with invariant culture, and text without an offset is taken as UTC. A
        // value in the "yyyy-MM-dd HH:mm:ss" form written by this class gets a zero offset. Text
        // that won't parse becomes null instead of throwing.
        DateTimeOffset? ParseTs(int ordinal)
        {
            if (r.IsDBNull(ordinal)) return null;
            var s = r.GetValue(ordinal)?.ToString();
            return DateTimeOffset.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var d) ? d : null;
        }
    }
}
