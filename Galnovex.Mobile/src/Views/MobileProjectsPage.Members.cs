namespace Galnovex.Mobile.Views;

public partial class MobileProjectsPage
{
    /// <summary>The project card template needs the page for its resources and button handlers.</summary>
    private sealed partial class ProjectCardTemplate
    {
        internal MobileProjectsPage root = null!;
    }
}
