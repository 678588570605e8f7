using CommunityToolkit.Mvvm.ComponentModel;

namespace Galnovex.Mobile.Shared.ViewModels;

/// <summary>Base of the mobile view models: change notification plus the busy and error state their pages bind.</summary>
public abstract partial class MobileViewModelBase : ObservableObject
{
    [ObservableProperty] private bool isLoading;
    [ObservableProperty] private string? errorMessage;
}
