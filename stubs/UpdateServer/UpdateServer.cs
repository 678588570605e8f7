// Stand-in for the Galnovex365 update feed, written from the app's client 004 Updates/UpdateApiClient.cs:
// GET api/updates/latest?platform=X answers the newest release published for that platform as the JSON the
// client reads (version, product, platform, releaseDate, mandatory, downloadUrl, releaseNotes, checksum), or
// 404 when none is. The releases are the ones given at start (a JSON file, or arguments for a single one).
// The app reaches it through GALNOVEX365_UPDATES_URL.
using System.Globalization;
using System.Net;
using System.Text.Json;

namespace Galnovex.Stubs;

public sealed class UpdateServer : IDisposable
{
    /// <summary>A published release; Platform null means every platform.</summary>
    public sealed record Release(
        string Version,
        string DownloadUrl = "",
        bool Mandatory = false,
        string? Platform = null,
        IReadOnlyList<string>? ReleaseNotes = null,
        string? ReleaseDate = null,
        string? Checksum = null,
        string Product = "Galnovex365");

    private readonly LoopbackHost _host;
    private readonly IReadOnlyList<Release> _releases;

    public UpdateServer(params Release[] releases)
    {
        _releases = releases;
        _host = new LoopbackHost(HandleAsync);
    }

    /// <summary>
    /// <c>--releases file.json</c> (one release object or an array, members named as <see cref="Release"/>'s), or
    /// <c>--version V --download-url U [--mandatory] [--platform P] [--notes "a|b"]
    /// [--release-date D] [--checksum HEX]</c>.
    /// </summary>
    public static UpdateServer FromArgs(string[] args)
    {
        if (LoopbackHost.Option(args, "--releases") is { } file)
        {
            var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
            var text = File.ReadAllText(file);
            var list = text.TrimStart().StartsWith('[')
                ? JsonSerializer.Deserialize<Release[]>(text, options)!
                : [JsonSerializer.Deserialize<Release>(text, options)!];
            return new UpdateServer(list);
        }

        var version = LoopbackHost.Option(args, "--version")
            ?? throw new ArgumentException("Give --releases file.json or --version V --download-url U.");
        return new UpdateServer(new Release(
            version,
            LoopbackHost.Option(args, "--download-url") ?? "",
            args.Contains("--mandatory"),
            LoopbackHost.Option(args, "--platform"),
            LoopbackHost.Option(args, "--notes")?.Split('|', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries),
            LoopbackHost.Option(args, "--release-date"),
            LoopbackHost.Option(args, "--checksum")));
    }

    /// <summary>Starts on 127.0.0.1 (port 0 = a free one) and returns the base URL.</summary>
    public string Start(int port = 0) => _host.Start(port);

    public void Dispose() => _host.Dispose();

    public static void Main(string[] args)
    {
        using var server = FromArgs(args);
        LoopbackHost.RunStandalone(args, server.Start);
    }

    private async Task HandleAsync(HttpListenerContext ctx)
    {
        if (ctx.Request.HttpMethod != "GET" || !LoopbackHost.PathOf(ctx.Request).TrimEnd('/').EndsWith("/api/updates/latest", StringComparison.Ordinal))
        {
            await LoopbackHost.Json(ctx, 404, new { error = "not_found" });
            return;
        }

        var platform = LoopbackHost.Query(ctx.Request).GetValueOrDefault("platform")?.Trim();
        if (string.IsNullOrEmpty(platform))
        {
            await LoopbackHost.Json(ctx, 400, new { error = "platform_required" });
            return;
        }

        var latest = _releases
            .Where(r => r.Platform is null || string.Equals(r.Platform.Trim(), platform, StringComparison.OrdinalIgnoreCase))
            .OrderByDescending(r => VersionKey(r.Version))
            .FirstOrDefault();
        if (latest is null)
        {
            await LoopbackHost.Json(ctx, 404, new { error = "no_release", message = "No hay versiones publicadas para " + platform + "." });
            return;
        }

        await LoopbackHost.Json(ctx, 200, new
        {
            product = latest.Product,
            version = latest.Version,
            platform = latest.Platform ?? platform,
            releaseDate = latest.ReleaseDate,
            mandatory = latest.Mandatory,
            downloadUrl = latest.DownloadUrl,
            releaseNotes = latest.ReleaseNotes ?? [],
            checksum = latest.Checksum,
        });
    }

    /// <summary>Numeric parts of "v1.10.2-beta" as a sortable key (1, 10, 2); a missing part counts as 0.</summary>
    private static (int, int, int, int) VersionKey(string version)
    {
        var parts = version.Trim().TrimStart('v', 'V').Split('-', '+')[0].Split('.')
            .Select(p => int.TryParse(p, NumberStyles.None, CultureInfo.InvariantCulture, out var n) ? n : 0)
            .Concat([0, 0, 0, 0]).ToArray();
        return (parts[0], parts[1], parts[2], parts[3]);
    }
}
