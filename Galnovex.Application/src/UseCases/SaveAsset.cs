using Galnovex.Domain.Finance;

namespace Galnovex.Application.UseCases;

/// <summary>Creates an asset, or updates it when an id is given. Returns the asset id.</summary>
public sealed class SaveAsset
{
    private readonly IFinancialEngine _engine;

    public SaveAsset(IFinancialEngine engine) => _engine = engine;

    public async Task<long> ExecuteAsync(long? assetId, AssetWriteData data, long userId = 1, CancellationToken ct = default)
    {
        if (assetId is > 0)
        {
            await _engine.UpdateAssetAsync(assetId.Value, data, ct).ConfigureAwait(false);
            return assetId.Value;
        }

        return await _engine.RegisterAssetAsync(userId, data, ct).ConfigureAwait(false);
    }
}
