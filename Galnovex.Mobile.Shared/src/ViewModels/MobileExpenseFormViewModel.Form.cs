/*
 * Handles the expense form's pickers, its loading and its saving. LoadAsync fills every catalog
 * from module reads and sets defaults only where nothing is selected; for an edit, it then copies
 * the stored expense into the fields and keeps it in _stored. SaveAsync validates the amount and
 * description and lays the form's values over _stored, so fields the form doesn't show survive. It
 * then writes through the engine, syncs the supplier link and recalculates. _expenseId ties the
 * two together: LoadAsync sets it, the first register fills it in, and later saves use it to
 * update.
 */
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
/// exists for expenses, so saving goes to the engine as the voice saver does; the supplier goes to
/// the expense-supplier links.
/// </summary>
public sealed partial class MobileExpenseFormViewModel
{
    /// <summary>The description limit of the expense concept.</summary>
    public const int MaxDescriptionLength = 200;

    private readonly LoadModuleList _loadModuleList;
    private readonly IFinancialEngine _engine;
    private readonly ILedgerUserId _ledgerUserId;
    private readonly IExpenseSupplierLinkStore _suppliers;
    /// <summary>
    /// Null for a new expense; after the first successful register it holds the new id, so a second
    /// save updates the expense instead of registering it again.
    /// </summary>
    private long? _expenseId;
    /// <summary>
    /// The last loaded or saved write data, which becomes the base of the next save.
    /// </summary>
    private ExpenseWriteData? _stored;

    [ObservableProperty] private string pageTitle = FormUiStrings.NewExpense;
    [ObservableProperty] private DateTime spentAt = DateTime.Today;
    [ObservableProperty] private IReadOnlyList<MobilePickerItem> categories = [];
    [ObservableProperty] private MobilePickerItem? selectedCategory;
    [ObservableProperty] private MobilePickerItem? selectedClassification;
    [ObservableProperty] private IReadOnlyList<MobilePickerItem> methods = [];
    [ObservableProperty] private MobilePickerItem? selectedMethod;
    [ObservableProperty] private MobilePickerItem? selectedCurrency;
    [ObservableProperty] private IReadOnlyList<MobilePickerItem> suppliers = [];
    [ObservableProperty] private MobilePickerItem? selectedSupplier;
    /// <summary>Where the money comes from: Subtitle "fund", "vault" or "origin" (an account), or "none".</summary>
    [ObservableProperty] private IReadOnlyList<MobilePickerItem> fundingSources = [];
    [ObservableProperty] private MobilePickerItem? selectedFunding;
    [ObservableProperty] private IReadOnlyList<MobilePickerItem> goals = [];
    [ObservableProperty] private MobilePickerItem? selectedGoal;
    [ObservableProperty] private bool isPaid = true;
    [ObservableProperty] private string notes = "";
    [ObservableProperty] private bool isSaving;
    [ObservableProperty] private string? successMessage;

    public MobileExpenseFormViewModel(LoadModuleList loadModuleList, IFinancialEngine engine, ILedgerUserId ledgerUserId, IExpenseSupplierLinkStore suppliers)
    {
        _loadModuleList = loadModuleList;
        _engine = engine;
        _ledgerUserId = ledgerUserId;
        _suppliers = suppliers;
        // Starts on the first currency and classification, so a new form has values even before
        // LoadAsync runs.
        SelectedCurrency = Currencies[0];
        SelectedClassification = Classifications[0];
    }

    public IReadOnlyList<MobilePickerItem> Currencies => MobileFormCatalog.CurrenciesExpense;
    public IReadOnlyList<MobilePickerItem> Classifications => MobileFormCatalog.ExpenseClassifications;

