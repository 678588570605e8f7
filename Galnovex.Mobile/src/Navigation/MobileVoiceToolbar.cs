/*
 * Adds a primary "Voz" toolbar button that opens the voice quick-entry screen. Each call adds
 * another button, so attach it once per page.
 */
using Galnovex.Mobile.Navigation;

namespace Galnovex.Mobile.Navigation;

/// <summary>Barra superior con micrófono de voz en páginas principales.</summary>
public static class MobileVoiceToolbar
{
    public static void Attach(ContentPage page)
    {
        page.ToolbarItems.Add(new ToolbarItem
        {
            Text = "Voz",
            Order = ToolbarItemOrder.Primary,
            Priority = 0,
            Command = new Command(async () => await MobileNavigator.GoToVoiceQuickEntryAsync().ConfigureAwait(true)),
        });
    }
}
