/*
 * Habit form that loads once per page instance: a "habitId" that parses as a long edits that
 * habit, otherwise a new habit opens.
 */
using Galnovex.Mobile.Shared.ViewModels;

namespace Galnovex.Mobile.Views;

/// <summary>Habit form: new habit, or edit when the route carries a habit id.</summary>
[QueryProperty(nameof(HabitIdText), "habitId")]
public partial class MobileHabitFormPage : ContentPage
{
    private readonly MobileHabitFormViewModel _viewModel;
    private bool _loaded;

    public MobileHabitFormPage(MobileHabitFormViewModel viewModel)
    {
        InitializeComponent();
        _viewModel = viewModel;
        BindingContext = viewModel;
    }

    public string? HabitIdText { get; set; }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        if (_loaded)
            return;
        // The guard keeps later appearances from reloading the form over the user's changes.
        _loaded = true;
        await _viewModel.LoadAsync(long.TryParse(HabitIdText, out var id) ? id : null);
    }
}
