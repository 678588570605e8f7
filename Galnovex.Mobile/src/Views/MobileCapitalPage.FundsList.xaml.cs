/*
 * Handlers here only raise events, so whatever subscribes decides how accounting opens or which
 * tab shows.
 */
using Galnovex.Mobile.Controls;

namespace Galnovex.Mobile.Views;

public partial class MobileCapitalPage : ContentView, IMobileTab
{
    public event Action<int>? OpenTabRequested;
    public event Action? OpenAccountingRequested;
    public event Action? RefreshAccountingRequested;
    public event Action<Task>? FeedbackRequested;

    public MobileCapitalPage()
    {
        InitializeComponent();
    }

    void OnCreateFundClicked(object? sender, EventArgs e)
    {
        OpenAccountingRequested?.Invoke();
    }

    void OnAssignFirstPendingClicked(object? sender, EventArgs e)
    {
        // Requests tab index 2; with no subscriber, the null-conditional call does nothing.
        OpenTabRequested?.Invoke(2);
    }
}
