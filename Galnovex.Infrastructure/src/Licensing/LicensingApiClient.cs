/*
 * Wraps a licensing HTTP API that validates license keys, activates and deactivates devices and
 * lists a license's devices. Each public call posts or gets JSON, then passes the response to
 * ReadEnvelopeAsync, which reduces the body to an ok flag, error code, message and optional data
 * element. The HTTP status code is not checked: only the body's ok field decides success. Calls
 * then map data into response objects with Str and Int, which turn missing or mistyped fields into
 * null or 0 instead of throwing.
 */
using System.Collections.Generic;
using System.Net.Http.Json;
using System.Text.Json;
using Galnovex.Application.Abstractions;
using Microsoft.Extensions.Logging;

namespace Galnovex.Infrastructure.Licensing;

public sealed class LicensingApiClient : ILicensingApiClient
{
    /// <summary>
    /// Case-insensitive matching is set on these options, but the methods below read responses with
    /// JsonDocument by exact property names, not through these options.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new() { PropertyNameCaseInsensitive = true };

    private readonly HttpClient _http;
    private readonly ILogger<LicensingApiClient> _logger;

    public LicensingApiClient(HttpClient http, ILogger<LicensingApiClient> httpLogger)
    {
        _http = http;
        _logger = httpLogger;
        // An address already configured on the injected client wins; ResolveBaseUrl is only
        // consulted when none is set.
        if (_http.BaseAddress is null)
            _http.BaseAddress = new Uri(ResolveBaseUrl());
        _http.Timeout = TimeSpan.FromSeconds(20);
    }

    public async Task<LicensingValidateResponse> ValidateAsync(string licenseKey, CancellationToken ct = default)
    {
        using var response = await _http.PostAsJsonAsync("api/license/validate", new { license_key = licenseKey }, ct).ConfigureAwait(false);
        var env = await ReadEnvelopeAsync(response, ct).ConfigureAwait(false);
        if (!env.Ok)
            return new LicensingValidateResponse { Ok = false, ErrorCode = env.Error, Message = env.Message };

        var data = env.Data;
        // A missing section leaves a default JsonElement whose ValueKind is Undefined, so Str and
        // Int below return null or 0 for its fields.
        var customer = data.HasValue && data.Value.TryGetProperty("customer", out var c) ? c : default;
        var license = data.HasValue && data.Value.TryGetProperty("license", out var l) ? l : default;
        var devices = data.HasValue && data.Value.TryGetProperty("devices", out var d) ? d : default;

        return new LicensingValidateResponse
        {
            Ok = true,
            Valid = data.HasValue && data.Value.TryGetProperty("valid", out var v) && v.GetBoolean(),
            CustomerFullName = Str(customer, "full_name"),
            CustomerEmail = Str(customer, "email"),
            LicenseStatus = Str(license, "status"),
            MaskedKey = Str(license, "masked_key"),
            DeviceLimit = Int(devices, "limit"),
            DevicesActive = Int(devices, "active"),
            DevicesRemaining = Int(devices, "remaining"),
        };
    }

