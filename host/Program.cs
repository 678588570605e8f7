using System.Collections.Concurrent;
using Galnovex.Host;
using Galnovex.Mobile;

// Starts the phone app on a console: prints its screen, reads inputs from stdin until it closes.
var dataFolder = args.FirstOrDefault()
    ?? Environment.GetEnvironmentVariable("GALNOVEX365_HOST_DATA")
    ?? Path.Combine(Path.GetTempPath(), "galnovex-host");
var output = TextWriter.Synchronized(Console.Out);
output.WriteLine($"-- data folder: {Path.GetFullPath(dataFolder)}");

var host = AppHost.Start(dataFolder, MauiProgram.CreateMauiApp, typeof(MauiProgram).Assembly, output);
var quiet = TimeSpan.FromMilliseconds(300);
var patience = TimeSpan.FromSeconds(15);
host.Ui.WaitIdle(quiet, patience);
host.Ui.Invoke(host.Screen.PrintIfPageChanged);

// Lines are read on their own thread, so page changes are printed while no input comes.
var lines = new BlockingCollection<string>();
new Thread(() =>
{
    while (Console.ReadLine() is { } line)
    {
        lines.Add(line);
    }

    lines.CompleteAdding();
}) { IsBackground = true }.Start();

while (!lines.IsCompleted)
{
    if (!lines.TryTake(out var line, 100))
    {
        if (host.Ui.IsIdleFor(quiet))
        {
            host.Ui.Invoke(host.Screen.PrintIfPageChanged);
        }

        continue;
    }

    // Piped input comes faster than the app: each line waits until the app has settled.
    host.Ui.WaitIdle(quiet, patience);
    host.Ui.Invoke(host.Screen.PrintIfPageChanged);
    if (Console.IsInputRedirected)
    {
        output.WriteLine($"> {line}");
    }

    var error = host.Ui.Invoke(() => host.Screen.Execute(line));
    if (error is not null)
    {
        output.WriteLine($"-- {error}");
        continue;
    }

    host.Ui.WaitIdle(quiet, patience);
    if (!host.Dialogs.IsOpen)
    {
        host.Ui.Invoke(host.Screen.Print);
    }
}
