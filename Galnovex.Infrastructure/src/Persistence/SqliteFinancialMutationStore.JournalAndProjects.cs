/*
 * Writes journal entries, journal tags, habit categories and projects to SQLite, and holds the
 * habit validation, parameter binding and planning JSON helpers. Each public method calls
 * EngineWriteGate.EnsureInside first, opens its own read-write connection from _factory and
 * disposes it on return; owned rows take their user_id from SqliteCurrentUser.ResolveAsync on that
 * connection. Saving a journal entry is a chain of separate statements: upsert the entry, replace
 * its tag rows, refresh tags_json, replace its link, then copy and record new attachments. Habit
 * planning is stored as a snake_case JSON string, written by SerializePlanning and read back
 * leniently by ParsePlanning. Broken rules surface as InvalidOperationException with a user-facing
 * message.
 */
using Galnovex.Application.Abstractions;
using Galnovex.Domain.Finance;
using Microsoft.Data.Sqlite;
using System.Globalization;
using System.Text;
using System.Text.Json;

namespace Galnovex.Infrastructure.Persistence;

public sealed partial class SqliteFinancialMutationStore : IFinancialMutationStore
{
    /// <summary>
    /// Creates or updates the single entry a user has for data.EntryDate and returns its id. Tags
    /// and the link are rebuilt from data on every call. Attachments are only added: existing
    /// attachment rows stay in place and each pending file becomes a new row.
    /// </summary>
    public async Task<long> UpsertJournalEntryAsync(
        long userId,
        JournalWriteData data,
        CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        // Lengths are checked on the raw text before trimming, so a 180-character title plus a
        // trailing space is rejected even though only 180 characters would be stored.
        if (data.Title is { Length: > 180 })
        {
            throw new InvalidOperationException("El título no puede superar 180 caracteres.");
        }

        if (data.Content is { Length: > 20000 })
        {
            throw new InvalidOperationException("El contenido no puede superar 20000 caracteres.");
        }

        // Attachment sizes (at most 10 * 1024 * 1024 = 10485760 bytes each) are checked before
        // anything is written, so an oversized file leaves the entry, its tags, link and
        // attachments untouched.
        foreach (var srcPath in data.PendingAttachmentPaths ?? []) {
            // Blank or missing paths are skipped here and again in the copy loop, so they never
            // fail the save.
            if (!string.IsNullOrWhiteSpace(srcPath) && File.Exists(srcPath)
                && new FileInfo(srcPath).Length > 10 * 1024 * 1024) {
                throw new InvalidOperationException("Cada adjunto debe pesar máximo 10 MB.");
            }
        }

        await using var connection = _factory.OpenReadWrite();
        // Runs before the upsert; SQLite rejects an ON CONFLICT target that has no matching unique
        // index or constraint.
        await EnsureUpsertUniqueIndexesAsync(connection, cancellationToken).ConfigureAwait(false);

        // uid keys the entry upsert and also names the attachment folder below.
        var uid = await SqliteCurrentUser.ResolveAsync(connection, cancellationToken).ConfigureAwait(false);
        // Only the day is kept, so two saves on the same day hit the same (user_id, entry_date)
        // pair and the second one updates the first.
        var date = data.EntryDate.ToString("yyyy-MM-dd");
        long entryId;
        await using (var cmd = connection.CreateCommand())
        {
            // The id is read back with a SELECT on the same key because on the DO UPDATE path
            // SQLite leaves last_insert_rowid unchanged, so that function would not give this
            // entry's id. created_at is set only on insert; an update refreshes title, content,
            // mood and updated_at.
            cmd.CommandText = """
                INSERT INTO journal_entries (user_id, entry_date, title, content, mood, created_at, updated_at)
                VALUES ($u, $d, $title, $content, $mood, datetime('now'), datetime('now'))
                ON CONFLICT(user_id, entry_date) DO UPDATE SET
                    title = excluded.title,
                    content = excluded.content,
                    mood = excluded.mood,
                    updated_at = datetime('now');
                SELECT id FROM journal_entries WHERE user_id = $u AND entry_date = $d;
                """;
            cmd.Parameters.AddWithValue("$u", uid);
            cmd.Parameters.AddWithValue("$d", date);
            // Blank values are stored as NULL, so leaving a field empty in an update erases the
            // old value rather than keeping it.
            cmd.Parameters.AddWithValue("$title", string.IsNullOrWhiteSpace(data.Title) ? DBNull.Value : data.Title.Trim());
            cmd.Parameters.AddWithValue("$content", string.IsNullOrWhiteSpace(data.Content) ? DBNull.Value : data.Content.Trim());
            cmd.Parameters.AddWithValue("$mood", string.IsNullOrWhiteSpace(data.Mood) ? DBNull.Value : data.Mood.Trim());
            var idObj = await cmd.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false);
            entryId = Convert.ToInt64(idObj);
        }

