namespace Galnovex.Application.Events;

/// <summary>Raised after the amount display (appearance) settings are saved.</summary>
public static class AppearanceSettingsChanged
{
    public static event EventHandler? Raised;

    public static void Notify() => Raised?.Invoke(null, EventArgs.Empty);
}

/// <summary>Raised after the base currency or exchange-rate settings change.</summary>
public static class CurrencySettingsChanged
{
    public static event EventHandler? Raised;

    public static void Notify() => Raised?.Invoke(null, EventArgs.Empty);
}

/// <summary>Raised after the UI language changes.</summary>
public static class UiLocaleChanged
{
    public static event EventHandler? Raised;

    public static void Notify() => Raised?.Invoke(null, EventArgs.Empty);
}

/// <summary>Raised after an initial-setup catalog (origins, payment methods, suppliers, purposes) changes.</summary>
public static class InitialSetupChanged
{
    public static event EventHandler? Raised;

    public static void Notify() => Raised?.Invoke(null, EventArgs.Empty);
}

/// <summary>Raised after data pulled from the cloud replaced the local data.</summary>
public static class CloudDataImported
{
    public static event EventHandler? Raised;

    public static void Notify() => Raised?.Invoke(null, EventArgs.Empty);
}

/// <summary>Message of a cloud sync failure.</summary>
public sealed class CloudSyncErrorEventArgs : EventArgs
{
    public CloudSyncErrorEventArgs(string message) => Message = message;

    public string Message { get; }
}

/// <summary>Raised when a cloud sync run fails.</summary>
public static class CloudSyncErrorRaised
{
    public static event EventHandler<CloudSyncErrorEventArgs>? Raised;

    public static void Notify(string message) => Raised?.Invoke(null, new CloudSyncErrorEventArgs(message));
}

/// <summary>Decides which sync failures are shown to the user.</summary>
public static class CloudSyncNotificationPolicy
{
    /// <summary>Only failures that carry a message are shown.</summary>
    public static bool ShouldNotifyUser(string? message) => !string.IsNullOrWhiteSpace(message);
}
