using Galnovex.Domain.Finance;

namespace Galnovex.Application.UseCases;

/// <summary>Deletes an asset.</summary>
public sealed class DeleteAsset
{
    private readonly IFinancialEngine _engine;

    public DeleteAsset(IFinancialEngine engine) => _engine = engine;

    /// <summary>The engine addresses the asset by its id alone; <paramref name="userId"/> is the caller's user.</summary>
    public Task ExecuteAsync(long assetId, long userId = 1, CancellationToken ct = default)
        => _engine.DeleteAssetAsync(assetId, ct);
}
