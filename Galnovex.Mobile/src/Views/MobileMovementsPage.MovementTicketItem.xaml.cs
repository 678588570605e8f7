/*
 * Defines a private nested item type inside MobileMovementsPage that has only an empty
 * constructor.
 */
using Galnovex.Mobile.Controls;
using Microsoft.Maui.Controls;

namespace Galnovex.Mobile.Views;

public partial class MobileMovementsPage : ContentView, IMobileTab
{
    private sealed partial class MovementTicketItem
    {
        /// <summary>
        /// Runs no code, so creating an item has no side effects.
        /// </summary>
        public MovementTicketItem()
        {
        }
    }
}
