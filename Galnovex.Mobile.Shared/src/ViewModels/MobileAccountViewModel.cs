/*
 * Runs the account screen. LoadAsync fetches the board for the user and copies its profile and
 * preference values into editable properties. Each form command runs through Act, which raises
 * IsSaving, runs the use case and, unless told not to, reloads the board before showing the
 * returned confirmation. The Tab value decides which panel is visible and is also sent with each
 * load. DeleteAccountAsync is used directly by the page rather than through Act.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Galnovex.Application.Abstractions;
using Galnovex.Application.Localization;
using Galnovex.Application.Localization.UiStrings;
using Galnovex.Application.ReadModels;
using Galnovex.Application.UseCases;
using Galnovex.Mobile.Shared.Infrastructure;

namespace Galnovex.Mobile.Shared.ViewModels;

/// <summary>
/// The account screen (profile, security, sessions, preferences) read through <see cref="LoadAccountBoard"/>;
/// its forms save through the account use cases for the signed-in user.
/// </summary>
public sealed partial class MobileAccountViewModel : MobileViewModelBase
{
    private readonly LoadAccountBoard _load;
    private readonly SaveAccountProfile _saveProfile;
    private readonly SaveAccountPreferences _savePreferences;
    private readonly ChangeAccountPassword _changePassword;
    private readonly LogoutOtherAccountSessions _logoutOthers;
    private readonly ExportAccountData _export;
    private readonly DeleteAccount _delete;
    private readonly IAuthSession _session;

    /// <summary>
    /// A change to Tab raises change notifications for the four Is*Tab flags, so the visible panel
    /// switches with it.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsProfileTab), nameof(IsSecurityTab), nameof(IsSessionsTab), nameof(IsPreferencesTab))]
    private string tab = "profile";
    [ObservableProperty] private AccountBoardReadModel board = new();
    [ObservableProperty] private string? flashMessage;
    [ObservableProperty] private bool isSaving;
    [ObservableProperty] private bool hasNoSessions;
    [ObservableProperty] private string firstName = "";
    [ObservableProperty] private string lastName = "";
    [ObservableProperty] private string username = "";
    [ObservableProperty] private string email = "";
    [ObservableProperty] private string phone = "";
    [ObservableProperty] private string company = "";
    [ObservableProperty] private string roleTitle = "";
    [ObservableProperty] private string baseCurrency = "COP";
    [ObservableProperty] private string locale = "es";
    [ObservableProperty] private string timezone = "";
    [ObservableProperty] private string dateFormat = "";
    [ObservableProperty] private string timeFormat = "";
    [ObservableProperty] private string numberFormat = "";
    [ObservableProperty] private bool abbreviatedAmounts;
    [ObservableProperty] private string currentPassword = "";
    [ObservableProperty] private string newPassword = "";
    [ObservableProperty] private string confirmPassword = "";
    [ObservableProperty] private string deletePassword = "";

    public bool IsProfileTab => Tab == "profile";
    public bool IsSecurityTab => Tab == "security";
    public bool IsSessionsTab => Tab == "sessions";
    /// <summary>
    /// "sync" and "privacy" have no panel of their own and show the preferences panel.
    /// </summary>
    public bool IsPreferencesTab => Tab is "preferences" or "sync" or "privacy";

    public MobileAccountViewModel(LoadAccountBoard load, SaveAccountProfile saveProfile, SaveAccountPreferences savePreferences,
        ChangeAccountPassword changePassword, LogoutOtherAccountSessions logoutOthers, ExportAccountData export, DeleteAccount delete, IAuthSession session)
    {
        _load = load;
        _saveProfile = saveProfile;
        _savePreferences = savePreferences;
        _changePassword = changePassword;
        _logoutOthers = logoutOthers;
        _export = export;
        _delete = delete;
        _session = session;
    }

    /// <summary>
    /// Falls back to user 1 when the session has no id or a non-positive one; for example, an id of
    /// 0 becomes 1.
    /// </summary>
    private long UserId => _session.UserId is { } id && id > 0 ? id : 1;

    /// <summary>Maps any tab name to one the account screen knows; unknown names give "profile".</summary>
    public static string NormalizeTab(string? tab)
    {
        // Input " Security " becomes "security", while null, "" or any unknown name becomes
        // "profile".
        var t = (tab ?? "").Trim().ToLowerInvariant();
        return t is "security" or "sessions" or "preferences" or "sync" or "privacy" ? t : "profile";
    }

    [RelayCommand]
    private Task LoadAsync(CancellationToken ct) => RunAsync(async () =>
    {
        Board = await _load.ExecuteAsync(UserId, Tab, ct: ct);
        // A board error message is turned into an exception so that RunAsync handles it, and the
        // fields below keep their earlier values.
        if (Board.ErrorMessage is { Length: > 0 } error)
            throw new InvalidOperationException(error);
        var p = Board.Profile;
        (FirstName, LastName, Username, Email) = (p.FirstName, p.LastName, p.Username ?? "", p.Email);
        (Phone, Company, RoleTitle) = (p.Phone ?? "", p.Company ?? "", p.RoleTitle ?? "");
        var f = Board.Preferences;
        (BaseCurrency, Locale, Timezone) = (f.BaseCurrency, f.Locale, f.Timezone);
        (DateFormat, TimeFormat, NumberFormat) = (f.DateFormat, f.TimeFormat, f.NumberFormat);
        // Only the exact value "abbreviated" turns the switch on; any other value counts as full.
        AbbreviatedAmounts = f.MoneyDisplay == "abbreviated";
        HasNoSessions = Board.Sessions.Count == 0;
    });

    [RelayCommand]
    private Task SelectTabAsync(string? tab)
    {
        Tab = NormalizeTab(tab);
        // Clears both messages so a confirmation or error from one tab does not appear on another.
        ErrorMessage = FlashMessage = null;
        return Task.CompletedTask;
    }

    [RelayCommand]
    private Task SaveProfileAsync(CancellationToken ct) => Act(async () =>
    {
        // Timezone, locale and currency are taken from the loaded profile, not from the editable
        // preference fields, so saving the profile does not change them.
        var p = Board.Profile;
        await _saveProfile.ExecuteAsync(UserId, new AccountProfileWriteData
        {
            FirstName = FirstName, LastName = LastName, Username = Username, Email = Email, Phone = Phone, Company = Company,
            RoleTitle = RoleTitle, Timezone = p.Timezone, Locale = p.Locale, BaseCurrency = p.BaseCurrency,
        }, ct);
        return GalnovexLocale.T("account.profileSaved", "Perfil guardado.");
    }, ct);

    [RelayCommand]
    private Task SavePreferencesAsync(CancellationToken ct) => Act(async () =>
    {
        await _savePreferences.ExecuteAsync(UserId, new AccountPreferencesWriteData
        {
            BaseCurrency = BaseCurrency.Trim().ToUpperInvariant(), Locale = Locale.Trim(), Timezone = Timezone.Trim(), DateFormat = DateFormat.Trim(),
            TimeFormat = TimeFormat.Trim(), NumberFormat = NumberFormat.Trim(), MoneyDisplay = AbbreviatedAmounts ? "abbreviated" : "full",
        }, ct);
        return GalnovexLocale.T("account.preferencesSaved", "Preferencias guardadas.");
    }, ct);

    [RelayCommand]
    private Task ChangePasswordAsync(CancellationToken ct) => Act(async () =>
    {
        // Mismatched confirmation fails here, before the use case is called, so the server sees no
        // attempt.
        if (NewPassword != ConfirmPassword)
            throw new InvalidOperationException(AccountUiStrings.PasswordMismatch);
        await _changePassword.ExecuteAsync(UserId, CurrentPassword, NewPassword, ct);
        // The password fields are cleared only after the change succeeds; on a failure the
        // exception skips this line and the input stays.
        CurrentPassword = NewPassword = ConfirmPassword = "";
        return AccountUiStrings.PasswordUpdated;
    }, ct);

    [RelayCommand]
    private Task LogoutOtherSessionsAsync(CancellationToken ct) => Act(async () =>
    {
        await _logoutOthers.ExecuteAsync(UserId, null, ct);
        return AccountUiStrings.LogoutOthersDone;
    }, ct);

    /// <summary>Writes the profile and record counts as JSON and hands the file to the system save dialog.</summary>
    [RelayCommand]
    private Task ExportDataAsync(CancellationToken ct) => Act(async () =>
    {
        var json = await _export.ExecuteAsync(UserId, ct);
        // The name is built from local time using the pattern
        // galnovex365-cuenta-yyyyMMdd-HHmm.json.
        var name = $"galnovex365-cuenta-{DateTime.Now:yyyyMMdd-HHmm}.json";
        var saved = await MobileReportSaveHelper.SaveTextAsync(name, json, cancellationToken: ct);
        // When the helper returns no path, the message falls back to the file name. The reload is
        // skipped because exporting changes nothing on the board.
        return string.Format(MobileViewModelUiStrings.SavedPath, saved ?? name);
    }, ct, reload: false);

    /// <summary>Deletes the account after checking the password; returns whether it was deleted (the page then signs out).</summary>
    public async Task<bool> DeleteAccountAsync(CancellationToken ct = default)
    {
        // Clears the confirmation first so that only the outcome of the delete attempt is visible;
        // IsSaving follows the run.
        FlashMessage = null;
        return await RunAsync(() => _delete.ExecuteAsync(UserId, DeletePassword, ct), b => IsSaving = b);
    }

    /// <summary>
    /// Any earlier confirmation is cleared first. A failed action returns early, so no reload
    /// happens and no confirmation is set. On success the message is set only after the reload
    /// finishes, so it appears together with the refreshed values.
    /// </summary>
    private async Task Act(Func<Task<string>> action, CancellationToken ct, bool reload = true)
    {
        FlashMessage = null;
        string? message = null;
        if (!await RunAsync(async () => message = await action(), b => IsSaving = b))
            return;
        if (reload)
            await LoadAsync(ct);
        FlashMessage = message;
    }
}