    /// <summary>Loads the catalogs and, when an id is given, the expense to edit.</summary>
    public async Task LoadAsync(long? expenseId, CancellationToken ct = default)
    {
        // Null, zero and negative ids all mean a new expense.
        _expenseId = expenseId is > 0 ? expenseId : null;
        await RunAsync(async () =>
        {
            // Every entry built here keeps its key in Subtitle. Categories give one entry per
            // subcategory of each active category, in SortOrder, so a category with two
            // subcategories yields two entries.
            static MobilePickerItem Pick(long id, string name, string? key = null) => new() { Id = id, Name = name, Subtitle = key };
            // Subtitle holds "category|subcategory" slugs; Id is the subcategory id.
            Categories = (await _loadModuleList.ExecuteAsync("categories", ct)).ExpenseCategoryCards
                .Where(c => c.IsActive).OrderBy(c => c.SortOrder)
                .SelectMany(c => c.Subcategories.Select(s => Pick(s.Id, $"{c.Name} · {s.Name}", $"{c.Slug}|{s.Slug}")))
                .ToList();
            // Each of these pickers starts with a placeholder entry, with supplier Id 0, so index
            // 0 is always the "none" choice that the fallbacks below return to.
            Methods = [MobileFormCatalog.NoneMethod, .. (await _loadModuleList.ExecuteAsync("payment-methods-open", ct)).Rows.Select(r => Pick(r.Id, r.Primary))];
            Suppliers = [Pick(0, GalnovexLocale.T("expenseForm.noSupplier", "Sin proveedor (opcional)")),
                .. (await _loadModuleList.ExecuteAsync("suppliers-open", ct)).Rows.Select(r => Pick(r.Id, r.Primary))];
            var fund = GalnovexLocale.T("expenseForm.fundPrefix", "Fondo");
            var vault = GalnovexLocale.T("expenseForm.vaultPrefix", "Bóveda");
            var account = GalnovexLocale.T("expenseForm.accountPrefix", "Cuenta");
            // Funds, vaults and accounts share one list, and an id alone does not say which kind
            // it is, so the Subtitle tag tells them apart on load and save. Archived funds are
            // left out.
            FundingSources =
            [
                MobileFormCatalog.NoneFunding,
                .. (await _loadModuleList.ExecuteAsync("funds", ct)).CapitalFundCards.Where(f => !f.IsArchived).Select(f => Pick(f.Id, $"{fund} · {f.Name}", "fund")),
                .. (await _loadModuleList.ExecuteAsync("money-vaults-open", ct)).Rows.Select(r => Pick(r.Id, $"{vault} · {r.Primary}", "vault")),
                .. (await _loadModuleList.ExecuteAsync("financial-origins", ct)).Rows.Select(r => Pick(r.Id, $"{account} · {r.Primary}", "origin")),
            ];
            Goals = [MobileFormCatalog.NoneGoal, .. (await _loadModuleList.ExecuteAsync("goals", ct)).GoalCards.Where(g => !g.IsArchived).Select(g => Pick(g.Id, g.Title))];
            // The ??= keeps any selection already made and fills only empty ones; SelectedCategory
            // stays null when no category exists.
            SelectedCategory ??= Categories.FirstOrDefault();
            SelectedMethod ??= Methods[0];
            SelectedSupplier ??= Suppliers[0];
            SelectedFunding ??= FundingSources[0];
            SelectedGoal ??= Goals[0];
            if (_expenseId is not { } id)
                return;

            // The loaded record becomes the base of the next save. When it is null, the message is
            // set directly, without throwing, and the fields keep their defaults.
            var expense = _stored = await _loadModuleList.ExecuteExpenseFormAsync(id, ct);
            if (expense is null)
            {
                ErrorMessage = GalnovexLocale.T("expenseForm.notFound", "No se encontró el gasto.");
                return;
            }

            PageTitle = FormUiStrings.EditExpense;
            AmountText = MobileFormHelpers.Amount(expense.Amount);
            Description = expense.Description;
            SpentAt = expense.SpentAt.ToDateTime(TimeOnly.MinValue);
            SelectedCurrency = MobileFormHelpers.Find(Currencies, expense.Currency);
            SelectedClassification = MobileFormHelpers.Find(Classifications, expense.Category);
            // An exact group|subcategory match wins. Failing that, the first entry of the same
            // group is used, so "food|dining" falls back to "food|market" when dining is gone.
            // Failing both, the current choice stays.
            SelectedCategory = Categories.FirstOrDefault(c => c.Subtitle == $"{expense.CategoryGroup}|{expense.Subcategory}")
                ?? Categories.FirstOrDefault(c => c.Subtitle!.StartsWith(expense.CategoryGroup + "|", StringComparison.Ordinal)) ?? SelectedCategory;
            SelectedMethod = Methods.FirstOrDefault(m => m.Id == expense.PaymentMethodId) ?? Methods[0];
            // A funding entry matches only when both its kind and its id agree with the expense's
            // id field for that kind; with no match, the none entry is picked.
            SelectedFunding = FundingSources.FirstOrDefault(f =>
                    (f.Subtitle == "fund" && f.Id == expense.CapitalFundId) || (f.Subtitle == "vault" && f.Id == expense.MoneyVaultId)
                    || (f.Subtitle == "origin" && f.Id == expense.FinancialOriginId)) ?? FundingSources[0];
            SelectedGoal = Goals.FirstOrDefault(g => g.Id == expense.GoalId) ?? Goals[0];
            var linked = await _suppliers.GetLinkedSupplierIdsAsync(id, ct);
            // Only one supplier is shown, the first listed one that is linked; Id > 0 keeps the
            // placeholder out of the match.
            SelectedSupplier = Suppliers.FirstOrDefault(s => s.Id > 0 && linked.Contains(s.Id)) ?? Suppliers[0];
            // Any status other than exactly "paid" shows as not paid.
            IsPaid = expense.PaymentStatus == "paid";
            Notes = expense.Notes ?? "";
        });
    }

