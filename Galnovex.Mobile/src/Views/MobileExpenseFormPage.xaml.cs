/*
 * Loads the expense form once per page instance. An "expenseId" that parses as a long edits that
 * expense; a missing or unparsable value passes null and opens a new expense. After loading, any
 * pending voice prefill is applied to the view model.
 */
using Galnovex.Mobile.Shared.ViewModels;
using Galnovex.Mobile.Shared.Voice;

namespace Galnovex.Mobile.Views;

/// <summary>Expense form: new expense, or edit when the route carries an expense id.</summary>
[QueryProperty(nameof(ExpenseIdText), "expenseId")]
public partial class MobileExpenseFormPage : ContentPage
{
    private readonly MobileExpenseFormViewModel _viewModel;
    private bool _loaded;

    public MobileExpenseFormPage(MobileExpenseFormViewModel viewModel)
    {
        InitializeComponent();
        _viewModel = viewModel;
        BindingContext = viewModel;
    }

    public string? ExpenseIdText { get; set; }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        if (_loaded)
            return;
        // The flag is set before the await, so a second OnAppearing during loading, or later after
        // returning to the page, does not reload and overwrite the form.
        _loaded = true;
        await _viewModel.LoadAsync(long.TryParse(ExpenseIdText, out var id) ? id : null);
        // The prefill runs after LoadAsync has finished, so it acts on the loaded form.
        VoiceFormPrefillSession.TryApplyTo(_viewModel);
    }
}
