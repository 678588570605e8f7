using Galnovex.Mobile.Controls;
using Galnovex.Mobile.Models;
using Galnovex.Mobile.Services;
using CommunityToolkit.Mvvm.Input;

#nullable disable
#pragma warning disable CS0436

namespace Galnovex.Mobile.Views;

public partial class MobileHomePage : ContentView, IMobileTab
{
}
