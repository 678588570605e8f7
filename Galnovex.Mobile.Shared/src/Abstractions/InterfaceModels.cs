/*
 * Contracts that shared mobile code uses to reach platform services: opening a form prefilled from
 * voice, rebuilding local reminders for dues and habits, copying text, opening URLs and capturing
 * speech. Speech capture is event driven: partial text arrives through PartialTextUpdated, and the
 * final outcome arrives as a VoiceSpeechCaptureResult through CaptureCompleted.
 */
using Galnovex.Mobile.Shared;
using Galnovex.Mobile.Shared.Voice;
using Galnovex.Domain.Finance;

namespace Galnovex.Mobile.Shared.Abstractions;

public interface IVoiceFormNavigator
{
    Task OpenFormAsync(VoiceFormPrefill prefill);
}

/// <summary>Reconstruye notificaciones locales al iniciar, cambiar fecha o volver a primer plano.</summary>
public interface IMobileReminderCoordinator
{
    Task ScheduleAllAsync(CancellationToken cancellationToken = default);
}

public interface IDueReminderScheduler
{
    Task RescheduleAllAsync(CancellationToken cancellationToken = default);
}

public interface IHabitReminderScheduler
{
    Task RescheduleAllAsync(CancellationToken cancellationToken = default);

    Task SyncHabitAsync(
        long habitId,
        string habitName,
        HabitPlanningData planning,
        bool isArchived,
        CancellationToken cancellationToken = default);

    Task CancelHabitAsync(long habitId, CancellationToken cancellationToken = default);

    Task<bool> ScheduleSoundSmokeTestAsync(CancellationToken cancellationToken = default);
}

public interface IMobileSystemActions
{
    Task CopyTextAsync(string text, CancellationToken cancellationToken = default);
    Task OpenUrlAsync(string url, CancellationToken cancellationToken = default);
}

public sealed class VoiceSpeechCaptureResult
{
    public string? Text { get; init; }

    public string? ErrorMessage { get; init; }

    /// <summary>
    /// Success needs both a blank error message and non-blank text. For example, Text "hola" with
    /// an empty ErrorMessage succeeds, while whitespace-only text fails even when no error is set.
    /// </summary>
    public bool IsSuccessful => string.IsNullOrWhiteSpace(ErrorMessage) && !string.IsNullOrWhiteSpace(Text);
}

public interface IVoiceSpeechCapture
{
    /// <summary>
    /// Each raised value is the recognized text so far, before CaptureCompleted reports the final
    /// result.
    /// </summary>
    event EventHandler<string>? PartialTextUpdated;

    event EventHandler<VoiceSpeechCaptureResult>? CaptureCompleted;

    Task<bool> RequestPermissionsAsync(CancellationToken cancellationToken = default);

    Task StartAsync(CancellationToken cancellationToken = default);

    Task StopAsync(CancellationToken cancellationToken = default);

    Task AbortAsync(CancellationToken cancellationToken = default);
}
