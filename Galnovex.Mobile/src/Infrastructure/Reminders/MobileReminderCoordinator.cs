/*
 * Runs the habit and due reminder schedulers in sequence behind one static semaphore that all
 * instances share. ScheduleAllAsync ensures both Android channels and checks notification
 * permission once, stopping there if permission is denied. Otherwise it reschedules habits, then
 * dues.
 */
using Galnovex.Mobile.Infrastructure.HabitReminders;
using Galnovex.Mobile.Shared.Abstractions;

namespace Galnovex.Mobile.Infrastructure.Reminders;

/// <summary>
/// Coordina avisos de hábitos y vencimientos sin invocar permisos en paralelo.
/// </summary>
public sealed class MobileReminderCoordinator : IMobileReminderCoordinator
{
    private static readonly SemaphoreSlim Gate = new(1, 1);

    private readonly IHabitReminderScheduler _habits;
    private readonly IDueReminderScheduler _dues;

    public MobileReminderCoordinator(IHabitReminderScheduler habits, IDueReminderScheduler dues)
    {
        _habits = habits;
        _dues = dues;
    }

    public async Task ScheduleAllAsync(CancellationToken cancellationToken = default)
    {
        // With a zero timeout, a call made while another run is in progress returns at once
        // instead of queuing. The Release in finally is reached only after the slot was taken.
        if (!await Gate.WaitAsync(0, cancellationToken).ConfigureAwait(false))
        {
            return;
        }

        try
        {
            HabitReminderChannelBootstrap.Ensure();
            DueReminderChannelBootstrap.Ensure();

            if (!await MobileNotificationPermission.EnsureAsync().ConfigureAwait(false))
            {
                return;
            }

            await _habits.RescheduleAllAsync(cancellationToken).ConfigureAwait(false);
            await _dues.RescheduleAllAsync(cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            Gate.Release();
        }
    }
}
