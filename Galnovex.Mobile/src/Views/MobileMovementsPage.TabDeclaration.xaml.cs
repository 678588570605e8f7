using Galnovex.Mobile.Controls;

namespace Galnovex.Mobile.Views;

/// <summary>
/// Movements tab of the mobile app.
/// </summary>
public partial class MobileMovementsPage : ContentView, IMobileTab
{
}
