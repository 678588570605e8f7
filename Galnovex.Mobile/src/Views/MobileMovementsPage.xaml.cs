/*
 * Declares the movements page as a partial ContentView that implements IMobileTab, and nests a
 * private sealed partial class inside it.
 */
using Galnovex.Application.DTOs;
using Galnovex.Application.ViewModels.Movements;
using Galnovex.Mobile.Controls;
using Galnovex.Mobile.Extensions;
using Galnovex.Mobile.Services;
using Galnovex.Mobile.Shared.Services;
using Galnovex.Mobile.UI.Core;
using Galnovex.Mobile.ViewModels;
using Galnovex.Domain.Entities.Operations;
using Galnovex.Sync.Interfaces;
using Microsoft.Maui.Controls;
using System.Runtime.CompilerServices;

namespace Galnovex.Mobile.Views;

public partial class MobileMovementsPage : ContentView, IMobileTab
{
    private sealed partial class me
    {
        /// <summary>
        /// The parameterless constructor has an empty body and runs no setup of its own.
        /// </summary>
        public me()
        {
        }
    }
}
