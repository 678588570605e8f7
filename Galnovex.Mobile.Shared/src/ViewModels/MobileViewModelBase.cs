using CommunityToolkit.Mvvm.ComponentModel;

namespace Galnovex.Mobile.Shared.ViewModels;

/// <summary>Base of the mobile view models: change notification plus the busy and error state their pages bind.</summary>
public abstract partial class MobileViewModelBase : ObservableObject
{
    [ObservableProperty] private bool isLoading;
    [ObservableProperty] private string? errorMessage;

    /// <summary>
    /// Runs one piece of page work: clears the error, raises the busy flag (IsLoading unless
    /// another setter is given) and shows any exception's message as ErrorMessage. Returns whether
    /// the work finished without throwing.
    /// </summary>
    protected async Task<bool> RunAsync(Func<Task> work, Action<bool>? busy = null)
    {
        busy ??= b => IsLoading = b;
        ErrorMessage = null;
        busy(true);
        try
        {
            await work();
            return true;
        }
        catch (Exception ex)
        {
            ErrorMessage = ex.Message;
            return false;
        }
        finally
        {
            busy(false);
        }
    }
}
