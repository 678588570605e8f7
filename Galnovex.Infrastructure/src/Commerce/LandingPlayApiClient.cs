using System.Text.Json;
using Galnovex.Application.Abstractions;
using Galnovex.Infrastructure.Licensing;
using Microsoft.Extensions.Logging;

namespace Galnovex.Infrastructure.Commerce;

/// <summary>
/// Product offer (<c>api/landing/offer</c>) of the landing site, an endpoint of the licensing
/// server unless <c>GALNOVEX365_LANDING_URL</c> names another; answers use the licensing envelope.
/// </summary>
public sealed class LandingPlayApiClient : ILandingPlayApiClient, ILandingProductOfferClient
{
    private readonly HttpClient _http;
    private readonly ILogger<LandingPlayApiClient> _logger;

    public LandingPlayApiClient(HttpClient http, ILogger<LandingPlayApiClient> logger)
    {
        _http = http;
        _logger = logger;
        if (_http.BaseAddress is null)
            _http.BaseAddress = new Uri(ResolveBaseUrl());
    }

    /// <summary>The current offer, or null when the server gives none.</summary>
    public async Task<ProductOfferInfo?> GetOfferAsync(CancellationToken ct = default)
    {
        using var response = await _http.GetAsync("api/landing/offer", ct).ConfigureAwait(false);
        var env = await ApiEnvelope.ReadAsync(response, _logger, ct).ConfigureAwait(false);
        if (!env.Ok || env.Data is not { ValueKind: JsonValueKind.Object } d)
            return null;
        return new ProductOfferInfo
        {
            PriceReady = d.TryGetProperty("price_ready", out var ready) && ready.ValueKind == JsonValueKind.True,
            PriceLabel = ApiEnvelope.Str(d, "price_label"),
            PurchaseUrl = ApiEnvelope.Str(d, "purchase_url") ?? "",
        };
    }

    /// <summary><c>GALNOVEX365_LANDING_URL</c> when set, else the licensing server's base URL.</summary>
    public static string ResolveBaseUrl()
    {
        var env = Environment.GetEnvironmentVariable("GALNOVEX365_LANDING_URL");
        return string.IsNullOrWhiteSpace(env) ? LicensingApiClient.ResolveBaseUrl() : env.Trim().TrimEnd('/') + "/";
    }
}