    public async Task<LicensingActivateResponse> ActivateDeviceAsync(
        string licenseKey,
        string deviceId,
        string platform,
        string? displayName = null,
        int? replaceDeviceId = null,
        CancellationToken ct = default)
    {
        var body = new Dictionary<string, object?>
        {
            ["license_key"] = licenseKey,
            ["device_id"] = deviceId,
            ["platform"] = platform,
            ["display_name"] = displayName,
        };
        // Only positive ids are sent; null, 0 or negative values leave the key out of the body
        // entirely.
        if (replaceDeviceId is > 0)
            body["replace_device_id"] = replaceDeviceId.Value;

        using var response = await _http.PostAsJsonAsync("api/license/activate-device", body, ct).ConfigureAwait(false);
        var env = await ReadEnvelopeAsync(response, ct).ConfigureAwait(false);
        if (!env.Ok)
        {
            // On failure the server may return the license's current devices, for example when the
            // device limit is reached, so the caller can offer one to replace.
            var emptyList = Array.Empty<LicenseDeviceInfo>();
            if (env.Data.HasValue && env.Data.Value.TryGetProperty("devices", out var dataList)
                && dataList.ValueKind == JsonValueKind.Array)
            {
                emptyList = ParseDeviceArray(dataList).ToArray();
            }

            return new LicensingActivateResponse
            {
                Ok = false,
                ErrorCode = env.Error,
                Message = env.Message,
                DevicesAtLimit = emptyList,
            };
        }

        var data = env.Data;
        var device = data.HasValue && data.Value.TryGetProperty("device", out var dev) ? dev : default;
        // On success "devices" is read as an object with limit and active counts, not as the array
        // used on failure; if it is an array, Int yields 0 for both.
        var list = data.HasValue && data.Value.TryGetProperty("devices", out var arr) ? arr : default;
        var result = new LicensingActivateResponse
        {
            Ok = true,
            Activated = data.HasValue && data.Value.TryGetProperty("activated", out var act) && act.GetBoolean(),
            Reused = data.HasValue && data.Value.TryGetProperty("reused", out var reused) && reused.GetBoolean(),
            ServerDeviceId = device.ValueKind == JsonValueKind.Object && device.TryGetProperty("id", out var idEl)
                ? idEl.GetInt32()
                : null,
            DeviceLimit = Int(list, "limit"),
            DevicesActive = Int(list, "active"),
        };

        return result;
    }

    public async Task DeactivateDeviceAsync(string licenseKey, string deviceId, CancellationToken ct = default)
    {
        // Identifies the device by the client-side device id string; DeactivateDeviceByRowIdAsync
        // hits the same endpoint using the server's numeric row id instead.
        using var response = await _http.PostAsJsonAsync(
            "api/license/deactivate-device",
            new { license_key = licenseKey, device_id = deviceId },
            ct).ConfigureAwait(false);
        var env = await ReadEnvelopeAsync(response, ct).ConfigureAwait(false);
        if (!env.Ok)
            throw new InvalidOperationException(env.Message ?? "No se pudo desvincular el dispositivo.");
    }

    public async Task DeactivateDeviceByRowIdAsync(string licenseKey, int deviceRowId, CancellationToken ct = default)
    {
        using var response = await _http.PostAsJsonAsync(
            "api/license/deactivate-device",
            new { license_key = licenseKey, device_row_id = deviceRowId },
            ct).ConfigureAwait(false);
        var env = await ReadEnvelopeAsync(response, ct).ConfigureAwait(false);
        if (!env.Ok)
            throw new InvalidOperationException(env.Message ?? "No se pudo desvincular el dispositivo.");
    }

    public async Task<IReadOnlyList<LicenseDeviceInfo>> ListDevicesAsync(string licenseKey, bool activeOnly = true, CancellationToken ct = default)
    {
        // The key is escaped because it goes into the query string; activeOnly is sent as 1 or 0.
        var url = $"api/license/devices?license_key={Uri.EscapeDataString(licenseKey)}&active_only={(activeOnly ? "1" : "0")}";
        using var response = await _http.GetAsync(url, ct).ConfigureAwait(false);
        var env = await ReadEnvelopeAsync(response, ct).ConfigureAwait(false);
        if (!env.Ok || env.Data is null)
            throw new InvalidOperationException(env.Message ?? "No se pudieron listar los dispositivos.");

        var data = env.Data.Value;
        // A successful response without a devices array is treated as having no devices rather
        // than as an error.
        if (!data.TryGetProperty("devices", out var list) || list.ValueKind != JsonValueKind.Array)
            return Array.Empty<LicenseDeviceInfo>();

        return ParseDeviceArray(list);
    }

