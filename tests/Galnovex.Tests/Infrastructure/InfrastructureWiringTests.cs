/*
 * Builds a disposable install of the mobile infrastructure in a temp folder for tests that need
 * real services and a real SQLite file. InfraHost saves every environment variable it changes and
 * puts them back when construction fails or when it is disposed. It also exposes helpers to sign
 * up a user and to read the user's movements straight from the database. ProcessEnvironment names
 * the non-parallel collection that every such test joins. The wiring test resolves each registered
 * service in its own scope and collects the failures.
 */
using Galnovex.Application.Abstractions;
using Galnovex.Application.UseCases;
using Galnovex.Domain.Finance;
using Galnovex.Infrastructure.DependencyInjection;
using Galnovex.Infrastructure.Persistence;
using Galnovex.Sync;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;

namespace Galnovex.Tests.Infrastructure;

/// <summary>Tests that set process environment variables; they run alone, one after another.</summary>
[CollectionDefinition(Name, DisableParallelization = true)]
public sealed class ProcessEnvironment
{
    /// <summary>
    /// Shared by the Collection attributes, so every test that changes environment variables runs
    /// one at a time.
    /// </summary>
    public const string Name = "process environment";
}

/// <summary>
/// A fresh install (MobileAppDataPaths.EnsureDatabaseFile) in a temp folder, wired as MauiProgram does:
/// AddGalnovexMobileInfrastructure (reaching it through GALNOVEX365_SQLITE), fakes of the two Mobile-only
/// services, AddGalnovexSync. Local app data (logs) points into the folder.
/// </summary>
internal sealed class InfraHost : IDisposable
{
    /// <summary>
    /// Keeps the value a variable had before the host first touched it.
    /// </summary>
    private readonly Dictionary<string, string?> _savedEnv = new();

    public InfraHost(IDictionary<string, string>? env = null)
    {
        Root = Path.Combine(Path.GetTempPath(), "galnovex-t6-" + Guid.NewGuid().ToString("N"));
        // GetFolderPath answers "" for a folder that does not exist yet.
        SetEnv("XDG_DATA_HOME", Directory.CreateDirectory(Path.Combine(Root, "local")).FullName);
        // Clears any inherited database path while the fresh install is created. It is pointed at
        // the new file only after EnsureDatabaseFile has run.
        SetEnv("GALNOVEX365_SQLITE", null);
        // Extra variables from the caller, such as the URL of a local stub server.
        foreach (var (k, v) in env ?? new Dictionary<string, string>())
            SetEnv(k, v);

        // A constructor that throws never reaches Dispose, so the variables are restored here
        // before rethrowing.
        try
        {
            var fresh = new MobileAppDataPaths(Path.Combine(Root, "app"));
            fresh.EnsureDatabaseFile();
            DatabasePath = fresh.DatabasePath;
            // The infrastructure registration finds the database through this variable.
            SetEnv("GALNOVEX365_SQLITE", DatabasePath);

            // The collection stays public so that tests can enumerate its descriptors.
            Collection = new ServiceCollection();
            Collection.AddGalnovexMobileInfrastructure();
            // Both platform interfaces use the same fake class, reporting version 1.0.0 on
            // android. Each registration gets its own singleton instance.
            Collection.AddSingleton<IAppVersionProvider, FakePlatform>();
            Collection.AddSingleton<IUpdatePlatformProvider, FakePlatform>();
            Collection.AddGalnovexSync();
            Services = Collection.BuildServiceProvider();
        }
        catch
        {
            RestoreEnv();
            throw;
        }
    }

    public string Root { get; }
    public string DatabasePath { get; }
    public IServiceCollection Collection { get; }
    public ServiceProvider Services { get; }

    public T Get<T>() where T : notnull => Services.GetRequiredService<T>();

