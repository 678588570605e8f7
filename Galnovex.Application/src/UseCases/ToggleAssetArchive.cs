using Galnovex.Domain.Finance;

namespace Galnovex.Application.UseCases;

/// <summary>Archives an active asset or restores an archived one.</summary>
public sealed class ToggleAssetArchive
{
    private readonly IFinancialEngine _engine;

    public ToggleAssetArchive(IFinancialEngine engine) => _engine = engine;

    /// <summary>The engine addresses the asset by its id alone; <paramref name="userId"/> is the caller's user.</summary>
    public Task ExecuteAsync(long assetId, long userId = 1, CancellationToken ct = default)
        => _engine.ToggleAssetArchiveAsync(assetId, ct);
}