    [RelayCommand]
    private async Task SaveAsync()
    {
        ErrorMessage = null;
        SuccessMessage = null;
        // These checks run before RunAsync, so a rejected form never reaches it or its IsSaving
        // setter. Only the message of the first failing check is shown, and an unreadable amount
        // shares its message with zero or less.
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

        // The limit applies to the trimmed text, which is also what gets saved; the 200 in the
        // message mirrors MaxDescriptionLength.
        if (Description.Trim().Length > MaxDescriptionLength)
        {
            ErrorMessage = GalnovexLocale.T("expenseForm.descriptionTooLong", "El concepto no puede superar 200 caracteres.");
            return;
        }

        await RunAsync(async () =>
        {
            // With no category, the "|" fallback splits into two empty parts, which become a null
            // group and subcategory below.
            var slugs = (SelectedCategory?.Subtitle ?? "|").Split('|');
            // Gives the selected id only to the field of its own kind, so at most one of fund,
            // vault and origin is set; a selection with Id 0 or less leaves all three null.
            long? Funding(string kind) => SelectedFunding is { Id: > 0 } f && f.Subtitle == kind ? f.Id : null;
            // Fields the form does not show (project, recurrence, priority, attachment) keep their stored values.
            var data = (_stored ?? new ExpenseWriteData(amount, "", DateOnly.FromDateTime(SpentAt), "paid", true, Nature: "one_time", Priority: "medium")) with
            {
                Amount = amount,
                Description = Description.Trim(),
                SpentAt = DateOnly.FromDateTime(SpentAt),
                PaymentStatus = IsPaid ? "paid" : "pending",
                CommitsLiquidity = IsPaid,
                Currency = SelectedCurrency?.Subtitle ?? "COP",
                Category = SelectedClassification?.Subtitle ?? "necessary",
                CategoryGroup = string.IsNullOrEmpty(slugs[0]) ? null : slugs[0],
                Subcategory = slugs.Length > 1 && slugs[1].Length > 0 ? slugs[1] : null,
                PaymentMethodId = SelectedMethod is { Id: > 0 } method ? method.Id : null,
                CapitalFundId = Funding("fund"),
                MoneyVaultId = Funding("vault"),
                FinancialOriginId = Funding("origin"),
                GoalId = SelectedGoal is { Id: > 0 } goal ? goal.Id : null,
                Notes = string.IsNullOrWhiteSpace(Notes) ? null : Notes,
            };
            // A register returns the new id into _expenseId, so the link sync below has a value in
            // both branches.
            var userId = await _ledgerUserId.ResolveAsync();
            if (_expenseId is { } id)
                await _engine.UpdateExpenseAsync(id, data);
            else
                _expenseId = await _engine.RegisterExpenseAsync(userId, data);
            _stored = data;
            // The list holds the picked supplier, or nothing when the placeholder is selected.
            await _suppliers.SyncLinksAsync(_expenseId.Value, SelectedSupplier is { Id: > 0 } supplier ? [supplier.Id] : []);
            // The engine recalculates only after the expense and its links are written; a failure
            // earlier in the run skips the title and success updates.
            await _engine.RecalculateAsync(userId);
            PageTitle = FormUiStrings.EditExpense;
            SuccessMessage = GalnovexLocale.T("expenseForm.saved", "Gasto guardado.");
        }, b => IsSaving = b);
    }
}
