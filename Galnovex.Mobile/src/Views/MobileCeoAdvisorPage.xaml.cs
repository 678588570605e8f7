/*
 * Handles a tap on an advisor action button: it either shows a choice sheet of the action's
 * options and runs the one picked, or runs the action's own command.
 */
using Galnovex.Mobile.Services;
using Microsoft.Maui.Controls;

namespace Galnovex.Mobile.Views;

public partial class MobileCeoAdvisorPage
{
    /// <summary>
    /// Null until the first tap, so the preference lookup runs at most once per page instance.
    /// </summary>
    private bool? _prefersChoiceDialogs;

    private async void OnActionClicked(object? sender, EventArgs e)
    {
        if (sender is not Button { CommandParameter: CeoAdvisorAction action })
            return;

        if (_prefersChoiceDialogs is null)
            _prefersChoiceDialogs = await Services.MobileUxPreferenceService.GetCeoPrefersChoiceDialogsAsync();

        if (_prefersChoiceDialogs == true && !string.IsNullOrWhiteSpace(action.ChoiceDialogTitle) && action.ChoiceOptions.Count > 0)
        {
            var labels = action.ChoiceOptions.Select(o => o.Label).ToArray();
            var pick = await DisplayActionSheet(action.ChoiceDialogTitle!, MobileStr.Cancel, null, labels);
            // A dismissed sheet or Cancel ends the tap without running anything.
            if (string.IsNullOrEmpty(pick) || pick == MobileStr.Cancel)
                return;
            var chosen = action.ChoiceOptions.FirstOrDefault(o => o.Label == pick);
            if (chosen is not null)
                await (chosen.Start?.Invoke(this) ?? chosen.Command.ExecuteAsync(null));
            return;
        }

        await action.Command.ExecuteAsync(null);
    }
}
