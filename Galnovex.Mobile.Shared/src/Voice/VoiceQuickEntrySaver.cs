/*
 * Turns a confirmed voice conversation into a saved income, expense or debt record and returns a
 * short Spanish confirmation. SaveAsync checks that the state is complete, then sends it to one of
 * three private savers based on the intent kind. The income and expense savers load catalog lists
 * through LoadModuleList and match the spoken detail against them with VoiceCatalogResolver. The
 * debt saver builds its record from the amount and detail alone. Every saver resolves the ledger
 * user, writes through the financial engine and then asks it to recalculate, so missing data or an
 * unmatched catalog entry surfaces as InvalidOperationException before anything is written.
 */
using Galnovex.Application.Abstractions;
using Galnovex.Application.UseCases;
using Galnovex.Domain.Finance;
using Galnovex.Mobile.Shared.Models;

namespace Galnovex.Mobile.Shared.Voice;

public sealed class VoiceQuickEntrySaver
{
    private readonly IFinancialEngine _engine;
    private readonly LoadModuleList _loadModuleList;
    private readonly ILedgerUserId _ledgerUserId;

    public VoiceQuickEntrySaver(
        IFinancialEngine engine,
        LoadModuleList loadModuleList,
        ILedgerUserId ledgerUserId)
    {
        _engine = engine;
        _loadModuleList = loadModuleList;
        _ledgerUserId = ledgerUserId;
    }

    /// <summary>
    /// Accepts only a state at the Confirm step with a positive amount and non-blank detail. Any
    /// intent other than Income, Expense or DebtNew throws instead of saving.
    /// </summary>
    public async Task<string> SaveAsync(VoiceConversationState state, CancellationToken cancellationToken = default)
    {
        // Null is checked before the comparison, and zero or negative amounts are rejected here.
        // The savers' null-forgiving uses of Amount and Detail depend on this guard.
        if (state.Step != VoiceConversationStep.Confirm || state.Amount is null || state.Amount <= 0 ||
            string.IsNullOrWhiteSpace(state.Detail))
        {
            throw new InvalidOperationException("Faltan datos para guardar.");
        }

        return state.Kind switch
        {
            VoiceFinancialIntentKind.Income => await SaveIncomeAsync(state, cancellationToken).ConfigureAwait(false),
            VoiceFinancialIntentKind.Expense => await SaveExpenseAsync(state, cancellationToken).ConfigureAwait(false),
            VoiceFinancialIntentKind.DebtNew => await SaveDebtAsync(state, cancellationToken).ConfigureAwait(false),
            _ => throw new InvalidOperationException("Tipo de operación no soportado."),
        };
    }

    private async Task<string> SaveIncomeAsync(VoiceConversationState state, CancellationToken cancellationToken)
    {
        // Only the "income-sources-open" list is offered to the matcher, with each row's Primary
        // text used as the name to compare against the detail.
        var sources = (await _loadModuleList.ExecuteAsync("income-sources-open", cancellationToken).ConfigureAwait(false))
            .Rows.Select(row => new MobilePickerItem
            {
                Id = row.Id,
                Name = row.Primary,
            }).ToList();
        if (sources.Count == 0)
        {
            throw new InvalidOperationException("No hay fuentes de ingreso configuradas.");
        }

        var source = VoiceCatalogResolver.MatchIncomeSource(sources, state.Detail!)
            ?? throw new InvalidOperationException("No se encontró la fuente de ingreso.");
        // The income is dated with the device's local today, the trimmed detail becomes the
        // description, and it is never marked recurring.
        var data = new IncomeWriteData(
            Amount: state.Amount!.Value,
            Description: state.Detail!.Trim(),
            ReceivedAt: DateOnly.FromDateTime(DateTime.Today),
            IncomeSourceId: source.Id,
            Currency: state.Currency,
            IsRecurring: false);

        var userId = await _ledgerUserId.ResolveAsync(cancellationToken).ConfigureAwait(false);
        var id = await _engine.RegisterIncomeAsync(userId, data, cancellationToken).ConfigureAwait(false);
        // Recalculation runs after the write so that the new income is included in it.
        await _engine.RecalculateAsync(userId, cancellationToken).ConfigureAwait(false);
        return $"Ingreso #{id} guardado.";
    }

