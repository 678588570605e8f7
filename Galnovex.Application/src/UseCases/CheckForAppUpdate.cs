/*
 * Asks the update API for the latest release of the current platform. It compares that release
 * against a baseline: the running version, or a newer feed version recorded as already applied. A
 * thrown API call becomes a failed check carrying the exception message. A null release, a release
 * not newer than the baseline, or a download whose file name already contains the running version
 * all report no update. Version ordering goes through SemanticVersionComparer, while the package
 * check is plain string matching on the file name.
 */
using Galnovex.Application.Abstractions;
using Galnovex.Application.Updates;

namespace Galnovex.Application.UseCases;

/// <summary>
/// Checks for a newer desktop build. Runs silently at startup and can be invoked manually.
/// Network failures return an error result with logical "no update".
/// </summary>
public sealed class CheckForAppUpdate
{
    private readonly IUpdateApiClient _api;
    private readonly IAppVersionProvider _version;
    private readonly IUpdatePlatformProvider _platform;
    private readonly IUpdateCheckStateStore _state;

    public CheckForAppUpdate(
        IUpdateApiClient api,
        IAppVersionProvider version,
        IUpdatePlatformProvider platform,
        IUpdateCheckStateStore state)
    {
        _api = api;
        _version = version;
        _platform = platform;
        _state = state;
    }

    public async Task<AppUpdateCheckResult> ExecuteAsync(CancellationToken cancellationToken = default)
    {
        string currentVersion = _version.CurrentVersion;

        AppUpdateRelease? release;
        try
        {
            release = await _api.GetLatestAsync(_platform.Platform, cancellationToken).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            return new AppUpdateCheckResult(
                CheckSucceeded: false,
                UpdateAvailable: false,
                CurrentVersion: currentVersion,
                Release: null,
                Message: "No se pudo comprobar actualizaciones: " + ex.Message);
        }

        if (release is null)
        {
            return new AppUpdateCheckResult(
                CheckSucceeded: true,
                UpdateAvailable: false,
                CurrentVersion: currentVersion,
                Release: null,
                Message: "Ya tienes la última versión publicada.");
        }

        // Baseline example: running 1.0.0 with an applied feed version 1.1.0 gives 1.1.0, so a
        // release 1.1.0 is not offered again.
        string baseline = MaxVersion(currentVersion, _state.AppliedFeedVersion);
        if (!SemanticVersionComparer.IsNewer(release.Version, baseline))
        {
            return new AppUpdateCheckResult(
                CheckSucceeded: true,
                UpdateAvailable: false,
                CurrentVersion: currentVersion,
                Release: release,
                Message: "Ya tienes la última versión (" + release.Version + ").");
        }

        // Servidor estancado en un semver anterior pero el paquete coincide con el build en ejecución.
        if (PackageMatchesInstalled(release.DownloadUrl, currentVersion))
        {
            // Reached when the release version is newer than the baseline but its package file
            // name already carries the running version.
            return new AppUpdateCheckResult(
                CheckSucceeded: true,
                UpdateAvailable: false,
                CurrentVersion: currentVersion,
                Release: release,
                Message: "Ya tienes instalado el paquete publicado (" + currentVersion + ").");
        }

        return new AppUpdateCheckResult(
            CheckSucceeded: true,
            UpdateAvailable: true,
            CurrentVersion: currentVersion,
            Release: release,
            Message: "Nueva actualización disponible: " + release.Version);
    }

    /// <summary>
    /// A blank right side yields left unchanged. Otherwise the newer of the two wins, and it is
    /// trimmed only when it is right.
    /// </summary>
    private static string MaxVersion(string left, string right)
    {
        if (string.IsNullOrWhiteSpace(right))
            return left;

        return SemanticVersionComparer.IsNewer(right, left) ? right.Trim() : left;
    }

    private static bool PackageMatchesInstalled(string downloadUrl, string currentVersion)
    {
        if (string.IsNullOrWhiteSpace(downloadUrl) || string.IsNullOrWhiteSpace(currentVersion))
            return false;

        string file;
        try
        {
            // A relative or malformed URL makes the Uri constructor throw, so the catch takes the
            // file name from the raw string instead.
            file = Path.GetFileName(new Uri(downloadUrl).LocalPath);
        }
        catch
        {
            file = Path.GetFileName(downloadUrl);
        }

        if (string.IsNullOrWhiteSpace(file))
            return false;

        string installed = currentVersion.Trim();
        if (ContainsVersion(file, installed))
            return true;

        // Nombres estilo 0.1.0-beta.5 vs paquete "beta5"
        string installedCompact = installed.Replace("-", "", StringComparison.Ordinal);
        // Hyphens are removed from both sides for a second try. Example: installed "0.1.0-beta5"
        // against "app-0.1.0beta5.exe" fails the direct search, but "0.1.0beta5" is found in
        // "app0.1.0beta5.exe".
        return ContainsVersion(file.Replace("-", "", StringComparison.Ordinal), installedCompact);
    }

    /// <summary>
    /// True when version occurs in text and is not continued by more version digits.
    /// </summary>
    private static bool ContainsVersion(string text, string version)
    {
        // A match is rejected when the next character is a digit, or a dot followed by a digit.
        // Searching "1.2" in "app-1.2.3.zip" ends before ".3" and is rejected, while "1.2.3" ends
        // before ".z" and is accepted.
        int index = text.IndexOf(version, StringComparison.OrdinalIgnoreCase);
        while (index >= 0)
        {
            int end = index + version.Length;
            bool continues = end < text.Length && (char.IsDigit(text[end])
                || (text[end] == '.' && end + 1 < text.Length && char.IsDigit(text[end + 1])));
            if (!continues)
                return true;
            // Restarting the search at index + 1 lets later or overlapping occurrences be tried
            // before returning false.
            index = text.IndexOf(version, index + 1, StringComparison.OrdinalIgnoreCase);
        }
        return false;
    }
}
