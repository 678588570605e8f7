using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace Galnovex.Mobile.Views;

/// <summary>
/// Projects view for the mobile app.
/// </summary>
public partial class MobileProjectsPage : ContentPage
{
    private sealed partial class ProjectCardTemplate
    {
        /// <summary>
        /// Explicit empty constructor; it sets no state.
        /// </summary>
        public ProjectCardTemplate()
        {
        }
    }
}
