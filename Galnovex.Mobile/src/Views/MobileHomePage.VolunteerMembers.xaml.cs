using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using Galnovex.Mobile.Extensions;
using Galnovex.Mobile.Views;
using Galnovex.Mobile.Controls;
using Galnovex.Mobile.Helpers;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Galnovex.Domain;
using Galnovex.Domain.Shared.Messages;
using Galnovex.Domain.Shared.UseCases;
using Galnovex.Infrastructure;
using Galnovex.Mobile.Pages;
using Galnovex.Shared;
using Microsoft.Extensions.DependencyInjection;

namespace Galnovex.Mobile.Views;

public partial class MobileHomePage : ContentView, IMobileTab
{
    public MobileHomePage()
    {
        InitializeComponent();
        
        // Wired in code rather than XAML, so this runs once per page instance.
        LogoutButton.Clicked += OnLogoutClicked;
        
        // Listen for language changes to update displayed names and statuses
        LanguageService.Instance.OnLanguageChanged += OnLanguageChanged;
        
        // Listen for member updates to refresh when data changes from other sources (e.g., private chats)
        // Use GlobalMessageHub to avoid per-recipient registration overhead
        GlobalMessageHub.Instance.Register<MemberUpdatedMessage>(this, async void (r, m) =>
        {
            // The handler is async void, so an exception escaping it would not be observed by any
            // caller; this catch keeps a failed reload from reaching the app as an unhandled
            // error.
            try
            {
                ((MobileHomePage)r).LoadMembersForCurrentEvent();
            }
            catch (Exception ex)
            {
                App.AppConsole?.WriteLine($"[MobileHomePage] Error handling MemberUpdatedMessage: {ex.Message}");
            }
        });
    }

    private ObservableCollection<MemberViewModel> _filteredMembers;
    private bool _isRefreshing;
    private CancellationTokenSource _debounceTokenSource;
    /// <summary>
    /// Debounce delay in milliseconds; 200 means bursts of changes closer together than 0.2 s
    /// collapse into one reload.
    /// </summary>
    private int _debounceDelay = 200;

    private MainPage _mainPage = null;
    private MobileVolunteerConnectionsPage? volunteerConnectionsPage = null;

    public void SetMainPage(MainPage mainPage)
    {
        _mainPage = mainPage;
    }

    /// <summary>
    /// Refreshes member data when a member is updated (e.g., from another device via sync).
    /// </summary>
    public async Task RefreshFromMemberUpdate()
    {
        // Reload members for the current event to pick up any changes
        if (_mainPage != null)
        {
            // Without a main page there is nothing to resolve the current event from, so update
            // notifications arriving before SetMainPage are ignored.
            LoadMembersForCurrentEvent();
        }
    }

    // Called when the tab is selected
    public Task RefreshAsync()
    {
        // Tab selection is skipped while a refresh is already running, and before SetMainPage has
        // been called there is no event context to load from.
        if (_mainPage != null && !_isRefreshing)
        {
            LoadMembersForCurrentEvent();
        }
        return Task.CompletedTask;
    }
    public void SetVolunteerConnectionsPage(MobileVolunteerConnectionsPage page)
    {
        volunteerConnectionsPage = page;
    }
}
