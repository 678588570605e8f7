// Stand-in for the Galnovex365 licensing server: licence validation and device seats (api/license/*), the trial
// (api/trial/*) and the landing offer (api/landing/offer), written from the app's clients in 004
// (Licensing/LicensingApiClient.cs, Licensing/TrialApiClient.cs with its ApiEnvelope reader,
// Commerce/LandingPlayApiClient.cs). Answers are the {ok,error,message,data} envelope those clients read.
// It ALWAYS REFUSES: it holds no licence, grants no trial and offers nothing for sale. Each request is still
// checked (method, required fields), so a malformed call gets a validation refusal and a well-formed one the
// refusal of its kind. Trial analytics events are recorded (see Events) and grant nothing.
// The app reaches it through GALNOVEX365_LICENSING_URL (and GALNOVEX365_LANDING_URL).
using System.Net;
using System.Text.Json;

namespace Galnovex.Stubs;

public sealed class LicensingServer : IDisposable
{
    private readonly LoopbackHost _host;

    public LicensingServer() => _host = new LoopbackHost(HandleAsync);

    /// <summary>Trial analytics events received, as "email|event".</summary>
    public List<string> Events { get; } = [];

    /// <summary>Starts on 127.0.0.1 (port 0 = a free one) and returns the base URL.</summary>
    public string Start(int port = 0) => _host.Start(port);

    public void Dispose() => _host.Dispose();

    public static void Main(string[] args)
    {
        using var server = new LicensingServer();
        LoopbackHost.RunStandalone(args, server.Start);
    }

    private sealed record Refusal(int Status, string Error, string Message);

    private async Task HandleAsync(HttpListenerContext ctx)
    {
        var req = ctx.Request;
        var path = LoopbackHost.PathOf(req).TrimEnd('/');
        // The app's base URL may carry a prefix (e.g. http://host/lic/): routes are matched from "api/" on.
        var at = path.LastIndexOf("/api/", StringComparison.Ordinal);
        var route = at < 0 ? path : path[(at + 1)..];
        var query = LoopbackHost.Query(req);
        var isPost = req.HttpMethod == "POST";
        JsonElement? body = null;
        if (isPost)
        {
            body = await LoopbackHost.BodyJson(req).ConfigureAwait(false);
            if (body is not { ValueKind: JsonValueKind.Object })
            {
                await Answer(ctx, new Refusal(400, "invalid_json", "El cuerpo de la petición no es un objeto JSON."));
                return;
            }
        }

        string? Field(string name) => isPost ? LoopbackHost.Str(body, name) : query.GetValueOrDefault(name);
        Refusal? Missing(params string[] names)
        {
            var missing = names.Where(n => string.IsNullOrWhiteSpace(Field(n))).ToArray();
            return missing.Length == 0 ? null
                : new Refusal(422, "validation_error", "Faltan campos obligatorios: " + string.Join(", ", missing) + ".");
        }

        var licenceNotFound = new Refusal(404, "license_not_found", "La clave de licencia no existe en este servidor.");
        var (method, refusal) = route switch
        {
            "api/license/validate" => ("POST", Missing("license_key") ?? licenceNotFound),
            "api/license/activate-device" => ("POST", Missing("license_key", "device_id", "platform") ?? licenceNotFound),
            "api/license/deactivate-device" => ("POST", Missing("license_key")
                ?? (string.IsNullOrWhiteSpace(Field("device_id")) && !HasNumber(body, "device_row_id")
                    ? new Refusal(422, "validation_error", "Falta device_id o device_row_id.") : licenceNotFound)),
            "api/license/devices" => ("GET", Missing("license_key") ?? licenceNotFound),
            "api/trial/start" => ("POST", Missing("full_name", "email", "device_id", "platform") ?? BadEmail(Field("email"))
                ?? new Refusal(403, "trial_unavailable", "Este servidor no concede periodos de prueba.")),
            "api/trial/status" => ("GET", Missing("email") ?? BadEmail(Field("email"))
                ?? new Refusal(404, "trial_not_found", "No hay ninguna prueba registrada para este correo.")),
            "api/trial/event" => ("POST", Missing("email", "event") ?? BadEmail(Field("email"))),
            "api/landing/offer" => ("GET", new Refusal(404, "offer_unavailable", "No hay ninguna oferta disponible.")),
            _ => ("", new Refusal(404, "not_found", "Ruta desconocida: " + route)),
        };

        if (method.Length > 0 && req.HttpMethod != method)
            refusal = new Refusal(405, "method_not_allowed", $"{route} se llama con {method}.");
        if (refusal is not null)
        {
            await Answer(ctx, refusal);
            return;
        }

        // Only a well-formed trial event gets here: it is recorded and grants nothing.
        lock (Events) Events.Add(Field("email") + "|" + Field("event"));
        await LoopbackHost.Json(ctx, 200, new { ok = true, message = "Evento registrado.", data = new { recorded = true } });
    }

    private static Refusal? BadEmail(string? email) =>
        email is not null && email.Trim() is var e && e.IndexOf('@') > 0 && e.IndexOf('@') < e.Length - 1 ? null
            : new Refusal(422, "validation_error", "El correo no es válido.");

    private static bool HasNumber(JsonElement? body, string name) =>
        body is { } b && b.TryGetProperty(name, out var p) && p.TryGetInt32(out var n) && n > 0;

    private static Task Answer(HttpListenerContext ctx, Refusal r) =>
        // No "data" member: the licence client looks for a device list inside any data it gets.
        LoopbackHost.Json(ctx, r.Status, new { ok = false, error = r.Error, message = r.Message });
}
