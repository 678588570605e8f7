/*
 * Fetches the latest release description for a platform from the update server and maps its JSON
 * into an AppUpdateRelease. The base address comes from the injected client or from UpdateConfig;
 * it is resolved at construction and again before each request if still missing. A 404, or a body
 * without a usable version, means no release and yields null; other HTTP failures are logged and
 * thrown. Optional fields are read leniently and fall back to defaults, with helpers for release
 * notes, dates and log truncation.
 */
using System.Net.Http.Json;
using System.Text.Json;
using Galnovex.Application.Abstractions;
using Microsoft.Extensions.Logging;

namespace Galnovex.Infrastructure.Updates;

public sealed class UpdateApiClient : IUpdateApiClient
{
    private readonly HttpClient _http;
    private readonly ILogger<UpdateApiClient> _logger;

    public UpdateApiClient(HttpClient http, ILogger<UpdateApiClient> logger)
    {
        _http = http;
        _logger = logger;
        // An injected client that already has a base address keeps it; otherwise configuration
        // supplies one. With none configured, GetLatestAsync throws and the check reports that it
        // could not run.
        if (_http.BaseAddress is null && UpdateConfig.TryResolveBaseUrl(out var baseUrl))
            _http.BaseAddress = new Uri(baseUrl);
        // Any request through this client is abandoned after 20 seconds.
        _http.Timeout = TimeSpan.FromSeconds(20);
    }

    public async Task<AppUpdateRelease?> GetLatestAsync(string platform, CancellationToken cancellationToken = default)
    {
        EnsureBaseAddress();
        var path = $"api/updates/latest?platform={Uri.EscapeDataString(platform)}";
        using var response = await _http.GetAsync(path, cancellationToken).ConfigureAwait(false);
        // A 404 means no release is published for this platform; it is not treated as an error.
        if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
            return null;

        if (!response.IsSuccessStatusCode)
        {
            // The server's explanation reaches only the log, cut to 240 characters. The thrown
            // exception carries just the status code.
            var body = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
            _logger.LogWarning("Update API returned {Status} for platform={Platform}: {Body}", (int)response.StatusCode, platform, Truncate(body, 240));
            throw new HttpRequestException($"Update API HTTP {(int)response.StatusCode}");
        }

        await using var stream = await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false);
        using var doc = await JsonDocument.ParseAsync(stream, cancellationToken: cancellationToken).ConfigureAwait(false);
        var root = doc.RootElement;
        // Without a non-blank version the response is unusable, so it is reported as no release.
        if (!root.TryGetProperty("version", out var versionEl))
            return null;

        var version = versionEl.GetString();
        if (string.IsNullOrWhiteSpace(version))
            return null;

        // A missing releaseNotes leaves a default element of kind Undefined, which ParseNotes
        // turns into an empty list.
        var notes = root.TryGetProperty("releaseNotes", out var notesEl) ? notesEl : default;
        var checksum = root.TryGetProperty("checksum", out var hashEl) && hashEl.ValueKind == JsonValueKind.String
            ? hashEl.GetString()
            : null;
        // "hash" is used only when "checksum" is absent, non-string or blank. If neither gives a
        // value, the checksum becomes an empty string.
        if (string.IsNullOrWhiteSpace(checksum) && root.TryGetProperty("hash", out var hashAltEl) && hashAltEl.ValueKind == JsonValueKind.String)
            checksum = hashAltEl.GetString();

        var productName = root.TryGetProperty("product", out var productEl) ? productEl.GetString() ?? "Galnovex365" : "Galnovex365";
        var normalizedVersion = version.Trim();
        var osPlatform = root.TryGetProperty("platform", out var osEl) ? osEl.GetString() ?? platform : platform;
        var released = root.TryGetProperty("releaseDate", out var dateEl) ? ParseDate(dateEl.GetString()) : null;
        // Only a JSON true counts as mandatory. The string "true", false, null or a missing
        // property all mean not mandatory.
        var mandatory = root.TryGetProperty("mandatory", out var mandEl) && mandEl.ValueKind == JsonValueKind.True;
        var downloadUrl = root.TryGetProperty("downloadUrl", out var dlEl) ? dlEl.GetString() ?? "" : "";

        return new AppUpdateRelease(
            ProductName: productName,
            Version: normalizedVersion,
            Platform: osPlatform,
            ReleaseDate: released,
            Mandatory: mandatory,
            DownloadUrl: downloadUrl,
            ReleaseNotes: ParseNotes(notes),
            ChecksumHex: checksum ?? "");
    }

    private static IReadOnlyList<string> ParseNotes(JsonElement notes)
    {
        // Accepts either an array of lines or one newline-separated string. Any other JSON kind
        // gives no notes.
        if (notes.ValueKind == JsonValueKind.Undefined || notes.ValueKind == JsonValueKind.Null)
            return Array.Empty<string>();
        if (notes.ValueKind == JsonValueKind.Array)
        {
            // Null and blank array entries are dropped.
            return notes.EnumerateArray()
                .Select(e => e.GetString())
                .Where(s => !string.IsNullOrWhiteSpace(s))
                .Select(s => s!)
                .ToArray();
        }

        if (notes.ValueKind == JsonValueKind.String)
        {
            var text = notes.GetString();
            if (string.IsNullOrWhiteSpace(text))
                return Array.Empty<string>();
            // TrimEntries also strips the carriage return of CRLF text, and empty lines are
            // removed: "Fix A\r\n\r\nFix B" gives ["Fix A", "Fix B"].
            return text.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        }

        return Array.Empty<string>();
    }

    private static DateTimeOffset? ParseDate(string? raw)
    {
        if (string.IsNullOrWhiteSpace(raw))
            return null;
        // An unparseable date becomes null instead of failing the whole release. Parsing uses the
        // current culture.
        return DateTimeOffset.TryParse(raw, out var parsed) ? parsed : null;
    }

    private static string Truncate(string text, int max)
        => text.Length <= max ? text : text[..max] + "…";

    private void EnsureBaseAddress()
    {
        if (_http.BaseAddress is not null)
            return;
        // Resolution runs again on every call while no address is set, so an environment variable
        // set later is picked up. When nothing is configured, ResolveBaseUrl throws
        // InvalidOperationException.
        _http.BaseAddress = new Uri(UpdateConfig.ResolveBaseUrl());
    }
}