    /// <summary>Registers a user with one income source; returns the user and the source.</summary>
    public async Task<(long User, long Source)> SignUpAsync()
    {
        // The password and its confirmation match. On failure, the use case's error becomes the
        // assertion message.
        var (ok, error, user) = await Get<RegisterUser>().ExecuteAsync("Laura Gomez", "laura@example.com", "secreto1", "secreto1");
        Assert.True(ok, error);
        var source = await Get<IFinancialEngine>().RegisterIncomeSourceAsync(user, new IncomeSourceWriteData("Salario", "", "#1E88E5", "work", true));
        return (user, source);
    }

    /// <summary>The user's incomes and expenses as "kind|date|description|amount|currency", sorted.</summary>
    public List<string> Movements(long user)
    {
        // Pooling=False keeps the connection from staying pooled after this read.
        using var c = new SqliteConnection($"Data Source={DatabasePath};Pooling=False");
        c.Open();
        using var cmd = c.CreateCommand();
        // SQLite's || builds one string per row. ORDER BY 1 sorts on the whole string, so rows
        // order by kind and then by date. The $u parameter is bound once and used in both halves.
        cmd.CommandText = """
            SELECT 'income|' || received_at || '|' || description || '|' || amount || '|' || currency FROM incomes WHERE user_id = $u
            UNION ALL
            SELECT 'expense|' || spent_at || '|' || description || '|' || amount || '|' || currency FROM expenses WHERE user_id = $u
            ORDER BY 1;
            """;
        cmd.Parameters.AddWithValue("$u", user);
        var rows = new List<string>();
        using var r = cmd.ExecuteReader();
        while (r.Read()) rows.Add(r.GetString(0));
        return rows;
    }

    private void SetEnv(string name, string? value)
    {
        // TryAdd keeps only the first saved value, so setting a variable twice still restores the
        // value from before the host.
        _savedEnv.TryAdd(name, Environment.GetEnvironmentVariable(name));
        Environment.SetEnvironmentVariable(name, value);
    }

    private void RestoreEnv()
    {
        foreach (var (k, v) in _savedEnv)
            Environment.SetEnvironmentVariable(k, v);
    }

    /// <summary>
    /// The session is cleared while the provider is still alive. Clearing the pools frees database
    /// handles before the root folder is deleted, and an IOException from that delete is ignored.
    /// </summary>
    public void Dispose()
    {
        // Signing in sets a process-wide session user; sign out so it does not leak into other tests.
        Get<IAuthSession>().ClearAsync().GetAwaiter().GetResult();
        Services.Dispose();
        SqliteConnection.ClearAllPools();
        RestoreEnv();
        try { Directory.Delete(Root, recursive: true); } catch (IOException) { }
    }

    private sealed class FakePlatform : IAppVersionProvider, IUpdatePlatformProvider
    {
        public string CurrentVersion => "1.0.0";
        public string Platform => "android";
    }
}

[Collection(ProcessEnvironment.Name)]
public sealed class InfrastructureWiringTests
{
    [Fact]
    public void Mobile_wiring_resolves_every_registered_service()
    {
        using var host = new InfraHost();
        var failures = new List<string>();
        // Each distinct service type is resolved in a fresh scope, so scoped services resolve and
        // are disposed afterwards.
        foreach (var type in host.Collection.Where(d => !d.ServiceType.IsGenericTypeDefinition && !d.IsKeyedService)
                     .Select(d => d.ServiceType).Distinct())
        {
            try
            {
                using var scope = host.Services.CreateScope();
                Assert.NotNull(scope.ServiceProvider.GetRequiredService(type));
            }
            catch (Exception ex)
            {
                // GetBaseException reports the innermost cause rather than an outer wrapping
                // exception.
                failures.Add($"{type.FullName}: {ex.GetBaseException().Message}");
            }
        }

        Assert.Empty(failures);
        // IAppDataPaths must report the same database file the host created.
        Assert.Equal(host.DatabasePath, host.Get<IAppDataPaths>().DatabasePath);
    }
}
