/*
 * Holds the account screen's data as init-only objects. AccountBoardReadModel nests one profile,
 * preferences, meta, recovery, sync and stats object and a list of session rows. Each of these
 * starts as a new instance or an empty list, so a screen can read every section without null
 * checks. Two write-data classes carry profile and preference fields the other way, to be saved.
 * Nothing here derives one field from another, so whoever builds these objects must keep related
 * values consistent.
 */
namespace Galnovex.Application.ReadModels;

/// <summary>Account screen: profile, preferences, usage, sessions, recovery key, sync state and record counts.</summary>
public sealed class AccountBoardReadModel
{
    /// <summary>
    /// Defaults to false, so a board built with an empty initializer reads as having no database,
    /// with ErrorMessage left null.
    /// </summary>
    public bool DatabaseFound { get; init; }
    public string? ErrorMessage { get; init; }
    /// <summary>
    /// Defaults to "profile"; any string is accepted, since nothing here checks it.
    /// </summary>
    public string Tab { get; init; } = "profile";
    public AccountProfileReadModel Profile { get; init; } = new();
    public AccountPreferencesReadModel Preferences { get; init; } = new();
    public AccountMetaReadModel Meta { get; init; } = new();
    /// <summary>
    /// Defaults to an empty collection expression, so a user with no sessions gets an empty list,
    /// not null.
    /// </summary>
    public IReadOnlyList<AccountSessionRow> Sessions { get; init; } = [];
    public AccountRecoveryStatusReadModel Recovery { get; init; } = new();
    public AccountSyncSummaryReadModel Sync { get; init; } = new();
    public AccountQuickStatsReadModel Stats { get; init; } = new();
}

/// <summary>The user's profile.</summary>
public sealed class AccountProfileReadModel
{
    public long Id { get; init; }
    public string DisplayName { get; init; } = "";
    public string FirstName { get; init; } = "";
    public string LastName { get; init; } = "";
    /// <summary>
    /// Username, Phone, Company, RoleTitle and AvatarPath may be null, while the names, Email and
    /// DisplayName default to empty strings instead.
    /// </summary>
    public string? Username { get; init; }
    public string Email { get; init; } = "";
    public string? Phone { get; init; }
    public string? Company { get; init; }
    public string? RoleTitle { get; init; }
    /// <summary>
    /// Defaults to an IANA time zone ID and the "es" locale, the same defaults
    /// AccountPreferencesReadModel uses.
    /// </summary>
    public string Timezone { get; init; } = "America/Bogota";
    public string Locale { get; init; } = "es";
    public string? AvatarPath { get; init; }
    /// <summary>
    /// BaseCurrency is an ISO 4217 code, and it is a separate property from
    /// Preferences.BaseCurrency; nothing here keeps the two equal.
    /// </summary>
    public string BaseCurrency { get; init; } = "COP";
    /// <summary>
    /// Not computed from FirstName and LastName here, so it stays empty unless the builder sets it.
    /// </summary>
    public string Initials { get; init; } = "";
}

/// <summary>Display and regional preferences.</summary>
public sealed class AccountPreferencesReadModel
{
    /// <summary>"full" or "abbreviated".</summary>
    public string MoneyDisplay { get; init; } = "full";
    public string BaseCurrency { get; init; } = "COP";
    public string Timezone { get; init; } = "America/Bogota";
    public string Locale { get; init; } = "es";
    public string DateFormat { get; init; } = "d/m/Y";
    public string TimeFormat { get; init; } = "H:i";
    /// <summary>
    /// A .NET culture name, not a pattern string like DateFormat and TimeFormat.
    /// </summary>
    public string NumberFormat { get; init; } = "es-CO";
}

