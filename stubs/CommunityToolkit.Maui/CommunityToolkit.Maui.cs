// Stand-in for the CommunityToolkit.Maui package, which the package registry does not serve.
// Only what the app calls: the builder hook (MauiProgram), Snackbar (Controls/MobileSnackbar),
// speech-to-text (Infrastructure/Voice/MobileVoiceSpeechCapture), TouchBehavior
// (Views/MobileVoiceQuickEntryPage) and the file saver (006 Infrastructure/MobileReportSaveHelper).
// Speech recognition is a device feature: here it reports "not available". The snackbar shows
// nothing and completes. The file saver really writes the file, into GALNOVEX365_SAVE_DIR or,
// when unset, <temp>/galnovex-saved.
using System.Globalization;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Hosting;

namespace CommunityToolkit.Maui
{
    public static class AppBuilderExtensions
    {
        /// <summary>Nothing to register off-device; returns the builder.</summary>
        public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder) => builder;
    }
}

namespace CommunityToolkit.Maui.Core
{
    public interface ISnackbar
    {
        Task Show(CancellationToken token = default);
    }

    public sealed class SnackbarOptions
    {
        public CornerRadius CornerRadius { get; set; }
        public Color? BackgroundColor { get; set; }
        public Color? TextColor { get; set; }
        public Color? ActionButtonTextColor { get; set; }
        public double CharacterSpacing { get; set; }
    }

    public enum TouchStatus { Started, Canceled, Completed }

    public sealed class TouchStatusChangedEventArgs(TouchStatus status) : EventArgs
    {
        public TouchStatus Status { get; } = status;
    }
}

namespace CommunityToolkit.Maui.Alerts
{
    using CommunityToolkit.Maui.Core;

    /// <summary>A snackbar that shows nothing: Show completes at once and the action never runs.</summary>
    public sealed class Snackbar : ISnackbar
    {
        public static ISnackbar Make(string message, Action? action = null, string actionButtonText = "OK",
            TimeSpan? duration = null, SnackbarOptions? visualOptions = null) => new Snackbar();

        public Task Show(CancellationToken token = default) => Task.CompletedTask;
    }
}

namespace CommunityToolkit.Maui.Behaviors
{
    using CommunityToolkit.Maui.Core;

    /// <summary>
    /// No touch input exists off-device. A tap on the attached view (a TapGestureRecognizer the
    /// behaviour adds) counts as a press and release: Started, then Completed.
    /// </summary>
    public sealed class TouchBehavior : Behavior<View>
    {
        private readonly TapGestureRecognizer _tap = new();

        public TouchBehavior() => _tap.Tapped += (_, _) =>
        {
            CurrentTouchStatusChanged?.Invoke(this, new(TouchStatus.Started));
            CurrentTouchStatusChanged?.Invoke(this, new(TouchStatus.Completed));
        };

        public double PressedOpacity { get; set; } = 1;
        public double PressedScale { get; set; } = 1;
        public bool ShouldMakeChildrenInputTransparent { get; set; }

        public event EventHandler<TouchStatusChangedEventArgs>? CurrentTouchStatusChanged;

        protected override void OnAttachedTo(View bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.GestureRecognizers.Add(_tap);
        }

        protected override void OnDetachingFrom(View bindable)
        {
            bindable.GestureRecognizers.Remove(_tap);
            base.OnDetachingFrom(bindable);
        }
    }
}

namespace CommunityToolkit.Maui.Views
{
    /// <summary>Present so <c>using CommunityToolkit.Maui.Views;</c> resolves; nothing opens it.</summary>
    public class Popup : ContentView
    {
    }
}

namespace CommunityToolkit.Maui.Media
{
    public sealed class SpeechToTextOptions
    {
        public CultureInfo Culture { get; set; } = CultureInfo.CurrentCulture;
        public bool ShouldReportPartialResults { get; set; }
    }

    public sealed class SpeechToTextResult(string? text, Exception? exception)
    {
        public string? Text { get; } = text;
        public Exception? Exception { get; } = exception;
    }

    public sealed class SpeechToTextRecognitionResultUpdatedEventArgs(string recognitionResult) : EventArgs
    {
        public string RecognitionResult { get; } = recognitionResult;
    }

    public sealed class SpeechToTextRecognitionResultCompletedEventArgs(SpeechToTextResult recognitionResult) : EventArgs
    {
        public SpeechToTextResult RecognitionResult { get; } = recognitionResult;
    }

    public interface ISpeechToText
    {
        event EventHandler<SpeechToTextRecognitionResultUpdatedEventArgs> RecognitionResultUpdated;
        event EventHandler<SpeechToTextRecognitionResultCompletedEventArgs> RecognitionResultCompleted;
        Task<bool> RequestPermissions(CancellationToken cancellationToken = default);
        Task StartListenAsync(SpeechToTextOptions options, CancellationToken cancellationToken = default);
        Task StopListenAsync(CancellationToken cancellationToken = default);
    }

    public static class SpeechToText
    {
        public static ISpeechToText Default { get; } = new Unavailable();

        /// <summary>No speech engine here: permission is refused, listening fails, no result events fire.</summary>
        private sealed class Unavailable : ISpeechToText
        {
            public event EventHandler<SpeechToTextRecognitionResultUpdatedEventArgs> RecognitionResultUpdated { add { } remove { } }
            public event EventHandler<SpeechToTextRecognitionResultCompletedEventArgs> RecognitionResultCompleted { add { } remove { } }

            public Task<bool> RequestPermissions(CancellationToken cancellationToken = default) => Task.FromResult(false);

            public Task StartListenAsync(SpeechToTextOptions options, CancellationToken cancellationToken = default) =>
                Task.FromException(new NotSupportedException("Speech recognition is not available on this device."));

            public Task StopListenAsync(CancellationToken cancellationToken = default) => Task.CompletedTask;
        }
    }
}

namespace CommunityToolkit.Maui.Storage
{
    public sealed record FileSaverResult(string? FilePath, Exception? Exception)
    {
        public bool IsSuccessful => Exception is null && FilePath is not null;
    }

    public interface IFileSaver
    {
        Task<FileSaverResult> SaveAsync(string fileName, Stream stream, CancellationToken cancellationToken = default);
    }

    /// <summary>
    /// Writes the stream to <c>fileName</c> (its name part only) in the folder named by
    /// GALNOVEX365_SAVE_DIR, or <c>&lt;temp&gt;/galnovex-saved</c>; an existing file is replaced.
    /// </summary>
    public sealed class FileSaver : IFileSaver
    {
        public static IFileSaver Default { get; } = new FileSaver();

        public async Task<FileSaverResult> SaveAsync(string fileName, Stream stream, CancellationToken cancellationToken = default)
        {
            try
            {
                var dir = Environment.GetEnvironmentVariable("GALNOVEX365_SAVE_DIR");
                if (string.IsNullOrWhiteSpace(dir))
                    dir = Path.Combine(Path.GetTempPath(), "galnovex-saved");
                Directory.CreateDirectory(dir);
                var path = Path.Combine(dir, Path.GetFileName(fileName));
                await using (var file = File.Create(path))
                    await stream.CopyToAsync(file, cancellationToken).ConfigureAwait(false);
                return new FileSaverResult(path, null);
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                return new FileSaverResult(null, ex);
            }
        }
    }
}
