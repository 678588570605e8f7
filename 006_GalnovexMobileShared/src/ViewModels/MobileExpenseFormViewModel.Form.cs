using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Galnovex.Application.Abstractions;
using Galnovex.Application.Localization;
using Galnovex.Application.Localization.UiStrings;
using Galnovex.Application.UseCases;
using Galnovex.Domain.Finance;
using Galnovex.Mobile.Shared.Formatting;
using Galnovex.Mobile.Shared.Models;

namespace Galnovex.Mobile.Shared.ViewModels;

/// <summary>
/// The rest of the expense form: catalogs, load of an existing expense and save. No save use case
/// exists for expenses, so saving goes to the engine as the voice saver does.
/// </summary>
public sealed partial class MobileExpenseFormViewModel
{
    private readonly LoadModuleList _loadModuleList;
    private readonly IFinancialEngine _engine;
    private readonly ILedgerUserId _ledgerUserId;
    private long? _expenseId;

    [ObservableProperty] private string pageTitle = FormUiStrings.NewExpense;
    [ObservableProperty] private DateTime spentAt = DateTime.Today;
    [ObservableProperty] private IReadOnlyList<MobilePickerItem> categories = [];
    [ObservableProperty] private MobilePickerItem? selectedCategory;
    [ObservableProperty] private MobilePickerItem? selectedClassification;
    [ObservableProperty] private IReadOnlyList<MobilePickerItem> methods = [];
    [ObservableProperty] private MobilePickerItem? selectedMethod;
    [ObservableProperty] private MobilePickerItem? selectedCurrency;
    [ObservableProperty] private bool isPaid = true;
    [ObservableProperty] private string notes = "";
    [ObservableProperty] private bool isSaving;
    [ObservableProperty] private string? successMessage;

    public MobileExpenseFormViewModel(LoadModuleList loadModuleList, IFinancialEngine engine, ILedgerUserId ledgerUserId)
    {
        _loadModuleList = loadModuleList;
        _engine = engine;
        _ledgerUserId = ledgerUserId;
        SelectedCurrency = Currencies[0];
        SelectedClassification = Classifications[0];
    }

    public IReadOnlyList<MobilePickerItem> Currencies => MobileFormCatalog.CurrenciesExpense;
    public IReadOnlyList<MobilePickerItem> Classifications => MobileFormCatalog.ExpenseClassifications;

    /// <summary>Loads the catalogs and, when an id is given, the expense to edit.</summary>
    public async Task LoadAsync(long? expenseId, CancellationToken ct = default)
    {
        _expenseId = expenseId is > 0 ? expenseId : null;
        IsLoading = true;
        ErrorMessage = null;
        try
        {
            // Subtitle holds "category|subcategory" slugs; Id is the subcategory id.
            Categories = (await _loadModuleList.ExecuteAsync("categories", ct)).ExpenseCategoryCards
                .Where(c => c.IsActive).OrderBy(c => c.SortOrder)
                .SelectMany(c => c.Subcategories.Select(s => new MobilePickerItem { Id = s.Id, Name = $"{c.Name} · {s.Name}", Subtitle = $"{c.Slug}|{s.Slug}" }))
                .ToList();
            Methods = [MobileFormCatalog.NoneMethod, .. (await _loadModuleList.ExecuteAsync("payment-methods-open", ct)).Rows
                .Select(r => new MobilePickerItem { Id = r.Id, Name = r.Primary })];
            SelectedCategory ??= Categories.FirstOrDefault();
            SelectedMethod ??= Methods[0];
            if (_expenseId is not { } id)
                return;

            var expense = (await _loadModuleList.ExecuteAsync("expenses", ct)).ExpenseRows.FirstOrDefault(r => r.Id == id);
            if (expense is null)
            {
                ErrorMessage = GalnovexLocale.T("expenseForm.notFound", "No se encontró el gasto.");
                return;
            }

            PageTitle = FormUiStrings.EditExpense;
            AmountText = MobileFormHelpers.Amount(expense.Amount);
            Description = expense.Concepto;
            SelectedCurrency = MobileFormHelpers.Find(Currencies, expense.Moneda);
            SelectedCategory = Categories.FirstOrDefault(c => c.Name.EndsWith(expense.Categoria, StringComparison.OrdinalIgnoreCase)) ?? SelectedCategory;
            IsPaid = expense.EstadoKey == "paid";
            if (DateTime.TryParse(expense.Fecha, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
                SpentAt = date;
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
        if (!MobileMoneyFormatter.TryParseAmount(AmountText, out var amount) || amount <= 0)
        {
            ErrorMessage = GalnovexLocale.T("expenseForm.amountRequired", "Indica un monto mayor a cero.");
            return;
        }

        if (string.IsNullOrWhiteSpace(Description))
        {
            ErrorMessage = GalnovexLocale.T("expenseForm.descriptionRequired", "Indica el concepto del gasto.");
            return;
        }

        IsSaving = true;
        try
        {
            var slugs = (SelectedCategory?.Subtitle ?? "|").Split('|');
            var data = new ExpenseWriteData(
                Amount: amount,
                Description: Description.Trim(),
                SpentAt: DateOnly.FromDateTime(SpentAt),
                PaymentStatus: IsPaid ? "paid" : "pending",
                CommitsLiquidity: IsPaid,
                Nature: "one_time",
                Currency: SelectedCurrency?.Subtitle ?? "COP",
                Category: SelectedClassification?.Subtitle ?? "necessary",
                CategoryGroup: string.IsNullOrEmpty(slugs[0]) ? null : slugs[0],
                Subcategory: slugs.Length > 1 && slugs[1].Length > 0 ? slugs[1] : null,
                PaymentMethodId: SelectedMethod is { Id: > 0 } method ? method.Id : null,
                Priority: "medium",
                Notes: string.IsNullOrWhiteSpace(Notes) ? null : Notes);
            var userId = await _ledgerUserId.ResolveAsync();
            if (_expenseId is { } id)
                await _engine.UpdateExpenseAsync(id, data);
            else
                _expenseId = await _engine.RegisterExpenseAsync(userId, data);
            await _engine.RecalculateAsync(userId);
            PageTitle = FormUiStrings.EditExpense;
            SuccessMessage = GalnovexLocale.T("expenseForm.saved", "Gasto guardado.");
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
