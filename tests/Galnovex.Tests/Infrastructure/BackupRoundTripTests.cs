/*
 * Drives the backups store end to end on an InfraHost: archives are made from live data, inspected
 * for validity and table counts, and restored over later changes. Tampered builds altered copies
 * of an archive, so the store can be given a manifest that claims a newer version or a database
 * with an older schema. The restore tests compare host.Movements before and after a restore to see
 * which incomes survived.
 */
using System.IO.Compression;
using Galnovex.Application.Abstractions;
using Galnovex.Application.ReadModels;
using Galnovex.Domain.Finance;
using Microsoft.Data.Sqlite;

namespace Galnovex.Tests.Infrastructure;

[Collection(ProcessEnvironment.Name)]
public sealed class BackupRoundTripTests
{
    private static Task AddIncomeAsync(InfraHost host, long user, long source, string name) =>
        host.Get<IFinancialEngine>().RegisterIncomeAsync(user,
            new IncomeWriteData(1000m, name, new DateOnly(2024, 3, 1), source, "COP", false, null, null, null));

    /// <summary>Copies the archive and rewrites one entry of the copy.</summary>
    private static string Tampered(string archive, string name, string entry, Action<string> edit)
    {
        // The copy is placed one level above the archive's folder, under the given name, and the
        // original archive is left untouched.
        var copy = Path.Combine(Path.GetDirectoryName(archive)!, "..", name);
        File.Copy(archive, copy);
        using var zip = ZipFile.Open(copy, ZipArchiveMode.Update);
        var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        // The entry is extracted to a unique temporary file because the edit callback works on a
        // path. The entry is then deleted and re-added from that file, so its content is replaced
        // by recreating it rather than by editing it in place.
        zip.GetEntry(entry)!.ExtractToFile(file);
        edit(file);
        zip.GetEntry(entry)!.Delete();
        zip.CreateEntryFromFile(file, entry);
        File.Delete(file);
        return copy;
    }

    [Fact]
    public async Task Backup_is_created_inspected_and_restored_over_later_changes()
    {
        using var host = new InfraHost();
        var (user, source) = await host.SignUpAsync();
        await AddIncomeAsync(host, user, source, "Antes del respaldo");
        var store = host.Get<IBackupsStore>();

        var archive = await store.CreateLocalBackupAsync(user);
        var inspection = await store.InspectArchiveByIdAsync(archive!.Id);
        // If any of the three checks fails, the inspection's message is shown as the failure text.
        Assert.True(inspection.Valid && inspection.IntegrityOk && inspection.PayloadHashVerified, inspection.Message);
        // Exactly one income existed when the archive was made, so the archived incomes table
        // holds one row.
        Assert.Equal(1, inspection.TableCounts.Single(t => t.TableName == "incomes").RowCount);

        await AddIncomeAsync(host, user, source, "Despues del respaldo");
        // This income was written after the backup, so a successful restore has to drop it.
        var report = await store.RestoreArchiveAsync(archive.Id);

        Assert.True(report.Success, report.Message);
        Assert.Equal(["income|2024-03-01|Antes del respaldo|1000|COP"], host.Movements(user));
        // Restore saves a safety backup of the replaced data to disk and reports its path.
        Assert.True(File.Exists(report.SafetyBackupPath));
    }

    [Fact]
    public async Task Backup_with_version_history_replaces_a_damaged_main_archive()
    {
        using var host = new InfraHost();
        var (user, source) = await host.SignUpAsync();
        await AddIncomeAsync(host, user, source, "En el respaldo");
        var store = host.Get<IBackupsStore>();
        var archive = (await store.CreateLocalBackupAsync(user))!.Path;
        // The local settings point at the archive's own folder with version history on, and then
        // the main archive is overwritten with text that is not a zip. The next backup must still
        // produce an archive that inspects as valid.
        await store.SaveLocalSettingsAsync(new BackupsLocalSettings { Directory = Path.GetDirectoryName(archive)!, VersionHistoryEnabled = true });
        File.WriteAllText(archive, "no es un zip");

        var fresh = await store.CreateLocalBackupAsync(user);

        Assert.True((await store.InspectArchiveByIdAsync(fresh!.Id)).Valid);
    }

    [Fact]
    public async Task Connecting_a_local_folder_makes_it_the_active_provider()
    {
        using var host = new InfraHost();
        var (user, _) = await host.SignUpAsync();
        var store = host.Get<IBackupsStore>();
        await store.ConnectLocalFolderAsync(Directory.CreateDirectory(Path.Combine(host.Root, "carpeta")).FullName, user);

        var hero = (await store.LoadAsync(user)).HeroStatus;

        Assert.Equal(("Almacenamiento local", true), (hero.Title, hero.HasActiveProvider));
        Assert.Contains("carpeta", hero.Lead);
    }

    [Fact]
    public async Task Restore_refuses_a_newer_archive_and_upgrades_an_older_schema()
    {
        using var host = new InfraHost();
        var (user, source) = await host.SignUpAsync();
        await AddIncomeAsync(host, user, source, "En el respaldo");
        var store = host.Get<IBackupsStore>();
        var archive = (await store.CreateLocalBackupAsync(user))!.Path;
        await AddIncomeAsync(host, user, source, "Solo en vivo");
        var live = host.Movements(user);

        var newer = Tampered(archive, "newer.p365", "manifest.json",
            f => File.WriteAllText(f, File.ReadAllText(f).Replace("\"2.0.0\"", "\"9.1.0\"")));
        var refused = await store.InspectArchiveAsync(newer);
        Assert.Equal((false, "newer"), (refused.Valid, refused.Compatibility));
        await Assert.ThrowsAsync<InvalidOperationException>(() => store.RestoreFromPathAsync(newer));
        // The refused restore left the live ledger unchanged, including the income added after the
        // backup.
        Assert.Equal(live, host.Movements(user));

        var older = Tampered(archive, "older.p365", "database.sqlite", f =>
        {
            // Pooling is off so that disposing the connection closes the file, which lets Tampered
            // re-add it to the zip and delete it.
            using var c = new SqliteConnection($"Data Source={f};Pooling=False");
            c.Open();
            using var cmd = c.CreateCommand();
            // Dropping a table and a column makes the archived database look like an older schema.
            // Restore is expected to list the migrations that bring back both.
            cmd.CommandText = "DROP TABLE currency_settings; ALTER TABLE incomes DROP COLUMN removed_at;";
            cmd.ExecuteNonQuery();
        });
        var report = await store.RestoreFromPathAsync(older);

        Assert.Contains("CREATE TABLE currency_settings", report.MigrationsApplied);
        Assert.Contains(report.MigrationsApplied, m => m.Contains("removed_at"));
        // After the upgrade, only the income that was in the archive remains.
        Assert.Equal(["income|2024-03-01|En el respaldo|1000|COP"], host.Movements(user));
    }
}
