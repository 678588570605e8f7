using Galnovex.Domain.Finance;

namespace Galnovex.Application.UseCases;

/// <summary>Alterna el estado "hecho hoy" de un hábito.</summary>
public sealed class ToggleHabitToday
{
    private readonly IFinancialEngine _engine;
    public ToggleHabitToday(IFinancialEngine engine) => _engine = engine;

    /// <summary>
    /// Delegates entirely to the engine and returns whatever bool it reports for the toggle.
    /// </summary>
    public Task<bool> ExecuteAsync(long habitId, CancellationToken ct = default)
        => _engine.ToggleHabitTodayAsync(habitId, ct);
}
