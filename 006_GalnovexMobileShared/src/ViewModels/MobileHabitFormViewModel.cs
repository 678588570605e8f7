using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Galnovex.Application.Abstractions;
using Galnovex.Application.Localization;
using Galnovex.Application.UseCases;
using Galnovex.Domain.Finance;
using Galnovex.Mobile.Shared.Models;

namespace Galnovex.Mobile.Shared.ViewModels;

/// <summary>Habit form: create or edit a habit through SaveHabit.</summary>
public sealed partial class MobileHabitFormViewModel : MobileViewModelBase
{
    private readonly LoadModuleList _loadModuleList;
    private readonly SaveHabit _saveHabit;
    private readonly ILedgerUserId _ledgerUserId;
    private long? _habitId;
    private HabitPlanningData _planning = HabitPlanningData.Defaults;
    private string? _icon;
    private string? _color;
    private decimal _contribution;

    [ObservableProperty] private string pageTitle = GalnovexLocale.T("habitForm.new", "Nuevo hábito");
    [ObservableProperty] private string name = "";
    [ObservableProperty] private string description = "";
    [ObservableProperty] private string targetText = "";
    [ObservableProperty] private string unit = "";
    [ObservableProperty] private IReadOnlyList<MobilePickerItem> categories = [];
    [ObservableProperty] private MobilePickerItem? selectedCategory;
    [ObservableProperty] private IReadOnlyList<MobilePickerItem> goals = [];
    [ObservableProperty] private MobilePickerItem? selectedGoal;
    [ObservableProperty] private bool isSaving;
    [ObservableProperty] private string? successMessage;

    public MobileHabitFormViewModel(LoadModuleList loadModuleList, SaveHabit saveHabit, ILedgerUserId ledgerUserId)
    {
        _loadModuleList = loadModuleList;
        _saveHabit = saveHabit;
        _ledgerUserId = ledgerUserId;
    }

    /// <summary>Loads categories and goals and, when an id is given, the habit to edit.</summary>
    public async Task LoadAsync(long? habitId, CancellationToken ct = default)
    {
        _habitId = habitId is > 0 ? habitId : null;
        IsLoading = true;
        ErrorMessage = null;
        try
        {
            var m = await _loadModuleList.ExecuteAsync("habits", ct);
            Categories = [new() { Name = GalnovexLocale.T("habitForm.noCategory", "Sin categoría") },
                .. m.HabitCategories.Select(c => new MobilePickerItem { Id = c.CategoryId, Name = c.Label })];
            Goals = [MobileFormCatalog.NoneGoal, .. m.HabitGoalOptions.Select(g => new MobilePickerItem { Id = g.Id, Name = g.Label })];
            SelectedCategory = Categories[0];
            SelectedGoal = Goals[0];
            if (_habitId is not { } id)
                return;
            var habit = m.HabitCards.FirstOrDefault(h => h.Id == id);
            if (habit is null)
            {
                ErrorMessage = GalnovexLocale.T("habitForm.notFound", "No se encontró el hábito.");
                return;
            }

            PageTitle = GalnovexLocale.T("habitForm.edit", "Editar hábito");
            Name = habit.Name;
            Description = habit.Description;
            TargetText = habit.TargetValue is { } target ? MobileFormHelpers.Amount(target) : "";
            Unit = habit.Unit;
            SelectedCategory = Categories.FirstOrDefault(c => c.Id == habit.CategoryId) ?? Categories[0];
            SelectedGoal = Goals.FirstOrDefault(g => g.Id == habit.GoalId) ?? Goals[0];
            _planning = habit.Planning;
            _icon = habit.Icon;
            _color = habit.Color;
            _contribution = habit.ProgressContribution;
        }
        catch (Exception ex)
        {
            ErrorMessage = ex.Message;
        }
        finally
        {
            IsLoading = false;
        }
    }

    [RelayCommand]
    private async Task SaveAsync()
    {
        ErrorMessage = null;
        SuccessMessage = null;
        IsSaving = true;
        try
        {
            var target = MobileFormHelpers.ParseAmount(TargetText);
            var data = new HabitWriteData(
                Name,
                string.IsNullOrWhiteSpace(Description) ? null : Description,
                SelectedCategory is { Id: > 0 } category ? category.Id : null,
                _icon,
                _color,
                target > 0 ? target : null,
                string.IsNullOrWhiteSpace(Unit) ? null : Unit,
                SelectedGoal is { Id: > 0 } goal ? goal.Id : null,
                _contribution,
                _planning);
            _habitId = await _saveHabit.ExecuteAsync(_habitId, data, await _ledgerUserId.ResolveAsync());
            PageTitle = GalnovexLocale.T("habitForm.edit", "Editar hábito");
            SuccessMessage = GalnovexLocale.T("habitForm.saved", "Hábito guardado.");
        }
        catch (Exception ex)
        {
            ErrorMessage = ex.Message;
        }
        finally
        {
            IsSaving = false;
        }
    }
}