/// <summary>Plan, storage use, time using the app and password age.</summary>
public sealed class AccountMetaReadModel
{
    public string Plan { get; init; } = "";
    public string Version { get; init; } = "";
    public string Database { get; init; } = "";
    public string SyncProvider { get; init; } = "";
    public string LastBackup { get; init; } = "";
    /// <summary>
    /// The byte counts are long, so sizes above 2 GiB fit. The limit defaults to 0, so any division
    /// by it must handle that case.
    /// </summary>
    public long StorageUsedBytes { get; init; }
    public long StorageLimitBytes { get; init; }
    public string StorageLabel { get; init; } = "";
    /// <summary>
    /// Stored on its own and not computed from the byte counts, so it can disagree with them if the
    /// builder sets it inconsistently.
    /// </summary>
    public double StoragePct { get; init; }
    public int DaysUsing { get; init; }
    /// <summary>
    /// Nullable, so an unset age stays distinct from 0 days.
    /// </summary>
    public int? PasswordAgeDays { get; init; }
    /// <summary>
    /// A stored count, not tied to AccountBoardReadModel.Sessions.Count.
    /// </summary>
    public int ActiveSessions { get; init; }
}

/// <summary>One signed-in session of the user.</summary>
public sealed class AccountSessionRow
{
    public string Id { get; init; } = "";
    public bool IsCurrent { get; init; }
    public string Device { get; init; } = "";
    public string Browser { get; init; } = "";
    public string Os { get; init; } = "";
    public string Ip { get; init; } = "";
    public string StartedLabel { get; init; } = "";
    public string StatusLabel { get; init; } = "";
    public string SummaryLabel { get; init; } = "";
}

/// <summary>Whether a recovery key is configured.</summary>
public sealed class AccountRecoveryStatusReadModel
{
    public bool HasKey { get; init; }
    /// <summary>
    /// The default Spanish label says no key is configured, which matches HasKey's false default.
    /// Setting HasKey to true alone leaves this label unchanged.
    /// </summary>
    public string StatusLabel { get; init; } = "Clave de recuperación no configurada";
    public string? CreatedLabel { get; init; }
}

/// <summary>Cloud sync state as shown on the account screen.</summary>
public sealed class AccountSyncSummaryReadModel
{
    public string Mode { get; init; } = "local";
    public string Status { get; init; } = "idle";
    public string ProviderLabel { get; init; } = "Local";
    /// <summary>
    /// Defaults to "Nunca" ("never"), alongside Mode "local" and Status "idle", so an unset summary
    /// shows a local setup that has never synced.
    /// </summary>
    public string LastSyncLabel { get; init; } = "Nunca";
    public string? LastError { get; init; }
}

/// <summary>Record counts of the user.</summary>
public sealed class AccountQuickStatsReadModel
{
    /// <summary>
    /// Each count is 0 unless set.
    /// </summary>
    public int Incomes { get; init; }
    public int Expenses { get; init; }
    public int Debts { get; init; }
    public int Assets { get; init; }
    public int Goals { get; init; }
    public int Projects { get; init; }
}

/// <summary>Profile fields to save; blank optional fields are stored empty.</summary>
public sealed class AccountProfileWriteData
{
    /// <summary>
    /// FirstName and Email cannot be null, while the other text fields can.
    /// </summary>
    public string FirstName { get; init; } = "";
    public string? LastName { get; init; }
    public string? Username { get; init; }
    public string Email { get; init; } = "";
    public string? Phone { get; init; }
    public string? Company { get; init; }
    public string? RoleTitle { get; init; }
    /// <summary>
    /// Nullable here, unlike in AccountPreferencesWriteData, where Timezone and Locale have
    /// defaults.
    /// </summary>
    public string? Timezone { get; init; }
    public string? Locale { get; init; }
    public string? AvatarPath { get; init; }
    public string BaseCurrency { get; init; } = "COP";
}

/// <summary>Preferences to save.</summary>
public sealed class AccountPreferencesWriteData
{
    /// <summary>
    /// Uses the same defaults as AccountPreferencesReadModel, so saving an unchanged default object
    /// writes those values.
    /// </summary>
    public string Timezone { get; init; } = "America/Bogota";
    public string Locale { get; init; } = "es";
    public string DateFormat { get; init; } = "d/m/Y";
    public string TimeFormat { get; init; } = "H:i";
    public string NumberFormat { get; init; } = "es-CO";
    public string BaseCurrency { get; init; } = "COP";
    /// <summary>"full" or "abbreviated".</summary>
    public string MoneyDisplay { get; init; } = "full";
}
