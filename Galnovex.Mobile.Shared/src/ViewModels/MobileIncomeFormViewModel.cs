using CommunityToolkit.Mvvm.ComponentModel;

namespace Galnovex.Mobile.Shared.ViewModels;

/// <summary>The income form; voice prefill writes its amount and description.</summary>
public sealed partial class MobileIncomeFormViewModel : MobileViewModelBase
{
    [ObservableProperty] private string amountText = "";
    [ObservableProperty] private string description = "";
}
