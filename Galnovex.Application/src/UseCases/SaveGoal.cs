using Galnovex.Application.Localization;
using Galnovex.Domain.Finance;

namespace Galnovex.Application.UseCases;

/// <summary>Goals: create or update, archive, restore, delete.</summary>
public sealed class SaveGoal
{
    private readonly IFinancialEngine _engine;

    public SaveGoal(IFinancialEngine engine) => _engine = engine;

    /// <summary>
    /// Creates the goal, or updates it when an id is given, and returns its id. Throws
    /// <see cref="InvalidOperationException"/> with the message to show when the name is blank, the target is not
    /// above zero or the fund share is outside 0–100.
    /// </summary>
    public async Task<long> ExecuteAsync(long? goalId, GoalWriteData data, long userId = 1, CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(data.Title))
            throw new InvalidOperationException(GalnovexLocale.T("goal.nameRequired", "El nombre es obligatorio."));
        if (data.TargetAmount <= 0m)
            throw new InvalidOperationException(GalnovexLocale.T("goal.targetRequired", "La meta económica debe ser mayor a 0."));
        if (data.FundSharePercentage is < 0m or > 100m)
            throw new InvalidOperationException(GalnovexLocale.T("goal.fundShareRange", "El porcentaje del fondo debe estar entre 0 y 100."));

        data = data with { Title = data.Title.Trim() };
        if (goalId is > 0)
        {
            await _engine.UpdateGoalAsync(goalId.Value, data, ct).ConfigureAwait(false);
            return goalId.Value;
        }

        return await _engine.RegisterGoalAsync(userId, data, ct).ConfigureAwait(false);
    }

    public Task ArchiveAsync(long goalId, CancellationToken ct = default)
        => _engine.SetGoalStatusAsync(goalId, "archived", ct);

    public Task RestoreAsync(long goalId, CancellationToken ct = default)
        => _engine.SetGoalStatusAsync(goalId, "active", ct);

    public Task DeleteAsync(long goalId, CancellationToken ct = default)
        => _engine.DeleteGoalAsync(goalId, ct);
}
