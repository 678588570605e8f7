using Galnovex.Mobile.Controls;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;

namespace Galnovex.Mobile.Views;

/// <summary>
/// Mobile Home Page with Quick Stats, Income vs Expenses Trend, and Upcoming Milestones
/// </summary>
public partial class MobileHomePage : ContentView, IMobileTab
{

}
