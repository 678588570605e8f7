using Microsoft.Extensions.DependencyInjection;
using Galnovex.Mobile;
using Galnovex.Mobile.ViewModels;
using Plugin.LocalNotification;
using Galnovex.Sync;
using Microsoft.Maui.Controls;
using Galnovex.Mobile.Services;
using Galnovex.Mobile.Controls;
namespace Galnovex.Mobile.Views;

public partial class MobileHomePage : ContentView, IMobileTab
{
}
