using Microsoft.Maui.Controls;
using Galnovex.Mobile.Controls;

namespace Galnovex.Mobile.Views;

public partial class MobileHomePage : ContentView, IMobileTab
{
}
