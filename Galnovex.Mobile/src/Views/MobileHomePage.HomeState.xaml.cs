/*
 * Nests a private sealed class inside MobileHomePage, reachable only from that page, with a public
 * parameterless constructor.
 */
using Galnovex.Mobile.Controls;
using Galnovex.Mobile.Localization;
using Galnovex.Mobile.Services;
using Galnovex.Mobile.ViewModels;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Color = Microsoft.Maui.Graphics.Color;

namespace Galnovex.Mobile.Views;

public partial class MobileHomePage : ContentView, IMobileTab
{
    private sealed partial class HomeState
    {
        /// <summary>
        /// The body is empty, so any field initializers declared on the class are the only setup
        /// that runs.
        /// </summary>
        public HomeState()
        {
        }
    }
}
