/*
 * Declares a single awaitable hook that runs when a tab is selected.
 */
using System.Threading.Tasks;

namespace Galnovex.Mobile.Controls;

public interface IMobileTab
{
    Task OnSelectedAsync();
}
