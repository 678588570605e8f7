using Galnovex.Application.Abstractions;
using Galnovex.Application.ReadModels;

namespace Galnovex.Application.UseCases;

/// <summary>Detalle de proyecto con tareas (sin SQLite).</summary>
public sealed class LoadProjectWorkspace
{
    /// <summary>
    /// Loads one project with its tasks from the shared list store by id.
    /// </summary>
    private readonly IModuleListStore _store;
    /// <summary>Construye el use case.</summary>
    public LoadProjectWorkspace(IModuleListStore store) => _store = store;
    /// <summary>Carga un proyecto por id.</summary>
    public Task<ProjectWorkspaceReadModel> ExecuteAsync(long projectId, CancellationToken cancellationToken = default)
        => _store.LoadProjectWorkspaceAsync(projectId, cancellationToken);
}