        // Tags are replaced, not merged: every existing link row is deleted and the current set is
        // reinserted, so an empty TagIds removes all tags.
        await using (var del = connection.CreateCommand())
        {
            del.CommandText = "DELETE FROM journal_entry_tag WHERE journal_entry_id = $e;";
            del.Parameters.AddWithValue("$e", entryId);
            await del.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
        }
        // Distinct stops a repeated id from inserting the same pair twice; TagIds [3, 3, 5] writes
        // two rows.
        foreach (var tagId in data.TagIds.Distinct())
        {
            await using var tag = connection.CreateCommand();
            tag.CommandText = "INSERT INTO journal_entry_tag (journal_entry_id, journal_tag_id) VALUES ($e, $t);";
            tag.Parameters.AddWithValue("$e", entryId);
            tag.Parameters.AddWithValue("$t", tagId);
            await tag.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
        }

        // The journal list reads tag names from tags_json (filters, chips, favourites), so it follows the tag rows.
        await using (var names = connection.CreateCommand())
        {
            // json_group_array turns the joined rows into a JSON array of tag names, and because
            // an aggregate always returns one row, an entry with no tags gets '[]' rather than
            // NULL. It has to run after the tag rows are rewritten or it would copy the old names.
            names.CommandText = """
                UPDATE journal_entries SET tags_json = (SELECT json_group_array(t.name) FROM journal_entry_tag et
                    JOIN journal_tags t ON t.id = et.journal_tag_id WHERE et.journal_entry_id = $e)
                WHERE id = $e;
                """;
            names.Parameters.AddWithValue("$e", entryId);
            await names.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
        }

        // The link is cleared on every save, so a blank or unknown LinkType, or a LinkId of zero
        // or less, leaves the entry with no link.
        await using (var linkDel = connection.CreateCommand())
        {
            linkDel.CommandText = "DELETE FROM journal_links WHERE journal_entry_id = $e;";
            linkDel.Parameters.AddWithValue("$e", entryId);
            await linkDel.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
        }
        if (!string.IsNullOrWhiteSpace(data.LinkType) && data.LinkId is > 0) {
            // LinkType is matched after trimming and lower-casing, so " Fund " maps to the
            // CapitalFund type string; any other key gives null and no link row is written.
            string? shortName = data.LinkType!.Trim().ToLowerInvariant() switch {
                "income" => "App\\Models\\Income",
                "expense" => "App\\Models\\Expense",
                "asset" => "App\\Models\\Asset",
                "goal" => "App\\Models\\Goal",
                "fund" => "App\\Models\\CapitalFund",
                "debt" => "App\\Models\\Debt",
                "habit" => "App\\Models\\Habit",
                _ => null,
            };

            if (shortName is not null) {
                await using var link = connection.CreateCommand();
                link.CommandText = """
                    INSERT INTO journal_links (journal_entry_id, linkable_type, linkable_id, created_at, updated_at)
                    VALUES ($e, $t, $i, datetime('now'), datetime('now'));
                    """;
                link.Parameters.AddWithValue("$e", entryId);
                link.Parameters.AddWithValue("$t", shortName);
                link.Parameters.AddWithValue("$i", data.LinkId.Value);
                await link.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
            }
        }

