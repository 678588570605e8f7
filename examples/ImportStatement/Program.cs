using System.Globalization;
using Galnovex.Application.Abstractions;
using Galnovex.Application.ReadModels;
using Galnovex.Application.UseCases;
using Galnovex.Infrastructure.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;

// Reads a bank statement (.pdf or .xlsx) with the app's importer and prints the movements it found;
// with --save it stores them for the user signed in to the app.
// Usage: ImportStatement FILE [--data FOLDER] [--save]
string? file = null;
string? dataFolder = null;
var save = false;
for (var i = 0; i < args.Length; i++)
{
    if (args[i] == "--save")
    {
        save = true;
    }
    else if (args[i] == "--data" && i + 1 < args.Length)
    {
        dataFolder = args[++i];
    }
    else if (file is null && !args[i].StartsWith("--", StringComparison.Ordinal))
    {
        file = args[i];
    }
    else
    {
        return Usage($"unexpected argument: {args[i]}");
    }
}

if (file is null)
{
    return Usage("no statement file given");
}

if (!File.Exists(file))
{
    return Usage($"no such file: {file}");
}

if (dataFolder is not null)
{
    // The host's data folder is the phone's storage: the app's database and its session live under
    // HOME and the XDG folders the host points into it (README, "Start the app").
    var home = Path.Combine(Path.GetFullPath(dataFolder), "home");
    var dataHome = Path.Combine(home, ".local", "share");
    if (!Directory.Exists(dataHome))
    {
        return Fail($"no app data in {dataFolder}: start the app on that folder first");
    }

    Environment.SetEnvironmentVariable("HOME", home);
    Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataHome);
    Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(home, ".config"));
    Environment.SetEnvironmentVariable("XDG_CACHE_HOME", Path.Combine(home, ".cache"));
}

// The services as the phone app registers them; GALNOVEX365_SQLITE, when set to an existing file,
// picks the database instead of the data folder.
await using var services = new ServiceCollection().AddGalnovexMobileInfrastructure().BuildServiceProvider();

MovementImportPreview preview;
await using (var stream = File.OpenRead(file))
{
    preview = await services.GetRequiredService<ParseMovementImport>().ExecuteAsync(file, stream);
}

if (!preview.Ok)
{
    return Fail($"no movements read from {preview.SourceFileName}: {preview.Message}");
}

foreach (var row in preview.Rows)
{
    var kind = row.Kind switch
    {
        MovementImportKind.Income => "income",
        MovementImportKind.Expense => "expense",
        _ => "unknown",
    };
    var amount = row.Amount?.ToString("0.00", CultureInfo.InvariantCulture) ?? "?";
    var note = row.IsDuplicate ? "  (duplicate, left out)" : row.IsValid ? "" : $"  ({row.ParseWarning})";
    var date = row.Date?.ToString("yyyy-MM-dd") ?? "?";
    Console.WriteLine($"{row.Index,3}. {date,-10}  {row.Description}  {amount} {row.Currency}  {kind}{note}");
}

Console.WriteLine($"{preview.Rows.Count} row(s), {preview.ValidCount} to store.");
if (!save)
{
    return 0;
}

// The signed-in user is the session the app remembers (ResolveAuthLaunch): restored from the app's
// data, and only while that user still exists. The ledger user id then answers that user.
var paths = services.GetRequiredService<IAppDataPaths>();
if (!paths.DatabaseExists)
{
    return Fail($"no app database at {paths.DatabasePath}: start the app on that folder first");
}

var session = services.GetRequiredService<IAuthSession>();
if (!await session.TryRestoreAsync()
    || await services.GetRequiredService<IAuthStore>().FindByIdAsync(session.UserId!.Value) is null)
{
    return Fail($"no user is signed in to the app at {paths.RootDirectory}: sign in first, then save");
}

var userId = await services.GetRequiredService<ILedgerUserId>().ResolveAsync();

// Incomes go to the first open income source, the one the app's income form preselects.
var sources = await services.GetRequiredService<LoadModuleList>().ExecuteAsync("income-sources-open");
var source = sources.Rows.FirstOrDefault();
var result = await services.GetRequiredService<ConfirmMovementImport>()
    .ExecuteAsync(userId, preview.Rows, source?.Id);

var stored = result.InsertedIncomes + result.InsertedExpenses;
var sourceName = source is null ? "" : $" (source {source.Primary})";
Console.WriteLine($"Stored {stored} movement(s) for {session.Email}: {result.InsertedIncomes} income(s){sourceName}, "
    + $"{result.InsertedExpenses} expense(s); {result.Skipped} skipped.");
foreach (var error in result.Errors)
{
    Console.Error.WriteLine($"error: {error}");
}

return result.Errors.Count == 0 ? 0 : 1;

static int Usage(string problem)
{
    Console.Error.WriteLine($"{problem}\nusage: ImportStatement FILE.pdf|FILE.xlsx [--data FOLDER] [--save]");
    return 2;
}

static int Fail(string problem)
{
    Console.Error.WriteLine(problem);
    return 1;
}