    private async Task<Envelope> ReadEnvelopeAsync(HttpResponseMessage response, CancellationToken ct)
    {
        var text = await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
        try
        {
            // An empty or blank body is parsed as an empty object, which yields ok false with no
            // error or message instead of a parse exception.
            using var doc = JsonDocument.Parse(string.IsNullOrWhiteSpace(text) ? "{}" : text);
            var root = doc.RootElement;
            // GetBoolean throws if ok is present but not a boolean; the catch below turns that
            // into a parse_error envelope.
            var ok = root.TryGetProperty("ok", out var okEl) && okEl.GetBoolean();
            // Clone is required because doc is disposed when this method returns, which would
            // invalidate any element still tied to it.
            var dataEl = root.TryGetProperty("data", out var d) ? d.Clone() : (JsonElement?)null;
            // Failed responses that put devices at the root instead of under data are rewrapped as
            // {"devices": [...]} so callers can always look under Data.
            if (!ok && dataEl is null && root.TryGetProperty("devices", out var legacyDevices))
            {
                using var legacy = JsonDocument.Parse($"{{\"devices\":{legacyDevices.GetRawText()}}}");
                dataEl = legacy.RootElement.Clone();
            }

            return new Envelope(
                ok,
                root.TryGetProperty("error", out var err) ? err.GetString() : null,
                root.TryGetProperty("message", out var msg) ? msg.GetString() : null,
                dataEl);
        }
        catch (Exception ex)
        {
            // Only the status code is logged, not the body.
            _logger.LogWarning(ex, "Licensing API envelope parse failed status={Status}", (int)response.StatusCode);
            return new Envelope(false, "parse_error", "Respuesta inválida del servidor de licencias.", null);
        }
    }

    private static List<LicenseDeviceInfo> ParseDeviceArray(JsonElement list)
    {
        var items = new List<LicenseDeviceInfo>();
        // EnumerateArray throws unless list is an array; both callers check ValueKind first.
        foreach (var el in list.EnumerateArray())
        {
            items.Add(new LicenseDeviceInfo
            {
                Id = el.TryGetProperty("id", out var idEl) ? idEl.GetInt32() : 0,
                Platform = Str(el, "platform") ?? "",
                DisplayName = Str(el, "display_name") ?? "",
                Status = Str(el, "status") ?? "",
                LastSeenAt = Str(el, "last_seen_at"),
            });
        }

        return items;
    }

    private static string? Str(JsonElement el, string name)
    {
        // Only JSON strings count: a number or null under the name also returns null.
        if (el.ValueKind != JsonValueKind.Object || !el.TryGetProperty(name, out var p) || p.ValueKind != JsonValueKind.String)
            return null;
        return p.GetString();
    }

    private static int Int(JsonElement el, string name)
    {
        // TryGetInt32 fails for strings, fractions and values outside Int32, so "3", 3.5 or
        // 5000000000 all yield 0.
        if (el.ValueKind != JsonValueKind.Object || !el.TryGetProperty(name, out var p) || !p.TryGetInt32(out var i))
            return 0;
        return i;
    }

    public static string ResolveBaseUrl()
    {
        // The environment variable takes precedence over the config file, which takes precedence
        // over the fixed default.
        var env = Environment.GetEnvironmentVariable("GALNOVEX365_LICENSING_URL");
        if (!string.IsNullOrWhiteSpace(env))
            return env.Trim().TrimEnd('/') + "/";

        try
        {
            // The file is looked up next to the application binaries, not in the working
            // directory.
            var path = Path.Combine(AppContext.BaseDirectory, "galnovex-licensing.json");
            if (File.Exists(path))
            {
                using var doc = JsonDocument.Parse(File.ReadAllText(path));
                if (doc.RootElement.TryGetProperty("baseUrl", out var u))
                {
                    var s = u.GetString();
                    if (!string.IsNullOrEmpty(s))
                        return s.Trim().TrimEnd('/') + "/";
                }
            }
        }
        catch
        {
            // defaults below
        }

        return "https://licensing.example/";
    }

    /// <summary>
    /// Data is null when the body had no data property and no root-level devices, or when parsing
    /// failed.
    /// </summary>
    private sealed record Envelope(bool Ok, string? Error, string? Message, JsonElement? Data);
}