        if (data.PendingAttachmentPaths is { Count: > 0 }) {
            // Files land under RootDirectory/storage/app/journal/<uid>, which is created if
            // absent; the database keeps only the path relative to storage/app.
            var destRoot = Path.Combine(_paths.RootDirectory, "storage", "app", "journal",
                uid.ToString(CultureInfo.InvariantCulture));
            Directory.CreateDirectory(destRoot);
            foreach (var srcPath in data.PendingAttachmentPaths) {
                if (string.IsNullOrWhiteSpace(srcPath) || !File.Exists(srcPath)) {
                    continue;
                }

                var fi = new FileInfo(srcPath);
                var originalName = fi.Name;
                // The stored name is a GUID in format N (32 hex digits, no dashes) plus the source
                // extension, so two uploads of report.pdf never collide; the original name
                // survives only in original_name.
                var storedName = $"{Guid.NewGuid():N}{fi.Extension}";
                var destPath = Path.Combine(destRoot, storedName);
                // overwrite: false makes File.Copy throw instead of replacing an existing file;
                // the copy happens before the row is inserted.
                File.Copy(srcPath, destPath, overwrite: false);

                // Backslashes become forward slashes so the stored path has one form on every OS,
                // e.g. journal/7/<guid>.pdf.
                var relativePath = Path.Combine("journal", uid.ToString(CultureInfo.InvariantCulture), storedName)
                    .Replace('\\', '/');
                // An unrecognised or missing extension gives a null mime, stored as NULL.
                var mime = GuessMime(fi.Extension);

                await using var att = connection.CreateCommand();
                att.CommandText = """
                    INSERT INTO journal_attachments (
                        journal_entry_id, disk, path, original_name, mime, size, created_at, updated_at
                    ) VALUES (
                        $e, 'local', $p, $o, $m, $s, datetime('now'), datetime('now')
                    );
                    """;
                att.Parameters.AddWithValue("$e", entryId);
                att.Parameters.AddWithValue("$p", relativePath);
                att.Parameters.AddWithValue("$o", originalName);
                att.Parameters.AddWithValue("$m", mime ?? (object)DBNull.Value);
                // size is the source length in bytes, already held to the 10 MB cap by the check
                // at the top.
                att.Parameters.AddWithValue("$s", fi.Length);
                await att.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
            }
        }

