using CommunityToolkit.Mvvm.ComponentModel;

namespace Galnovex.Mobile.Shared.ViewModels;

/// <summary>The debt form; voice prefill writes its principal, remaining balance, creditor and notes.</summary>
public sealed partial class MobileDebtFormViewModel : MobileViewModelBase
{
    [ObservableProperty] private string principalText = "";
    [ObservableProperty] private string remainingText = "";
    [ObservableProperty] private string creditor = "";
    [ObservableProperty] private string notes = "";
}
