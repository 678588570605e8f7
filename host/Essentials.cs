/*
 * Replaces the MAUI Essentials the app calls with host-side implementations, each handed to the
 * Essentials type's own static setter by reflection, so Install has to run before the app first
 * uses them. Preferences live in one JSON file that is rewritten on every change. App data, cache
 * and package files map onto folders. The launcher and browser only print their target, the file
 * picker asks through Dialogs, the clipboard is kept in memory, and the display is fixed.
 */
using System.Globalization;
using System.Reflection;
using System.Text.Json;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;

namespace Galnovex.Host;

/// <summary>
/// File-backed stand-ins for the MAUI Essentials the app calls, installed through Essentials' own
/// (internal) <c>SetDefault</c>/<c>SetCurrent</c> hooks, as a phone platform would.
/// </summary>
public static class HostEssentials
{
    public static void Install(string dataFolder, Assembly app, Dialogs dialogs, TextWriter output)
    {
        Set(typeof(Preferences), "SetDefault", new FilePreferences(Path.Combine(dataFolder, "preferences.json")));
        Set(typeof(FileSystem), "SetCurrent", new HostFileSystem(dataFolder, AppContext.BaseDirectory));
        Set(typeof(AppInfo), "SetCurrent", new HostAppInfo(app));
        // Launcher and Browser each get their own HostLauncher; these only print, so they share no
        // state.
        Set(typeof(Launcher), "SetDefault", new HostLauncher(output));
        Set(typeof(Browser), "SetDefault", new HostLauncher(output));
        Set(typeof(Clipboard), "SetDefault", new HostClipboard());
        Set(typeof(DeviceDisplay), "SetCurrent", new HostDisplay());
        Set(typeof(FilePicker), "SetDefault", new HostFilePicker(dialogs, output));
    }

    /// <summary>
    /// The setter is looked up by name across public and non-public static methods and invoked with
    /// no target; if it is not found, the call throws.
    /// </summary>
    private static void Set(Type essential, string setter, object implementation) =>
        essential.GetMethod(setter, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)!
            .Invoke(null, [implementation]);
}

/// <summary>Preferences kept in one JSON file: shared name → key → value as invariant text.</summary>
public sealed class FilePreferences(string path) : IPreferences
{
    /// <summary>
    /// Read once at construction: no file gives an empty map, and a file holding JSON null is also
    /// treated as empty.
    /// </summary>
    private readonly Dictionary<string, Dictionary<string, string>> _all = File.Exists(path)
        ? JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, string>>>(File.ReadAllText(path)) ?? []
        : [];

    public bool ContainsKey(string key, string? sharedName = null)
    {
        // The lock on _all keeps reads consistent with Change, which edits and rewrites under the
        // same lock.
        lock (_all)
        {
            return Values(sharedName).ContainsKey(key);
        }
    }

    public void Remove(string key, string? sharedName = null) => Change(sharedName, values => values.Remove(key));

    /// <summary>
    /// Clears only the group for this shared name; other groups and the empty group itself remain.
    /// </summary>
    public void Clear(string? sharedName = null) => Change(sharedName, values => values.Clear());

    public void Set<T>(string key, T value, string? sharedName = null) => Change(sharedName, values =>
    {
        // A null value removes the key, so a later Get returns the caller's default.
        if (value is null)
        {
            values.Remove(key);
            return;
        }

        // DateTime is stored through ToBinary so its Kind survives, and DateTimeOffset as
        // round-trip "O" text so its offset survives; other formattable values use invariant
        // culture, so 1.5 is written "1.5", never "1,5".
        values[key] = value switch
        {
            DateTime d => d.ToBinary().ToString(CultureInfo.InvariantCulture),
            DateTimeOffset d => d.ToString("O", CultureInfo.InvariantCulture),
            IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
            _ => value.ToString()!,
        };
    });

    public T Get<T>(string key, T defaultValue, string? sharedName = null)
    {
        string? text;
        lock (_all)
        {
            if (!Values(sharedName).TryGetValue(key, out text))
            {
                return defaultValue;
            }
        }

        try
        {
            // Get<int?> converts to int; the boxed result then casts to int?.
            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            // Convert.ChangeType covers string, bool and the numeric types, for example "1.5" read
            // as double gives 1.5.
            object value = type == typeof(DateTime) ? DateTime.FromBinary(long.Parse(text, CultureInfo.InvariantCulture))
                : type == typeof(DateTimeOffset) ? DateTimeOffset.Parse(text, CultureInfo.InvariantCulture)
                : Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
            return (T)value;
        }
        catch (FormatException)
        {
            return defaultValue;
        }
    }

    /// <summary>
    /// A null shared name means the "" group; any access, even a read, creates the group in memory,
    /// and the next Change writes it to the file.
    /// </summary>
    private Dictionary<string, string> Values(string? sharedName)
    {
        if (!_all.TryGetValue(sharedName ?? "", out var values))
        {
            _all[sharedName ?? ""] = values = [];
        }

        return values;
    }

    private void Change(string? sharedName, Action<Dictionary<string, string>> change)
    {
        lock (_all)
        {
            change(Values(sharedName));
            // The whole map is serialized while the lock is held, so concurrent changes reach the
            // file in order.
            File.WriteAllText(path, JsonSerializer.Serialize(_all, new JsonSerializerOptions { WriteIndented = true }));
        }
    }
}

