using CommunityToolkit.Mvvm.ComponentModel;

namespace Galnovex.Mobile.Shared.ViewModels;

/// <summary>The expense form; voice prefill writes its amount and description.</summary>
public sealed partial class MobileExpenseFormViewModel : MobileViewModelBase
{
    [ObservableProperty] private string amountText = "";
    [ObservableProperty] private string description = "";
}
