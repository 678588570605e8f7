using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.DependencyInjection;
using Galnovex.Mobile.Controls;
using Galnovex.Mobile.Models;
using Galnovex.Mobile.ViewModels;

namespace Galnovex.Mobile.Views;

public partial class MobileHomePage : ContentView, IMobileTab
{
    private sealed partial class HomeState;
}
