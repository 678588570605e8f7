using Galnovex.Domain.Finance;

namespace Galnovex.Application.UseCases;

/// <summary>Habits: create or update, archive or restore, delete.</summary>
public sealed class SaveHabit
{
    private readonly IFinancialEngine _engine;

    public SaveHabit(IFinancialEngine engine) => _engine = engine;

    /// <summary>Creates the habit, or updates it when an id is given. Returns its id.</summary>
    public async Task<long> ExecuteAsync(long? habitId, HabitWriteData data, long userId = 1, CancellationToken ct = default)
    {
        if (habitId is > 0)
        {
            await _engine.UpdateHabitAsync(habitId.Value, data, ct).ConfigureAwait(false);
            return habitId.Value;
        }

        return await _engine.RegisterHabitAsync(userId, data, ct).ConfigureAwait(false);
    }

    public Task SetArchivedAsync(long habitId, bool archived, CancellationToken ct = default)
        => _engine.SetHabitArchivedAsync(habitId, archived, ct);

    public Task DeleteAsync(long habitId, CancellationToken ct = default)
        => _engine.DeleteHabitAsync(habitId, ct);
}
