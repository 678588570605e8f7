// Stand-in for the exchange-rate provider open.er-api.com, written from the app's client 004
// Persistence/SqliteCurrencyService.cs: GET v6/latest/{BASE} answers {result:"success", base_code, rates,
// time_last_update_unix, time_last_update_utc, ...}, or {result:"error","error-type":"unsupported-code"} (404)
// for a currency it does not know. The rates come from a small table given at start: how many units of each
// currency one unit of a common reference buys (e.g. USD=1, EUR=0.92, COP=4100); the rate from any base to any
// other is their cross division, so every currency of the table can be the base. The table's time is the moment
// it was given. The app reaches it through GALNOVEX365_EXCHANGE_RATES_URL.
using System.Globalization;
using System.Net;
using System.Text.Json;

namespace Galnovex.Stubs;

public sealed class ExchangeRateServer : IDisposable
{
    private readonly LoopbackHost _host;
    private readonly Dictionary<string, decimal> _units;
    private readonly DateTimeOffset _asOf = DateTimeOffset.UtcNow;

    /// <param name="unitsPerReference">Units of each currency that one unit of a common reference buys; all positive.</param>
    public ExchangeRateServer(IReadOnlyDictionary<string, decimal> unitsPerReference)
    {
        _units = unitsPerReference.ToDictionary(kv => kv.Key.Trim().ToUpperInvariant(), kv => kv.Value > 0m
            ? kv.Value : throw new ArgumentException($"The rate of {kv.Key} must be positive."));
        if (_units.Count == 0) throw new ArgumentException("The rate table is empty.");
        _host = new LoopbackHost(HandleAsync);
    }

    /// <summary><c>--rates "USD=1,EUR=0.92,COP=4100"</c> or <c>--rates-file table.json</c> (<c>{"USD":1,...}</c>).</summary>
    public static ExchangeRateServer FromArgs(string[] args)
    {
        if (LoopbackHost.Option(args, "--rates-file") is { } file)
            return new ExchangeRateServer(JsonSerializer.Deserialize<Dictionary<string, decimal>>(File.ReadAllText(file))!);
        var table = LoopbackHost.Option(args, "--rates")
            ?? throw new ArgumentException("Give the rate table: --rates \"USD=1,EUR=0.92,COP=4100\" or --rates-file table.json.");
        return new ExchangeRateServer(table.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(pair => pair.Split('='))
            .ToDictionary(p => p[0], p => decimal.Parse(p[1], NumberStyles.Number, CultureInfo.InvariantCulture)));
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
        var path = LoopbackHost.PathOf(ctx.Request).TrimEnd('/');
        const string prefix = "/v6/latest/";
        var at = path.LastIndexOf(prefix, StringComparison.Ordinal);
        if (ctx.Request.HttpMethod != "GET" || at < 0)
        {
            await LoopbackHost.Json(ctx, 404, new Dictionary<string, object> { ["result"] = "error", ["error-type"] = "unknown-path" });
            return;
        }

        var code = Uri.UnescapeDataString(path[(at + prefix.Length)..]).Trim().ToUpperInvariant();
        if (!_units.TryGetValue(code, out var baseUnits))
        {
            await LoopbackHost.Json(ctx, 404, new Dictionary<string, object> { ["result"] = "error", ["error-type"] = "unsupported-code" });
            return;
        }

        // One unit of the base buys units[other] / units[base] of the other currency.
        var rates = _units.ToDictionary(kv => kv.Key, kv => kv.Key == code ? 1m : kv.Value / baseUnits);
        await LoopbackHost.Json(ctx, 200, new
        {
            result = "success",
            provider = "ExchangeRateServer (stand-in)",
            time_last_update_unix = _asOf.ToUnixTimeSeconds(),
            time_last_update_utc = _asOf.ToString("r", CultureInfo.InvariantCulture),
            time_next_update_unix = _asOf.AddDays(1).ToUnixTimeSeconds(),
            time_next_update_utc = _asOf.AddDays(1).ToString("r", CultureInfo.InvariantCulture),
            base_code = code,
            rates,
        });
    }
}
