/*
 * Shows the journal list through an injected view model that is also the binding context. Each
 * time the page appears, a non-blank SectionText is pushed into the view model before it loads.
 * Pull-to-refresh and picker changes reload the list, while the create button and entry taps open
 * the journal form with the current section key.
 */
using Galnovex.Mobile.Navigation;
using Galnovex.Mobile.Shared.Models;
using Galnovex.Mobile.Shared.ViewModels;

namespace Galnovex.Mobile.Views;

/// <summary>The journal page's view model, "section" query, filters and entry taps.</summary>
public partial class MobileJournalPage
{
    private readonly MobileJournalViewModel _viewModel;

    public string SectionText { get; set; } = "";

    public MobileJournalPage(MobileJournalViewModel viewModel)
    {
        InitializeComponent();
        _viewModel = viewModel;
        BindingContext = _viewModel;
        // The refresh spinner is turned off only after the load has finished, whether or not the
        // data changed.
        RefreshHost.Command = new Command(async () =>
        {
            await _viewModel.LoadCommand.ExecuteAsync(null);
            RefreshHost.IsRefreshing = false;
        });
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // This runs on every appearing, so returning to the page selects the same section again
        // before the reload.
        if (!string.IsNullOrWhiteSpace(SectionText))
            _viewModel.SelectSection(SectionText);
        await _viewModel.LoadCommand.ExecuteAsync(null);
    }

    private async void OnCreateClicked(object? sender, EventArgs e) =>
        await MobileNavigator.GoToJournalFormAsync(sectionKey: _viewModel.SectionKey);

    /// <summary>Pickers also fire while a load sets their selection; those changes are not reloaded again.</summary>
    private async void OnFilterChanged(object? sender, EventArgs e)
    {
        if (!_viewModel.IsLoading)
            await _viewModel.LoadCommand.ExecuteAsync(null);
    }

    /// <summary>
    /// The section picker reuses the filter handler, so its changes are also skipped while a load
    /// is running.
    /// </summary>
    private void OnSectionChanged(object? sender, EventArgs e) => OnFilterChanged(sender, e);

    private async void OnEntryTapped(object? sender, TappedEventArgs e)
    {
        // The form receives the entry's id, its ISO date and the page's current section key.
        if (e.Parameter is MobileJournalListItem entry)
            await MobileNavigator.GoToJournalFormAsync(entry.Id, entry.EntryDateIso, _viewModel.SectionKey);
    }

    /// <summary>
    /// The template gets this page as its root so it can reach the page's members.
    /// </summary>
    private object LoadEntryTemplate() => new JournalEntryTemplate { root = this }.LoadDataTemplate();

    private sealed partial class JournalEntryTemplate
    {
        internal MobileJournalPage root = null!;
    }
}
