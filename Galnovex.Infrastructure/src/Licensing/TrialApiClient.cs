/*
 * Calls the licensing server's trial endpoints and turns each JSON reply into a result object.
 * Every call goes through ApiEnvelope.ReadAsync, which reads the body as {ok, error, message,
 * data} and returns a failed "parse_error" envelope for any unreadable body instead of throwing.
 * ToTrial then maps the data object field by field, and absent or mistyped fields read as null or
 * 0. StartAsync and GetStatusAsync report failure inside the returned TrialApiResponse, while
 * RecordEventAsync throws. The HTTP status code is not checked anywhere here; only the envelope's
 * ok field decides success.
 */
using System.Net.Http.Json;
using System.Text.Json;
using Galnovex.Application.Abstractions;
using Galnovex.Application.Localization;
using Microsoft.Extensions.Logging;

namespace Galnovex.Infrastructure.Licensing;

/// <summary>
/// Trial endpoints (<c>api/trial/*</c>) of the licensing server, reached through
/// <see cref="LicensingApiClient.ResolveBaseUrl"/>; answers use the licensing envelope.
/// </summary>
public sealed class TrialApiClient : ITrialApiClient
{
    private readonly HttpClient _http;
    private readonly ILogger<TrialApiClient> _logger;

    public TrialApiClient(HttpClient http, ILogger<TrialApiClient> logger)
    {
        _http = http;
        _logger = logger;
        // A base address already set on the injected client is kept. Only a client without one
        // gets the resolved licensing URL, which the relative "api/trial/..." paths below depend
        // on.
        if (_http.BaseAddress is null)
            _http.BaseAddress = new Uri(LicensingApiClient.ResolveBaseUrl());
    }

    public async Task<TrialApiResponse> StartAsync(string fullName, string email, string deviceId, string platform, CancellationToken ct = default)
    {
        // The member names of the anonymous object become the JSON field names the server reads:
        // full_name, email, device_id and platform.
        using var response = await _http.PostAsJsonAsync(
            "api/trial/start",
            new { full_name = fullName, email, device_id = deviceId, platform },
            ct).ConfigureAwait(false);
        return ToTrial(await ApiEnvelope.ReadAsync(response, _logger, ct).ConfigureAwait(false), email);
    }

    public async Task<TrialApiResponse> GetStatusAsync(string email, CancellationToken ct = default)
    {
        using var response = await _http.GetAsync($"api/trial/status?email={Uri.EscapeDataString(email)}", ct).ConfigureAwait(false);
        return ToTrial(await ApiEnvelope.ReadAsync(response, _logger, ct).ConfigureAwait(false), email);
    }

    public async Task RecordEventAsync(string email, string eventName, CancellationToken ct = default)
    {
        // The @ prefix escapes the C# keyword, and the JSON field is named "event".
        using var response = await _http.PostAsJsonAsync("api/trial/event", new { email, @event = eventName }, ct).ConfigureAwait(false);
        var env = await ApiEnvelope.ReadAsync(response, _logger, ct).ConfigureAwait(false);
        // A failed envelope becomes an exception that carries the server's message when there is
        // one, and the localized fallback text otherwise.
        if (!env.Ok)
            throw new InvalidOperationException(env.Message ?? GalnovexLocale.T("trial.eventFailed", "No se pudo registrar el evento de la prueba."));
    }

    /// <summary>A failed envelope carries only its error; a missing field reads as empty, never as access.</summary>
    private static TrialApiResponse ToTrial(ApiEnvelope env, string email)
    {
        // On failure only the error code, the message and the requested e-mail are filled in;
        // State, the dates and HasAccess keep their defaults.
        if (!env.Ok)
            return new TrialApiResponse { Ok = false, ErrorCode = env.Error, Message = env.Message, Email = email };

        // A reply without data becomes a default JsonElement with ValueKind Undefined. On it every
        // helper below returns null or 0, and HasAccess is false.
        var d = env.Data ?? default;
        // Email falls back to the address that was requested. HasAccess is true only for a JSON
        // true literal, so the string "true" or the number 1 give false.
        return new TrialApiResponse
        {
            Ok = true,
            Message = env.Message,
            Email = ApiEnvelope.Str(d, "email") ?? email,
            State = ApiEnvelope.Str(d, "state"),
            TrialStartedAt = ApiEnvelope.Date(d, "trial_started_at"),
            TrialEndsAt = ApiEnvelope.Date(d, "trial_ends_at"),
            TrialDay = ApiEnvelope.Int(d, "trial_day"),
            TrialDurationDays = ApiEnvelope.Int(d, "trial_duration_days"),
            HasAccess = d.ValueKind == JsonValueKind.Object && d.TryGetProperty("has_access", out var a) && a.ValueKind == JsonValueKind.True,
            ServerNow = ApiEnvelope.Date(d, "server_now"),
            Envelope = ApiEnvelope.Str(d, "envelope"),
        };
    }
}

/// <summary>
/// The licensing server's answer <c>{"ok","error","message","data"}</c>, as
/// <see cref="LicensingApiClient"/> reads it; an unreadable body is a failed "parse_error" answer.
/// </summary>
internal sealed record ApiEnvelope(bool Ok, string? Error, string? Message, JsonElement? Data)
{
    /// <summary>
    /// Reads the whole body as text, and a blank body parses as "{}", which gives a failed envelope
    /// with no error and no message. Any exception while parsing ends in the catch below, which
    /// logs it with the status code and returns parse_error. That covers malformed JSON, a root
    /// that is not an object, and an "ok" that is not a boolean.
    /// </summary>
    public static async Task<ApiEnvelope> ReadAsync(HttpResponseMessage response, ILogger logger, CancellationToken ct)
    {
        var text = await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
        try
        {
            using var doc = JsonDocument.Parse(string.IsNullOrWhiteSpace(text) ? "{}" : text);
            var root = doc.RootElement;
            // data is cloned because the JsonDocument is disposed when this method returns, and an
            // element taken from it directly would become unusable.
            return new ApiEnvelope(
                root.TryGetProperty("ok", out var ok) && ok.GetBoolean(),
                Str(root, "error"),
                Str(root, "message"),
                root.TryGetProperty("data", out var data) ? data.Clone() : null);
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "API envelope parse failed status={Status}", (int)response.StatusCode);
            return new ApiEnvelope(false, "parse_error", GalnovexLocale.T("licensing.invalidResponse", "Respuesta inválida del servidor de licencias."), null);
        }
    }

    public static string? Str(JsonElement el, string name) =>
        el.ValueKind == JsonValueKind.Object && el.TryGetProperty(name, out var p) && p.ValueKind == JsonValueKind.String ? p.GetString() : null;

    /// <summary>
    /// Non-number values and numbers outside the int range give 0, the same result as a missing
    /// field.
    /// </summary>
    public static int Int(JsonElement el, string name) =>
        el.ValueKind == JsonValueKind.Object && el.TryGetProperty(name, out var p) && p.TryGetInt32(out var i) ? i : 0;

    /// <summary>
    /// A missing or non-string field makes TryParse fail and gives null. A timestamp without an
    /// offset is read as UTC.
    /// </summary>
    public static DateTimeOffset? Date(JsonElement el, string name) =>
        DateTimeOffset.TryParse(Str(el, name), System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeUniversal, out var v) ? v : null;
}