        return entryId;
    }

    /// <summary>
    /// Inserts a new habit category with no description or color and returns its id. There is no
    /// conflict clause, so each call attempts a fresh row. last_insert_rowid runs in the same batch
    /// on the same connection, so it returns the row just inserted.
    /// </summary>
    public async Task<long> RegisterHabitCategoryAsync(long userId, string name, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        var trimmed = name?.Trim() ?? "";
        // A null, empty or all-space name becomes "" and is rejected, as is anything over 120
        // characters after trimming.
        if (string.IsNullOrEmpty(trimmed) || trimmed.Length > 120) {
            throw new InvalidOperationException("El nombre de la categoría es obligatorio (máx. 120).");
        }

        await using var connection = _factory.OpenReadWrite();
        var uid = await SqliteCurrentUser.ResolveAsync(connection, cancellationToken).ConfigureAwait(false);

        await using var cmd = connection.CreateCommand();
        cmd.CommandText = """
            INSERT INTO habit_categories (user_id, name, description, color, created_at, updated_at)
            VALUES ($u, $name, NULL, NULL, datetime('now'), datetime('now'));
            SELECT last_insert_rowid();
            """;
        cmd.Parameters.AddWithValue("$u", uid);
        cmd.Parameters.AddWithValue("$name", trimmed);
        var idObj = await cmd.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false);
        return Convert.ToInt64(idObj);
    }

    /// <summary>
    /// Checks every habit field and its planning block, throwing on the first broken rule; it
    /// touches no database. Name, icon and unit lengths are measured after trimming, description
    /// and motivation before.
    /// </summary>
    private static void ValidateHabit(HabitWriteData data)
    {
        if (string.IsNullOrWhiteSpace(data.Name) || data.Name.Trim().Length > 150)
        {
            throw new InvalidOperationException(Galnovex.Application.Localization.UiStrings.CommonUiStrings.HabitNameRequiredMax150);
        }

        if (data.Description is { Length: > 1000 }) {
            throw new InvalidOperationException("La descripción no puede superar 1000 caracteres.");
        }

        if (string.IsNullOrWhiteSpace(data.Icon) || data.Icon.Trim().Length > 40) {
            throw new InvalidOperationException("El icono del hábito es obligatorio.");
        }

        // Requires # plus exactly six hex digits of either case after trimming: #6d5df6 passes,
        // #FFF and 6D5DF6 fail.
        if (string.IsNullOrWhiteSpace(data.Color) || !System.Text.RegularExpressions.Regex.IsMatch(data.Color.Trim(), "^#[0-9A-Fa-f]{6}$")) {
            throw new InvalidOperationException("Color inválido. Usa formato #RRGGBB.");
        }

        // A null or zero TargetValue passes; only negatives are rejected.
        if (data.TargetValue is < 0) {
            throw new InvalidOperationException("La meta diaria no puede ser negativa.");
        }

        if (string.IsNullOrWhiteSpace(data.Unit) || data.Unit.Trim().Length > 40)
        {
            throw new InvalidOperationException("La unidad es obligatoria (máx. 40).");
        }

        if (data.ProgressContribution < 0)
        {
            throw new InvalidOperationException("El aporte al objetivo no puede ser negativo.");
        }

        // A missing planning block is validated as HabitPlanningData.Defaults, the same fallback
        // BindHabitParams uses.
        var plan = data.Planning ?? HabitPlanningData.Defaults;
        var allowedTod = new HashSet<string>(StringComparer.Ordinal)
            { "dawn", "morning", "noon", "afternoon", "night", "custom" };
        // The set compares ordinally, so values are case-sensitive: "Morning" is rejected, and a
        // null TimeOfDay is not contained and is rejected too.
        if (!allowedTod.Contains(plan.TimeOfDay))
        {
            throw new InvalidOperationException("Momento del día inválido.");
        }

        if (plan.TimeOfDay == "custom" && string.IsNullOrWhiteSpace(plan.Time))
        {
            throw new InvalidOperationException("La hora es obligatoria cuando eliges hora personalizada.");
        }

        // Time is checked whenever present, not only for custom. HH:mm needs two-digit 24-hour
        // parts: 09:05 and 23:59 pass, 9:05 and 24:00 fail.
        if (!string.IsNullOrWhiteSpace(plan.Time) && !TimeOnly.TryParseExact(
                plan.Time.Trim(),
                "HH:mm",
                CultureInfo.InvariantCulture,
                DateTimeStyles.None,
                out _))
        {
            throw new InvalidOperationException("La hora debe tener formato HH:mm.");
        }

        // The 0–1440 range applies whatever DurationUnit says, so 30 with unit hours passes.
        if (plan.DurationValue is < 0 or > 1440)
        {
            throw new InvalidOperationException("La duración estimada debe estar entre 0 y 1440.");
        }

        if (plan.DurationUnit is not ("minutes" or "hours"))
        {
            throw new InvalidOperationException("La unidad de duración debe ser minutos u horas.");
        }

        // A null weekday list passes; any day outside 1–7 rejects the whole habit.
        foreach (var weekday in plan.Weekdays ?? [])
        {
            if (weekday is < 1 or > 7)
            {
                throw new InvalidOperationException("Los días de la semana deben estar entre 1 (Lunes) y 7 (Domingo).");
            }
        }

        var allowedReminder = new HashSet<string>(StringComparer.Ordinal)
            { "at_time", "5", "10", "15", "30", "60" };
        // Only these six exact strings are accepted, so "45" or " 5" fail.
        if (!allowedReminder.Contains(plan.ReminderOffset))
        {
            throw new InvalidOperationException("Anticipación de recordatorio inválida.");
        }

        if (plan.Priority is not ("high" or "medium" or "low"))
        {
            throw new InvalidOperationException("Prioridad inválida.");
        }

        if (plan.Difficulty is not ("easy" or "medium" or "hard"))
        {
            throw new InvalidOperationException("Dificultad inválida.");
        }

        if (plan.Motivation is { Length: > 1000 })
        {
            throw new InvalidOperationException("La motivación no puede superar 1000 caracteres.");
        }
    }

    /// <summary>
    /// Binds the named habit parameters $cat through $planning onto cmd, so its SQL text must use
    /// those names. Category and goal ids of zero or less go to NULL, and blank icon, color and
    /// unit fall back to check-circle, #6D5DF6 and count.
    /// </summary>
    private static void BindHabitParams(SqliteCommand cmd, HabitWriteData data)
    {
        var plan = data.Planning ?? HabitPlanningData.Defaults;
        cmd.Parameters.AddWithValue("$cat", data.CategoryId is > 0 ? data.CategoryId.Value : DBNull.Value);
        cmd.Parameters.AddWithValue("$name", data.Name.Trim());
        cmd.Parameters.AddWithValue("$desc", string.IsNullOrWhiteSpace(data.Description) ? DBNull.Value : data.Description.Trim());
        cmd.Parameters.AddWithValue("$icon", string.IsNullOrWhiteSpace(data.Icon) ? "check-circle" : data.Icon.Trim());
        cmd.Parameters.AddWithValue("$color", string.IsNullOrWhiteSpace(data.Color) ? "#6D5DF6" : data.Color.Trim());
        cmd.Parameters.AddWithValue("$goal", data.GoalId is > 0 ? data.GoalId.Value : DBNull.Value);
        cmd.Parameters.AddWithValue("$contrib", SnapshotIdentity.Round2(data.ProgressContribution));
        // A null or zero TargetValue is stored as 1, so a zero daily goal is never written.
        var target = data.TargetValue is > 0 ? data.TargetValue.Value : 1m;
        cmd.Parameters.AddWithValue("$target", SnapshotIdentity.Round2(target));
        cmd.Parameters.AddWithValue("$unit", string.IsNullOrWhiteSpace(data.Unit) ? "count" : data.Unit.Trim());
        cmd.Parameters.AddWithValue("$archived", data.IsArchived ? 1 : 0);
        cmd.Parameters.AddWithValue("$planning", SerializePlanning(plan));
    }

    /// <summary>
    /// Writes planning as a snake_case JSON object in the shape ParsePlanning reads back. Weekdays
    /// are filtered to 1–7, de-duplicated and sorted, so [7, 1, 1, 9] becomes [1, 7]; blank time
    /// and motivation become JSON null.
    /// </summary>
    private static string SerializePlanning(HabitPlanningData p)
    {
        var weekdays = (p.Weekdays ?? [])
            .Where(d => d is >= 1 and <= 7)
            .Distinct()
            .OrderBy(d => d)
            .ToArray();
        return JsonSerializer.Serialize(
            new Dictionary<string, object?>
            {
                ["time_of_day"] = p.TimeOfDay,
                ["time"] = string.IsNullOrWhiteSpace(p.Time) ? null : p.Time.Trim(),
                ["duration_value"] = (double)p.DurationValue,
                ["duration_unit"] = p.DurationUnit,
                ["weekdays"] = weekdays,
                ["reminder_enabled"] = p.ReminderEnabled,
                ["reminder_offset"] = p.ReminderOffset,
                ["priority"] = p.Priority,
                ["difficulty"] = p.Difficulty,
                ["motivation"] = string.IsNullOrWhiteSpace(p.Motivation) ? null : p.Motivation.Trim(),
            });
    }

    /// <summary>
    /// Reads planning JSON field by field, using a fallback for anything missing or of the wrong
    /// kind; blank input or any exception during parsing returns Defaults whole. Only weekdays are
    /// range-checked, so an unknown time_of_day string passes through unchanged.
    /// </summary>
    internal static HabitPlanningData ParsePlanning(string? json)
    {
        var defaults = HabitPlanningData.Defaults;
        if (string.IsNullOrWhiteSpace(json))
        {
            return defaults;
        }

        try
        {
            using var doc = JsonDocument.Parse(json);
            var root = doc.RootElement;
            string GetStr(string key, string fallback)
            {
                if (!root.TryGetProperty(key, out var el) || el.ValueKind != JsonValueKind.String)
                {
                    return fallback;
                }

                return el.GetString() ?? fallback;
            }

            // Accepts a JSON number or a numeric string parsed in invariant culture: 1.5 and "1.5"
            // both give 1.5, while true or an object gives the fallback.
            decimal GetDec(string key, decimal fallback)
            {
                if (!root.TryGetProperty(key, out var el)) {
                    return fallback;
                }

                return el.ValueKind switch {
                    JsonValueKind.Number => el.TryGetDecimal(out var d) ? d : fallback,
                    JsonValueKind.String when decimal.TryParse(el.GetString(), NumberStyles.Number, CultureInfo.InvariantCulture, out var d) => d,
                    _ => fallback,
                };
            }

            // Only JSON true and false count; the string "true" or the number 1 gives the
            // fallback.
            bool GetBool(string key, bool fallback)
            {
                if (!root.TryGetProperty(key, out var el)
                    || el.ValueKind is not (JsonValueKind.True or JsonValueKind.False)) {
                    return fallback;
                }

                return el.GetBoolean();
            }

            var days = new List<int>();
            if (root.TryGetProperty("weekdays", out var daysEl) && daysEl.ValueKind == JsonValueKind.Array)
            {
                foreach (var item in daysEl.EnumerateArray())
                {
                    // Numeric items go through GetInt32, which throws on 2.5 or out-of-range
                    // values, and boolean or object items make GetString throw; either way the
                    // catch below returns Defaults for the whole object. Null items or unparsable
                    // strings become 0 and are dropped.
                    var parsed = item.ValueKind == JsonValueKind.Number
                        ? item.GetInt32()
                        : int.TryParse(item.GetString(), out var d) ? d : 0;
                    if (parsed is >= 1 and <= 7)
                    {
                        days.Add(parsed);
                    }
                }
            }

            // An absent, empty or fully filtered list falls back to the default weekdays, so a
            // stored [] reads back as the defaults.
            if (days.Count == 0)
            {
                days.AddRange(defaults.Weekdays);
            }

            // A missing time uses defaults.Time and an explicit null gives null; a non-string
            // value makes GetString throw, which sends the whole parse to Defaults.
            var timeRaw = root.TryGetProperty("time", out var timeEl) && timeEl.ValueKind != JsonValueKind.Null
                ? timeEl.GetString()
                : defaults.Time;

            // ReminderEnabled falls back to false rather than to the defaults' value, and
            // motivation to null. Weekdays are de-duplicated and sorted again so the result has
            // the same order SerializePlanning writes.
            return new HabitPlanningData(
                TimeOfDay: GetStr("time_of_day", defaults.TimeOfDay),
                Time: string.IsNullOrWhiteSpace(timeRaw) ? null : timeRaw,
                DurationValue: GetDec("duration_value", defaults.DurationValue),
                DurationUnit: GetStr("duration_unit", defaults.DurationUnit),
                Weekdays: days.Distinct().OrderBy(d => d).ToArray(),
                ReminderEnabled: GetBool("reminder_enabled", false),
                ReminderOffset: GetStr("reminder_offset", defaults.ReminderOffset),
                Priority: GetStr("priority", defaults.Priority),
                Difficulty: GetStr("difficulty", defaults.Difficulty),
                Motivation: root.TryGetProperty("motivation", out var mot) && mot.ValueKind == JsonValueKind.String
                    ? mot.GetString()
                    : null);
        }
        catch
        {
            // Malformed JSON and the GetInt32 or GetString exceptions above all end here.
            return defaults;
        }
    }

    /// <summary>
    /// Maps a file extension, dot included, to a MIME type case-insensitively: .JPG gives
    /// image/jpeg, and an empty or unknown extension gives null.
    /// </summary>
    private static string? GuessMime(string extension)
    {
        return extension.ToLowerInvariant() switch
        {
            ".png" => "image/png",
            ".jpg" or ".jpeg" => "image/jpeg",
            ".gif" => "image/gif",
            ".webp" => "image/webp",
            ".pdf" => "application/pdf",
            ".doc" => "application/msword",
            ".docx" => "application/vnd.openxmlformats-officedocument.wordprocessingml.document",
            ".txt" => "text/plain",
            _ => null,
        };
    }

    /// <summary>
    /// Creates a tag or, when the user already has one with this exact trimmed name, reuses it,
    /// returning the id either way. A blank color keeps the stored color through COALESCE, while a
    /// given color replaces it. The id comes from a SELECT because the update path leaves
    /// last_insert_rowid unchanged.
    /// </summary>
    public async Task<long> RegisterJournalTagAsync(long userId, string name, string? color, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        var trimmed = name?.Trim() ?? "";
        if (string.IsNullOrEmpty(trimmed) || trimmed.Length > 120) {
            throw new InvalidOperationException("El nombre de la etiqueta es obligatorio (máx. 120).");
        }

        await using var connection = _factory.OpenReadWrite();
        var uid = await SqliteCurrentUser.ResolveAsync(connection, cancellationToken).ConfigureAwait(false);

        await using var cmd = connection.CreateCommand();
        cmd.CommandText = """
            INSERT INTO journal_tags (user_id, name, color, created_at, updated_at)
            VALUES ($u, $n, $c, datetime('now'), datetime('now'))
            ON CONFLICT(user_id, name) DO UPDATE SET
                color = COALESCE(excluded.color, journal_tags.color),
                updated_at = datetime('now');
            SELECT id FROM journal_tags WHERE user_id = $u AND name = $n;
            """;
        cmd.Parameters.AddWithValue("$u", uid);
        cmd.Parameters.AddWithValue("$n", trimmed);
        cmd.Parameters.AddWithValue("$c", string.IsNullOrWhiteSpace(color) ? DBNull.Value : color.Trim());
        var idObj = await cmd.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false);
        return Convert.ToInt64(idObj);
    }

    /// <summary>
    /// Deletes by id alone and throws when no row matched, so deleting an entry that is already
    /// gone fails instead of passing silently. This method issues no statement for tag, link or
    /// attachment rows or for copied files.
    /// </summary>
    public async Task DeleteJournalEntryAsync(long journalEntryId, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        await using var connection = _factory.OpenReadWrite();
        await using var cmd = connection.CreateCommand();
        cmd.CommandText = "DELETE FROM journal_entries WHERE id = $id;";
        cmd.Parameters.AddWithValue("$id", journalEntryId);
        var n = await cmd.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
        if (n == 0)
        {
            throw new InvalidOperationException("No se pudo eliminar la entrada del journal.");
        }
    }

    /// <summary>
    /// Inserts a project with expenses_amount 0, so utility_amount starts equal to the quote; the
    /// one $quote parameter fills both columns. The id comes from last_insert_rowid on this
    /// connection.
    /// </summary>
    public async Task<long> RegisterProjectAsync(
        long userId,
        ProjectWriteData data,
        CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        ValidateProject(data);
        await using var connection = _factory.OpenReadWrite();
        var uid = await SqliteCurrentUser.ResolveAsync(connection, cancellationToken).ConfigureAwait(false);
        var quote = SnapshotIdentity.Round2(data.QuoteAmount);
        await using var cmd = connection.CreateCommand();
        cmd.CommandText = """
            INSERT INTO projects (
                user_id, name, client, responsible,
                quote_amount, expenses_amount, utility_amount, currency,
                start_date, end_date, status, priority, progress_percent, notes,
                created_at, updated_at
            ) VALUES (
                $u, $name, $client, $resp,
                $quote, 0, $quote, $cur,
                $start, $end, $st, $pr, $prog, $notes,
                datetime('now'), datetime('now')
            );
            SELECT last_insert_rowid();
            """;
        cmd.Parameters.AddWithValue("$u", uid);
        BindProjectParams(cmd, data, quote);
        var idObj = await cmd.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false);
        return Convert.ToInt64(idObj);
    }

    /// <summary>
    /// Rewrites a project's editable columns and recomputes utility from the stored expenses, which
    /// this method never changes. Example: quote 1000 with stored expenses 250 gives utility 750.
    /// </summary>
    public async Task UpdateProjectAsync(
        long projectId,
        ProjectWriteData data,
        CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        ValidateProject(data);
        await using var connection = _factory.OpenReadWrite();
        decimal expenses = 0m;
        await using (var sel = connection.CreateCommand())
        {
            sel.CommandText = "SELECT COALESCE(expenses_amount,0) FROM projects WHERE id = $id;";
            sel.Parameters.AddWithValue("$id", projectId);
            var v = await sel.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false);
            // A missing project gives null here and leaves expenses at 0; the UPDATE then matches
            // no row and the method throws below.
            if (v is not null and not DBNull)
            {
                expenses = Convert.ToDecimal(v);
            }
        }

        var quote = SnapshotIdentity.Round2(data.QuoteAmount);
        var utility = SnapshotIdentity.Round2(quote - expenses);
        await using var cmd = connection.CreateCommand();
        cmd.CommandText = """
            UPDATE projects SET
                name = $name,
                client = $client,
                responsible = $resp,
                quote_amount = $quote,
                utility_amount = $utility,
                currency = $cur,
                start_date = $start,
                end_date = $end,
                status = $st,
                priority = $pr,
                progress_percent = $prog,
                notes = $notes,
                updated_at = datetime('now')
            WHERE id = $id;
            """;
        // $utility and $id appear only in this statement, so they are bound here rather than in
        // BindProjectParams.
        BindProjectParams(cmd, data, quote);
        cmd.Parameters.AddWithValue("$utility", utility);
        cmd.Parameters.AddWithValue("$id", projectId);
        var n = await cmd.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
        if (n == 0)
        {
            throw new InvalidOperationException("No se pudo actualizar el proyecto.");
        }
    }

    /// <summary>
    /// Deletes by id and throws when no project has that id.
    /// </summary>
    public async Task DeleteProjectAsync(long projectId, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        await using var connection = _factory.OpenReadWrite();
        await using var cmd = connection.CreateCommand();
        cmd.CommandText = "DELETE FROM projects WHERE id = $id;";
        cmd.Parameters.AddWithValue("$id", projectId);
        var n = await cmd.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
        if (n == 0)
        {
            throw new InvalidOperationException("No se pudo eliminar el proyecto.");
        }
    }
}
