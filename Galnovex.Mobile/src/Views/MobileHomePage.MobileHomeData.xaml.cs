/*
 * Declares a private sealed nested class inside the home page view, giving it only an empty
 * parameterless constructor.
 */
using System.Runtime.CompilerServices;
using Galnovex.Mobile.Controls;
using Galnovex.Mobile.Shared.Contracts;
using Galnovex.Application.Models;
using Galnovex.Mobile.Models;
using Galnovex.Application.Services;
using Galnovex.Mobile.Shared.Services;
using Microsoft.Maui.Controls.PlatformConfiguration;

namespace Galnovex.Mobile.Views;

public partial class MobileHomePage : ContentView, IMobileTab
{
    private sealed partial class MobileHomeData
    {
        /// <summary>
        /// Takes no arguments and runs no statements, so callers can create instances without
        /// setup.
        /// </summary>
        public MobileHomeData()
        {
        }
    }
}
