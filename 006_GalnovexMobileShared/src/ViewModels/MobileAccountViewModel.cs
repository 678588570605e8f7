using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Galnovex.Application.ReadModels;
using Galnovex.Application.UseCases;

namespace Galnovex.Mobile.Shared.ViewModels;

/// <summary>The account screen (profile, security/sessions, preferences) read through <see cref="LoadAccountBoard"/>.</summary>
public sealed partial class MobileAccountViewModel : MobileViewModelBase
{
    private readonly LoadAccountBoard _load;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsProfileTab), nameof(IsSecurityTab), nameof(IsPreferencesTab))]
    private string tab = "profile";
    [ObservableProperty] private AccountBoardReadModel board = new();

    public bool IsProfileTab => Tab == "profile";
    public bool IsSecurityTab => Tab is "security" or "sessions";
    public bool IsPreferencesTab => Tab is "preferences" or "sync" or "privacy";

    public MobileAccountViewModel(LoadAccountBoard load) => _load = load;

    /// <summary>Maps any tab name to one the account screen knows; unknown names give "profile".</summary>
    public static string NormalizeTab(string? tab)
    {
        var t = (tab ?? "").Trim().ToLowerInvariant();
        return t is "security" or "sessions" or "preferences" or "sync" or "privacy" ? t : "profile";
    }

    [RelayCommand]
    private Task LoadAsync(CancellationToken ct) => RunAsync(async () =>
    {
        Board = await _load.ExecuteAsync(tab: Tab, ct: ct);
        if (Board.ErrorMessage is { Length: > 0 } error)
            throw new InvalidOperationException(error);
    });

    [RelayCommand]
    private Task SelectTabAsync(string? tab)
    {
        Tab = NormalizeTab(tab);
        return Task.CompletedTask;
    }
}