/// <summary>App data and cache under the data folder; package files read from the app's output folder.</summary>
public sealed class HostFileSystem : IFileSystem
{
    private readonly string _packageFolder;

    public HostFileSystem(string dataFolder, string packageFolder)
    {
        // Both folders are created up front; CreateDirectory does nothing when they already exist.
        AppDataDirectory = Directory.CreateDirectory(Path.Combine(dataFolder, "app-data")).FullName;
        CacheDirectory = Directory.CreateDirectory(Path.Combine(dataFolder, "cache")).FullName;
        _packageFolder = packageFolder;
    }

    public string CacheDirectory { get; }

    public string AppDataDirectory { get; }

    // Completed synchronously: the app waits on these with GetAwaiter().GetResult() on the UI thread.
    public Task<Stream> OpenAppPackageFileAsync(string filename) =>
        Task.FromResult<Stream>(File.OpenRead(PackagePath(filename)));

    public Task<bool> AppPackageFileExistsAsync(string filename) => Task.FromResult(File.Exists(PackagePath(filename)));

    /// <summary>
    /// Backslashes become forward slashes, so a name written with them resolves under the package
    /// folder on any host.
    /// </summary>
    private string PackagePath(string filename) => Path.Combine(_packageFolder, filename.Replace('\\', '/'));
}

/// <summary>Name and version read from the app's assembly.</summary>
public sealed class HostAppInfo(Assembly app) : IAppInfo
{
    public string PackageName => app.GetName().Name ?? "app";

    public string Name => PackageName;

    public Version Version => app.GetName().Version ?? new Version(0, 0);

    public string VersionString => Version.ToString(3);

    public string BuildString => Version.Revision.ToString(CultureInfo.InvariantCulture);

    public AppTheme RequestedTheme => AppTheme.Light;

    public AppPackagingModel PackagingModel => AppPackagingModel.Unpackaged;

    public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;

    public void ShowSettingsUI()
    {
    }
}

/// <summary>Opening a link or file: the host prints what the phone would open.</summary>
public sealed class HostLauncher(TextWriter output) : ILauncher, IBrowser
{
    /// <summary>
    /// Every target counts as openable, and every open below reports success.
    /// </summary>
    public Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(true);

    public Task<bool> OpenAsync(Uri uri) => Open(uri.ToString());

    /// <summary>
    /// A request without a file prints an empty target.
    /// </summary>
    public Task<bool> OpenAsync(OpenFileRequest request) => Open(request.File?.FullPath ?? "");

    public Task<bool> TryOpenAsync(Uri uri) => Open(uri.ToString());

    public Task<bool> OpenAsync(Uri uri, BrowserLaunchOptions options) => Open(uri.ToString());

    private Task<bool> Open(string target)
    {
        output.WriteLine($"-- opens {target}");
        return Task.FromResult(true);
    }
}

/// <summary>
/// Picking a file: the host asks for its path as a dialog. No answer cancels; so does a path that
/// does not exist, which is reported.
/// </summary>
public sealed class HostFilePicker(Dialogs dialogs, TextWriter output) : IFilePicker
{
    public async Task<FileResult?> PickAsync(PickOptions? options = null)
    {
        // PickFile yields null for an empty answer, which cancels.
        var path = await dialogs.PickFile(options?.PickerTitle).ConfigureAwait(false);
        if (path is not null && !File.Exists(path))
        {
            output.WriteLine($"-- no file {path}");
            path = null;
        }

        // A relative answer is made absolute before it reaches the app.
        return path is null ? null : new FileResult(Path.GetFullPath(path));
    }

    /// <summary>
    /// At most one file is returned; a cancel gives an empty sequence.
    /// </summary>
    public async Task<IEnumerable<FileResult?>> PickMultipleAsync(PickOptions? options = null) =>
        await PickAsync(options).ConfigureAwait(false) is { } file ? [file] : [];
}

/// <summary>A clipboard in memory.</summary>
public sealed class HostClipboard : IClipboard
{
    private string? _text;

    public event EventHandler<EventArgs>? ClipboardContentChanged;

    /// <summary>
    /// False for an empty string as well as null.
    /// </summary>
    public bool HasText => !string.IsNullOrEmpty(_text);

    public Task SetTextAsync(string? text)
    {
        _text = text;
        // Raised on every set, even when the text has not changed.
        ClipboardContentChanged?.Invoke(this, EventArgs.Empty);
        return Task.CompletedTask;
    }

    public Task<string?> GetTextAsync() => Task.FromResult(_text);
}

/// <summary>A phone-sized portrait display.</summary>
public sealed class HostDisplay : IDeviceDisplay
{
    public event EventHandler<DisplayInfoChangedEventArgs>? MainDisplayInfoChanged
    {
        // The display never changes, so handlers are accepted and dropped.
        add { }
        remove { }
    }

    public bool KeepScreenOn { get; set; }

    /// <summary>
    /// 1080 × 2340 pixels at density 2.625 is about 411 × 891 device-independent units, refreshing
    /// at 60 Hz.
    /// </summary>
    public DisplayInfo MainDisplayInfo { get; } =
        new(1080, 2340, 2.625, DisplayOrientation.Portrait, DisplayRotation.Rotation0, 60);
}
