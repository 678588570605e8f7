/*
 * Drives the goal form, the contribution view model and the goals list on a fresh ScreenHost.
 * Progress is derived from current over target, and saved amounts and dates are read back through
 * the edit form. The second test walks through each refusal message, archives the goal and checks
 * that archived goals are hidden from the list and from contributions until restored. The expected
 * messages come from GalnovexLocale.T, so they follow the active locale.
 */
using Galnovex.Application.Localization;
using Galnovex.Application.Localization.UiStrings;
using Galnovex.Mobile.Shared.ViewModels;
using Galnovex.Tests.Host;

namespace Galnovex.Tests.Screens;

/// <summary>Goals as a user drives them: the goal form, a contribution, the goals list with its progress.</summary>
[Collection(nameof(AppStartCollection))]
public sealed class GoalTests
{
    [Fact]
    public void A_goal_is_created_receives_a_contribution_and_the_list_shows_its_progress()
    {
        using var app = new ScreenHost();
        var form = app.Get<MobileGoalFormViewModel>();
        app.Run(() => form.LoadAsync(null));
        // The title is typed with surrounding spaces, and the list shows it trimmed as "Viaje".
        form.Title = "  Viaje ";
        form.TargetText = "1000000";
        form.CurrentText = "100000";
        form.HasTargetDate = true;
        form.TargetDate = new DateTime(2027, 6, 30);
        app.Run(() => form.SaveCommand.ExecuteAsync(null));
        Assert.Null(form.ErrorMessage);
        // After a save, the form is in edit mode and offers archive and delete.
        Assert.True(form.ShowArchive && form.ShowDelete);

        var list = app.Get<MobileGoalsListViewModel>();
        app.Run(() => list.LoadCommand.ExecuteAsync(null));
        var goal = Assert.Single(list.Goals);
        // 100,000 of 1,000,000 gives 10 percent, and the goal counts as one active goal.
        Assert.Equal(("Viaje", 10d, 1), (goal.Title, goal.ProgressPercent, list.ActiveCount));

        var contribution = app.Get<MobileGoalContributionViewModel>();
        app.Run(() => contribution.LoadAsync(goal.Id));
        Assert.Equal(goal.Id, contribution.SelectedGoal?.Id);
        contribution.AmountText = "50000";
        app.Run(() => contribution.SaveCommand.ExecuteAsync(null));
        Assert.Null(contribution.ErrorMessage);
        Assert.Contains("50.000", contribution.SuccessMessage);
        // 100,000 + 50,000 = 150,000 of 1,000,000, which is 15 percent.
        Assert.Contains("15", contribution.ProgressLabel);

        app.Run(() => list.LoadCommand.ExecuteAsync(null));
        goal = Assert.Single(list.Goals);
        Assert.Equal(15d, goal.ProgressPercent);
        // The fraction is the percent divided by 100 and is compared to three decimals.
        Assert.Equal(0.15, goal.ProgressFraction, 3);
        Assert.Contains("150.000", goal.CurrentLabel);
        Assert.Contains("150.000", list.TotalSavedLabel);

        // Editing loads what was stored, the contribution and the date included.
        var edit = app.Get<MobileGoalFormViewModel>();
        app.Run(() => edit.LoadAsync(goal.Id));
        // CurrentText now holds the contributed total, not the 100000 originally typed.
        Assert.Equal(("Viaje", "150000", true, new DateTime(2027, 6, 30)), (edit.Title, edit.CurrentText, edit.HasTargetDate, edit.TargetDate));
    }

    [Fact]
    public void Bad_goals_and_contributions_are_refused_and_archived_goals_leave_the_list()
    {
        using var app = new ScreenHost();
        var form = app.Get<MobileGoalFormViewModel>();
        app.Run(() => form.LoadAsync(null));
        form.TargetText = "500000";
        app.Run(() => form.SaveCommand.ExecuteAsync(null));
        Assert.Equal(GalnovexLocale.T("goal.nameRequired", "El nombre es obligatorio."), form.ErrorMessage);
        form.Title = "Moto";
        form.TargetText = "0";
        app.Run(() => form.SaveCommand.ExecuteAsync(null));
        Assert.Equal(GalnovexLocale.T("goal.targetRequired", "La meta económica debe ser mayor a 0."), form.ErrorMessage);
        form.TargetText = "500000";
        // A fund share of 120 is out of range. The value 0 is then accepted and the goal is saved.
        form.FundShareText = "120";
        app.Run(() => form.SaveCommand.ExecuteAsync(null));
        Assert.Equal(GalnovexLocale.T("goal.fundShareRange", "El porcentaje del fondo debe estar entre 0 y 100."), form.ErrorMessage);
        form.FundShareText = "0";
        app.Run(() => form.SaveCommand.ExecuteAsync(null));
        Assert.Null(form.ErrorMessage);

        var contribution = app.Get<MobileGoalContributionViewModel>();
        app.Run(() => contribution.LoadAsync(null));
        // The contribution form is opened without a chosen goal, and a zero amount is refused.
        contribution.AmountText = "0";
        app.Run(() => contribution.SaveCommand.ExecuteAsync(null));
        Assert.Equal(MobileViewModelUiStrings.AmountMustBePositive, contribution.ErrorMessage);

        // The same form still holds the saved goal, so archiving applies to it and switches the
        // form to offer restore.
        app.Run(() => form.ArchiveCommand.ExecuteAsync(null));
        Assert.True(form.ShowRestore);
        var list = app.Get<MobileGoalsListViewModel>();
        app.Run(() => list.LoadCommand.ExecuteAsync(null));
        // Archived goals are hidden by default, which leaves the list empty while counting one
        // archived goal.
        Assert.Equal((true, 1), (list.IsEmpty, list.ArchivedCount));
        list.ToggleIncludeArchivedCommand.Execute(null);
        Assert.True(Assert.Single(list.Goals).IsArchived);

        app.Run(() => contribution.LoadAsync(null));
        // Archived goals cannot receive contributions, so none are offered and an error is set.
        Assert.Empty(contribution.Goals);
        Assert.NotNull(contribution.ErrorMessage);

        // Restoring from the list moves the goal back to the active count.
        app.Run(() => list.RestoreCommand.ExecuteAsync(list.Goals[0]));
        Assert.Equal((1, 0), (list.ActiveCount, list.ArchivedCount));
    }
}
