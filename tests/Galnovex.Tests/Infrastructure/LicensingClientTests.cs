/*
 * Tests the licensing and trial HTTP clients against an in-process HttpListener. The listener
 * serves each path with a fixed status and body and records each request. The clients are pointed
 * at it through GALNOVEX365_LICENSING_URL, with padding spaces and a path prefix. The test then
 * checks how each refusal is parsed, and that the exact methods, paths, queries and JSON bodies
 * were sent in order.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using Galnovex.Application.Abstractions;

namespace Galnovex.Tests.Infrastructure;

[Collection(ProcessEnvironment.Name)]
public sealed class LicensingClientTests
{
    /// <summary>An HTTP listener on 127.0.0.1 answering each path with a fixed status and body.</summary>
    private sealed class LicensingServer : IDisposable
    {
        private readonly HttpListener _listener = new();
        public List<string> Requests { get; } = [];
        public int Port { get; }

        public LicensingServer(Dictionary<string, (int Status, string Body)> answers)
        {
            // Binding to port 0 lets the OS pick a free port. The probe is stopped so HttpListener
            // can take that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            _listener.Prefixes.Add($"http://127.0.0.1:{Port}/");
            _listener.Start();
            // Serves requests until the listener closes. GetContextAsync then throws, and the loop
            // returns.
            _ = Task.Run(async () =>
            {
                while (true)
                {
                    HttpListenerContext ctx;
                    try { ctx = await _listener.GetContextAsync(); } catch { return; }
                    var body = await new StreamReader(ctx.Request.InputStream).ReadToEndAsync();
                    // The recorded line is method, path with query, and body. Trim drops the
                    // trailing space when the body is empty, as it is for GETs.
                    lock (Requests) Requests.Add($"{ctx.Request.HttpMethod} {ctx.Request.Url!.PathAndQuery} {body}".Trim());
                    // Matching uses the path without its query string. Unknown paths get 404 with
                    // an empty body.
                    var (status, text) = answers.TryGetValue(ctx.Request.Url.AbsolutePath, out var a) ? a : (404, "");
                    ctx.Response.StatusCode = status;
                    // Close with the bytes sends the body and ends the response without blocking.
                    ctx.Response.Close(Encoding.UTF8.GetBytes(text), willBlock: false);
                }
            });
        }

        public void Dispose() => _listener.Close();
    }

    [Fact]
    public async Task Licensing_and_trial_clients_parse_the_servers_refusals()
    {
        using var server = new LicensingServer(new()
        {
            ["/lic/api/license/validate"] = (403, """{"ok":false,"error":"license_revoked","message":"Licencia revocada."}"""),
            // Older servers put the active devices next to the refusal instead of under "data".
            ["/lic/api/license/activate-device"] = (409, """{"ok":false,"error":"device_limit","message":"Límite alcanzado.","devices":[{"id":7,"platform":"android","display_name":"Pixel","status":"active"}]}"""),
            ["/lic/api/license/devices"] = (401, """{"ok":false,"error":"unauthorized","message":"Clave inválida."}"""),
            ["/lic/api/trial/start"] = (422, """{"ok":false,"error":"trial_already_used","message":"Ya usaste la prueba.","data":{"has_access":true}}"""),
            ["/lic/api/trial/status"] = (502, "<html>Bad gateway</html>"),
        });
        // The URL has padding spaces and a /lic/ prefix. Every recorded request starts with
        // /lic/api, so the client trimmed the spaces and kept the prefix.
        using var host = new InfraHost(new Dictionary<string, string> { ["GALNOVEX365_LICENSING_URL"] = $" http://127.0.0.1:{server.Port}/lic/ " });
        var client = host.Get<ILicensingApiClient>();
        var trial = host.Get<ITrialApiClient>();

        var validate = await client.ValidateAsync("GX-1234");
        // A 403 refusal yields Ok and Valid both false, with the error code and message taken from
        // the body.
        Assert.Equal((false, false, "license_revoked", "Licencia revocada."), (validate.Ok, validate.Valid, validate.ErrorCode, validate.Message));

        var activate = await client.ActivateDeviceAsync("GX-1234", "dev-1", "android", "Mi teléfono", replaceDeviceId: 0);
        Assert.Equal((false, "device_limit", "Límite alcanzado."), (activate.Ok, activate.ErrorCode, activate.Message));
        // The devices are read from the top-level "devices" array.
        var device = Assert.Single(activate.DevicesAtLimit);
        Assert.Equal((7, "android", "Pixel", "active"), (device.Id, device.Platform, device.DisplayName, device.Status));

        // Listing devices throws on a 401, carrying the server's message. The key with a space and
        // an ampersand is escaped in the query.
        var list = await Assert.ThrowsAsync<InvalidOperationException>(() => client.ListDevicesAsync("GX 1234&x", activeOnly: false));
        Assert.Equal("Clave inválida.", list.Message);

        // A refused trial never grants access, whatever its data says; an unreadable answer is a parse error.
        var start = await trial.StartAsync("Laura Gomez", "laura@example.com", "dev-1", "android");
        // Email echoes the request. HasAccess stays false although the body's data says true.
        Assert.Equal((false, "trial_already_used", "Ya usaste la prueba.", "laura@example.com", false),
            (start.Ok, start.ErrorCode, start.Message, start.Email, start.HasAccess));
        var status = await trial.GetStatusAsync("laura@example.com");
        // An HTML body on a 502 comes back as parse_error.
        Assert.Equal((false, "parse_error", false), (status.Ok, status.ErrorCode, status.HasAccess));

        Assert.Equal(
        [
            """POST /lic/api/license/validate {"license_key":"GX-1234"}""",
            """POST /lic/api/license/activate-device {"license_key":"GX-1234","device_id":"dev-1","platform":"android","display_name":"Mi tel\u00E9fono"}""",
            "GET /lic/api/license/devices?license_key=GX%201234%26x&active_only=0",
            """POST /lic/api/trial/start {"full_name":"Laura Gomez","email":"laura@example.com","device_id":"dev-1","platform":"android"}""",
            "GET /lic/api/trial/status?email=laura%40example.com",
        ], server.Requests);
    }
}
