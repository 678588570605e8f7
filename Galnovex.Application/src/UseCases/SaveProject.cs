using Galnovex.Domain.Finance;

namespace Galnovex.Application.UseCases;

/// <summary>Projects: create or update, delete.</summary>
public sealed class SaveProject
{
    private readonly IFinancialEngine _engine;

    public SaveProject(IFinancialEngine engine) => _engine = engine;

    /// <summary>Creates the project, or updates it when an id is given. Returns its id.</summary>
    public async Task<long> ExecuteAsync(long? projectId, ProjectWriteData data, long userId = 1, CancellationToken ct = default)
    {
        if (projectId is > 0)
        {
            await _engine.UpdateProjectAsync(projectId.Value, data, ct).ConfigureAwait(false);
            return projectId.Value;
        }

        return await _engine.RegisterProjectAsync(userId, data, ct).ConfigureAwait(false);
    }

    public Task DeleteAsync(long projectId, CancellationToken ct = default)
        => _engine.DeleteProjectAsync(projectId, ct);
}
