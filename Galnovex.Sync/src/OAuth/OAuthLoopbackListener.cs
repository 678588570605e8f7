using System.Net;
using System.Net.Sockets;
using System.Text;
using Galnovex.Application.Localization;

namespace Galnovex.Sync.OAuth;

/// <summary>Code, state and error returned by the provider to the OAuth redirect.</summary>
public sealed record OAuthCallbackResult(string? Code, string? State, string? Error, string? ErrorDescription);

/// <summary>One-shot HTTP listener on 127.0.0.1 (free port) that captures the OAuth redirect.</summary>
public sealed class OAuthLoopbackListener : IDisposable
{
    private readonly TcpListener _listener = new(IPAddress.Loopback, 0);

    /// <summary>Binds the listener at once, so <see cref="RedirectUri"/> is valid before the browser opens.</summary>
    public OAuthLoopbackListener()
    {
        _listener.Start();
        RedirectUri = $"http://127.0.0.1:{((IPEndPoint)_listener.LocalEndpoint).Port}/";
    }

    /// <summary>Redirect URI to register in the authorize request: http://127.0.0.1:&lt;port&gt;/.</summary>
    public string RedirectUri { get; }

    /// <summary>Waits for the first request carrying code or error; throws <see cref="TimeoutException"/> after <paramref name="timeout"/>.</summary>
    public async Task<OAuthCallbackResult> WaitForCallbackAsync(TimeSpan timeout, CancellationToken ct = default)
    {
        using var cts = CancellationTokenSource.CreateLinkedTokenSource(ct);
        cts.CancelAfter(timeout);
        try
        {
            while (true)
            {
                using var client = await _listener.AcceptTcpClientAsync(cts.Token).ConfigureAwait(false);
                var stream = client.GetStream();
                using var reader = new StreamReader(stream, Encoding.ASCII, false, 1024, leaveOpen: true);
                var requestLine = await reader.ReadLineAsync(cts.Token).ConfigureAwait(false) ?? "";
                // Headers are drained so the browser gets the answer after sending its whole request.
                while (!string.IsNullOrEmpty(await reader.ReadLineAsync(cts.Token).ConfigureAwait(false))) { }
                var target = requestLine.Split(' ') is [_, var t, ..] ? t : "";
                var query = ParseQuery(target);
                var result = new OAuthCallbackResult(
                    query.GetValueOrDefault("code"), query.GetValueOrDefault("state"),
                    query.GetValueOrDefault("error"), query.GetValueOrDefault("error_description"));
                var done = result.Code is not null || result.Error is not null;
                var body = Encoding.UTF8.GetBytes(done
                    ? GalnovexLocale.T("sync.oauth.return", "<html><body>Listo. Puedes volver a Galnovex365.</body></html>")
                    : "");
                var head = Encoding.ASCII.GetBytes(
                    $"HTTP/1.1 {(done ? "200 OK" : "404 Not Found")}\r\nContent-Type: text/html; charset=utf-8\r\nContent-Length: {body.Length}\r\nConnection: close\r\n\r\n");
                await stream.WriteAsync(head, cts.Token).ConfigureAwait(false);
                await stream.WriteAsync(body, cts.Token).ConfigureAwait(false);
                if (done) return result;
            }
        }
        catch (OperationCanceledException) when (!ct.IsCancellationRequested)
        {
            throw new TimeoutException(GalnovexLocale.T("sync.oauth.timeout", "Se agotó el tiempo de espera de la autorización."));
        }
    }

    private static Dictionary<string, string> ParseQuery(string target)
    {
        var result = new Dictionary<string, string>(StringComparer.Ordinal);
        var index = target.IndexOf('?');
        if (index < 0) return result;
        foreach (var pair in target[(index + 1)..].Split('&', StringSplitOptions.RemoveEmptyEntries))
        {
            var parts = pair.Split('=', 2);
            result[Uri.UnescapeDataString(parts[0].Replace('+', ' '))] =
                parts.Length > 1 ? Uri.UnescapeDataString(parts[1].Replace('+', ' ')) : "";
        }
        return result;
    }

    /// <summary>Releases the port.</summary>
    public void Dispose() => _listener.Dispose();
}
