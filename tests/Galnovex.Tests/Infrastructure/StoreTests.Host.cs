using System.Collections.Concurrent;
using Galnovex.Application.Abstractions;
using Galnovex.Application.Localization;
using Galnovex.Application.ReadModels;
using Galnovex.Application.UseCases;
using Galnovex.Domain.Finance;
using Galnovex.Infrastructure.DependencyInjection;
using Galnovex.Infrastructure.Persistence;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Galnovex.Tests.Infrastructure;

/// <summary>
/// Store tests set process environment variables and the SQLite session user (a static), so they
/// run alone, one after another.
/// </summary>
[CollectionDefinition(Name, DisableParallelization = true)]
public sealed class StoreTestsCollection
{
    public const string Name = "store tests (fresh install)";
}

/// <summary>
/// The app on an empty app-data folder of its own: the phone's Infrastructure DI (its
/// MobileAppDataPaths rooted in local app data, here XDG_DATA_HOME; GALNOVEX365_SQLITE unset), the
/// MobileBootstrapService steps and the first account (RegisterUser). Log entries carrying an
/// exception (the stores log the SQL errors they swallow) land in <see cref="Faults"/>.
/// </summary>
internal sealed class FreshInstall : IAsyncDisposable, ILoggerProvider
{
    public static readonly string[] ModuleIds =
    [
        "incomes", "income-sources", "expenses", "debts", "pasivos", "liabilities", "funds", "capital",
        "assignments", "asset-items", "assets", "goals", "projects", "projects-open", "income-sources-open",
        "habits", "categories", "diagnosis", "ceo", "reports", "settings", "help", "journal", "decisions",
        "asset-types", "payment-methods", "payment-methods-open", "financial-origins", "money-vaults-open",
        "suppliers", "suppliers-open", "financial-purposes",
    ];

    public static DateOnly Today => DateOnly.FromDateTime(DateTime.Today);

    private static readonly string[] EnvNames = ["XDG_DATA_HOME", "XDG_CONFIG_HOME", "GALNOVEX365_SQLITE"];
    private readonly Dictionary<string, string?> _savedEnv;
    private int _sources;

    private FreshInstall()
    {
        Root = Path.Combine(Path.GetTempPath(), "galnovex-t5-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Root);
        _savedEnv = EnvNames.ToDictionary(n => n, Environment.GetEnvironmentVariable);
        // .NET answers "" for a special folder that does not exist, so both are created first.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateDirectory(Path.Combine(Root, "local")).FullName);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateDirectory(Path.Combine(Root, "config")).FullName);
        Environment.SetEnvironmentVariable("GALNOVEX365_SQLITE", null);
        var services = new ServiceCollection().AddGalnovexMobileInfrastructure();
        services.AddLogging(b => b.AddProvider(this).SetMinimumLevel(LogLevel.Trace));
        Services = services.BuildServiceProvider();
    }

    public string Root { get; }
    public ServiceProvider Services { get; }
    public ConcurrentQueue<string> Faults { get; } = new();
    public long UserId { get; private set; }
    public IFinancialEngine Engine => Get<IFinancialEngine>();
    public IAppDataPaths Paths => Get<IAppDataPaths>();

    public T Get<T>() where T : notnull => Services.GetRequiredService<T>();

    /// <summary>Starts the app the way MobileBootstrapService does and registers the first account.</summary>
    public static async Task<FreshInstall> StartAsync(bool register = true)
    {
        var app = new FreshInstall();
        try
        {
            Assert.False(File.Exists(app.Paths.DatabasePath), app.Paths.DatabasePath + " exists");
            app.Paths.EnsureDatabaseFile();
            await app.Get<OfficialCatalogSeeder>().EnsureAsync();
            await app.Get<UiLocaleBootstrap>().InitializeAsync(1L);
            if (register)
            {
                var (ok, error, id) = await app.Get<RegisterUser>()
                    .ExecuteAsync("Ana Prueba", "ana@example.com", "secreta123", "secreta123");
                Assert.True(ok, error);
                app.UserId = id;
            }

            app.AssertNoFaults();
            return app;
        }
        catch
        {
            await app.DisposeAsync();
            throw;
        }
    }

    public void AssertNoFaults() => Assert.True(Faults.IsEmpty, string.Join("\n\n", Faults));

    /// <summary>Loads a module list through IModuleListStore; fails on the error shell or a logged exception.</summary>
    public async Task<ModuleListReadModel> ModuleAsync(string moduleId)
    {
        var model = await Get<IModuleListStore>().LoadAsync(moduleId);
        Assert.True(Faults.IsEmpty, $"module '{moduleId}':\n" + string.Join("\n\n", Faults));
        Assert.DoesNotContain("conecta database.sqlite", model.Subtitle);
        return model;
    }

    /// <summary>Registers an income of its own new source.</summary>
    public async Task<long> IncomeAsync(decimal amount)
    {
        var source = await Engine.RegisterIncomeSourceAsync(UserId,
            new IncomeSourceWriteData("Fuente " + ++_sources, "", "#22AA66", "briefcase", true));
        return await Engine.RegisterIncomeAsync(UserId, new IncomeWriteData(amount, "Nómina", Today, source, "COP", false));
    }

    public Task<long> FundAsync(string name, decimal percentage) =>
        Engine.RegisterCapitalFundAsync(UserId, new CapitalFundWriteData(
            name, "", "wallet", "#3366FF", "active", "high", percentage, null, null, 0, "", true));

    public async ValueTask DisposeAsync()
    {
        try { await Get<IAuthSession>().ClearAsync(); } catch (ObjectDisposedException) { }
        await Services.DisposeAsync();
        SqliteConnection.ClearAllPools();
        foreach (var (name, value) in _savedEnv)
            Environment.SetEnvironmentVariable(name, value);
        try { Directory.Delete(Root, recursive: true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
    }

    ILogger ILoggerProvider.CreateLogger(string categoryName) => new Sink(this, categoryName);

    void IDisposable.Dispose() { }

    private sealed class Sink(FreshInstall owner, string category) : ILogger
    {
        public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;
        public bool IsEnabled(LogLevel logLevel) => true;

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception,
            Func<TState, Exception?, string> formatter)
        {
            if (exception is not null || logLevel >= LogLevel.Error)
                owner.Faults.Enqueue($"[{logLevel}] {category}: {formatter(state, exception)}\n{exception}");
        }
    }
}