    private async Task<string> SaveExpenseAsync(VoiceConversationState state, CancellationToken cancellationToken)
    {
        // Both lists are started before either is awaited, so they load at the same time. If
        // either one fails, WhenAll throws and nothing is saved.
        var catTask = _loadModuleList.ExecuteAsync("categories", cancellationToken);
        var methodTask = _loadModuleList.ExecuteAsync("payment-methods-open", cancellationToken);
        await Task.WhenAll(catTask, methodTask).ConfigureAwait(false);

        // Both tasks have already completed, so these awaits only read their results. Inactive
        // categories are dropped, and the rest reach the resolver in SortOrder order.
        var categories = (await catTask.ConfigureAwait(false)).ExpenseCategoryCards
            .Where(row => row.IsActive)
            .OrderBy(row => row.SortOrder)
            .ToList();
        if (categories.Count == 0)
        {
            throw new InvalidOperationException("No hay categorías de gasto configuradas.");
        }

        // Both a category and a subcategory must resolve; a category on its own is not enough to
        // save.
        var (category, subcategory) = VoiceCatalogResolver.MatchExpenseCategory(categories, state.Detail!);
        if (category is null || subcategory is null)
        {
            throw new InvalidOperationException("No se pudo resolver la categoría del gasto.");
        }

        var methods = (await methodTask.ConfigureAwait(false)).Rows.Select(row => new MobilePickerItem
        {
            Id = row.Id,
            Name = row.Primary,
        }).ToList();
        if (methods.Count == 0)
        {
            throw new InvalidOperationException("No hay métodos de pago configurados.");
        }

        // The payment method is always the first row of the open list, whatever was said. Status
        // "paid", a one-time nature, necessity "necessary" and priority "medium" are fixed for
        // every voice expense.
        var data = new ExpenseWriteData(
            Amount: state.Amount!.Value,
            Description: state.Detail!.Trim(),
            SpentAt: DateOnly.FromDateTime(DateTime.Today),
            PaymentStatus: "paid",
            CommitsLiquidity: true,
            Nature: "one_time",
            Currency: state.Currency,
            // The expenses' category column holds the necessity level; the catalog category and
            // subcategory slugs go to category_group and subcategory.
            Category: "necessary",
            CategoryGroup: category.Slug,
            Subcategory: subcategory.Slug,
            IsRecurring: false,
            PaymentMethodId: methods[0].Id,
            Priority: "medium");

        var userId = await _ledgerUserId.ResolveAsync(cancellationToken).ConfigureAwait(false);
        var id = await _engine.RegisterExpenseAsync(userId, data, cancellationToken).ConfigureAwait(false);
        await _engine.RecalculateAsync(userId, cancellationToken).ConfigureAwait(false);
        return $"Gasto #{id} guardado.";
    }

    /// <summary>
    /// Creates a debt whose creditor is the trimmed detail. Principal and remaining balance both
    /// equal the amount, nothing is paid, there is no interest, and installments stay unset. Start,
    /// next-installment and due dates are all today, and the message carries no id.
    /// </summary>
    private async Task<string> SaveDebtAsync(VoiceConversationState state, CancellationToken cancellationToken)
    {
        var today = DateOnly.FromDateTime(DateTime.Today);
        var data = new DebtWriteData(
            Creditor: state.Detail!.Trim(),
            Principal: state.Amount!.Value,
            RemainingBalance: state.Amount.Value,
            PaidAmount: 0m,
            InterestRate: 0m,
            TotalInstallments: null,
            Currency: state.Currency,
            Status: "active",
            Priority: "medium",
            StartDate: today,
            NextInstallmentDate: today,
            DueDate: today);

        var userId = await _ledgerUserId.ResolveAsync(cancellationToken).ConfigureAwait(false);
        await _engine.RegisterDebtAsync(userId, data, cancellationToken).ConfigureAwait(false);
        await _engine.RecalculateAsync(userId, cancellationToken).ConfigureAwait(false);
        return "Deuda registrada.";
    }
}
