using Galnovex.Application.UseCases;
using Galnovex.Host;
using System.Reflection;
using Galnovex.Mobile;
using Galnovex.Mobile.Infrastructure;
using Galnovex.Tests.Host;
using Microsoft.Extensions.DependencyInjection;

namespace Galnovex.Tests.Screens;

/// <summary>
/// Starts the phone app as the host does, on a fresh data folder, with one registered user signed in;
/// screen tests then touch the pages and view models that <see cref="MauiProgram"/> wires. Use it from
/// classes in <see cref="AppStartCollection"/>: the app's services and the user are process-wide.
/// </summary>
public sealed class ScreenHost : IDisposable
{
    private static readonly string[] Variables = ["HOME", "XDG_DATA_HOME", "XDG_CONFIG_HOME", "XDG_CACHE_HOME", "GALNOVEX365_SQLITE"];
    private readonly Dictionary<string, string?> _saved = Variables.ToDictionary(v => v, Environment.GetEnvironmentVariable);

    public ScreenHost(bool signedIn = true)
    {
        Environment.SetEnvironmentVariable("GALNOVEX365_SQLITE", null);
        DataFolder = Path.Combine(Path.GetTempPath(), "galnovex-screen-" + Guid.NewGuid().ToString("N"));
        // The app runs its start-up bootstrap once per process; a new app on a new folder needs its own.
        typeof(MobileBootstrapRunner).GetField("_running", BindingFlags.NonPublic | BindingFlags.Static)!.SetValue(null, null);
        App = AppHost.Start(DataFolder, MauiProgram.CreateMauiApp, typeof(MauiProgram).Assembly, Output);
        Idle();
        // A slow machine may still be making the database: wait for the app's own bootstrap.
        Run(() => MobileBootstrapRunner.EnsureAsync(MauiProgram.Services!));
        if (!signedIn)
            return;
        var (ok, error, id) = Run(() => Get<RegisterUser>().ExecuteAsync("Ana Prueba", "ana@example.com", "secreta123", "secreta123"));
        Assert.True(ok, error);
        UserId = id;
    }

    public AppHost App { get; }

    public string DataFolder { get; }

    public long UserId { get; }

    /// <summary>What the host printed: pages, alerts.</summary>
    public StringWriter Output { get; } = new();

    public T Get<T>() where T : notnull => MauiProgram.Services!.GetRequiredService<T>();

    /// <summary>Runs an async step on the UI thread, as a tap would, and waits for it.</summary>
    public T Run<T>(Func<Task<T>> step) => App.Ui.Invoke(step).GetAwaiter().GetResult();

    public void Run(Func<Task> step) => App.Ui.Invoke(step).GetAwaiter().GetResult();

    public void Idle() => App.Ui.WaitIdle(TimeSpan.FromMilliseconds(300), TimeSpan.FromSeconds(15));

    public void Dispose()
    {
        foreach (var (variable, value) in _saved)
            Environment.SetEnvironmentVariable(variable, value);
        try { Directory.Delete(DataFolder, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
    }
}
