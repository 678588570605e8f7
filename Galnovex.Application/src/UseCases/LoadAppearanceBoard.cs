using Galnovex.Application.Abstractions;
using Galnovex.Application.ReadModels;

namespace Galnovex.Application.UseCases;

/// <summary>Appearance settings; loading also applies the saved amount display mode.</summary>
public sealed class LoadAppearanceBoard
{
    private readonly IAppearanceStore _store;

    public LoadAppearanceBoard(IAppearanceStore store) => _store = store;

    public Task<AppearanceBoardReadModel> ExecuteAsync(long userId = 1, CancellationToken ct = default)
        => _store.LoadAsync(userId, ct);
}
