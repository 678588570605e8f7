using CommunityToolkit.Mvvm.Input;
using Galnovex.Application.Localization.UiStrings;

namespace Galnovex.Mobile.Services;

/// <summary>One choice of a CEO advisor action sheet: its label and what it runs.</summary>
public sealed record CeoAdvisorChoice(string Label, IAsyncRelayCommand Command, Func<Page, Task>? Start = null);

/// <summary>An action of a CEO advisor card: its command, or a sheet of choices when the user prefers dialogs.</summary>
public sealed record CeoAdvisorAction(IAsyncRelayCommand Command, string? ChoiceDialogTitle, IReadOnlyList<CeoAdvisorChoice> ChoiceOptions);

/// <summary>Small interaction preferences of the phone app, kept in the device preferences.</summary>
public static class MobileUxPreferenceService
{
    private const string CeoChoiceDialogsKey = "galnovex.mobile.ceo.choice_dialogs";

    /// <summary>Whether CEO card actions open a sheet of choices (the default) instead of running at once.</summary>
    public static Task<bool> GetCeoPrefersChoiceDialogsAsync() => Task.FromResult(Preferences.Default.Get(CeoChoiceDialogsKey, true));
}

/// <summary>Short texts shared by the phone app's pages.</summary>
public static class MobileStr
{
    public static string Cancel => CommonUiStrings.Cancel;
}
