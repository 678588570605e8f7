namespace Galnovex.Application.Abstractions;

/// <summary>Reads the current product offer (price and purchase link) from the landing site.</summary>
public interface ILandingProductOfferClient
{
    Task<ProductOfferInfo?> GetOfferAsync(CancellationToken ct = default);
}
