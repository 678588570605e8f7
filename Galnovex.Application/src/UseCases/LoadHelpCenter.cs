using Galnovex.Application.Abstractions;
using Galnovex.Application.ReadModels;

namespace Galnovex.Application.UseCases;

/// <summary>Help center board, as the module list store builds it.</summary>
public sealed class LoadHelpCenter
{
    private readonly IModuleListStore _store;

    public LoadHelpCenter(IModuleListStore store) => _store = store;

    public Task<ModuleListReadModel> ExecuteAsync(CancellationToken ct = default)
        => _store.LoadAsync("help", ct);
}
