using Galnovex.Domain.Finance;

namespace Galnovex.Application.UseCases;

/// <summary>Asset type catalog: create or update, archive toggle, delete.</summary>
public sealed class SaveAssetType
{
    private readonly IFinancialEngine _engine;

    public SaveAssetType(IFinancialEngine engine) => _engine = engine;

    /// <summary>Creates the type, or updates it when an id is given. Returns its id.</summary>
    public async Task<long> ExecuteAsync(long? assetTypeId, AssetTypeWriteData data, long userId = 1, CancellationToken ct = default)
    {
        if (assetTypeId is > 0)
        {
            await _engine.UpdateAssetTypeAsync(assetTypeId.Value, data, ct).ConfigureAwait(false);
            return assetTypeId.Value;
        }

        return await _engine.RegisterAssetTypeAsync(userId, data, ct).ConfigureAwait(false);
    }

    public Task ToggleArchiveAsync(long assetTypeId, CancellationToken ct = default)
        => _engine.ToggleAssetTypeArchiveAsync(assetTypeId, ct);

    public Task DeleteAsync(long assetTypeId, CancellationToken ct = default)
        => _engine.DeleteAssetTypeAsync(assetTypeId, ct);
}
