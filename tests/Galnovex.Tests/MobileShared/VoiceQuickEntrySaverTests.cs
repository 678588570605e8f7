/*
 * Tests VoiceQuickEntrySaver with the financial engine and module list store replaced by
 * DispatchProxy recorders, so each saved voice entry can be checked as the exact write record and
 * call sequence it produced. Confirmed runs a phrase through VoiceConversationEngine to reach a
 * ready state. Build wires the saver to the catalog rows from Catalog. Written checks that a save
 * made exactly one register call and then a recalculation, both for ledger user 7.
 */
using System.Reflection;
using Galnovex.Application.Abstractions;
using Galnovex.Application.ReadModels;
using Galnovex.Application.UseCases;
using Galnovex.Domain.Finance;
using Galnovex.Mobile.Shared.Voice;

namespace Galnovex.Tests.MobileShared;

public sealed class VoiceQuickEntrySaverTests
{
    /// <summary>Records every call on the interface it stands for and answers from <see cref="Answer"/>.</summary>
    public class Recorder : DispatchProxy
    {
        /// <summary>
        /// Every call through the proxy is appended in order with its arguments.
        /// </summary>
        public List<(string Name, object?[] Args)> Calls { get; } = [];
        public Func<string, object?[], object?> Answer { get; set; } = (_, _) => null;

        protected override object? Invoke(MethodInfo? method, object?[]? args)
        {
            Calls.Add((method!.Name, args!));
            // When Answer returns null, a Task<long> method gets 41 (the id in messages such as
            // "Gasto #41 guardado.") and any other method gets a completed Task.
            return Answer(method.Name, args!) ?? (method.ReturnType == typeof(Task<long>) ? Task.FromResult(41L) : Task.CompletedTask);
        }
    }

    private sealed class LedgerUser : ILedgerUserId
    {
        /// <summary>
        /// Fixed ledger user 7, which Written expects as the first argument of the write.
        /// </summary>
        public Task<long> ResolveAsync(CancellationToken ct = default) => Task.FromResult(7L);
    }

    /// <summary>
    /// Income sources 3 and 4 and payment methods 9 and 10; any other module id gets two expense
    /// categories, the second with two subcategories.
    /// </summary>
    private static ModuleListReadModel Catalog(string moduleId) => moduleId switch
    {
        "income-sources-open" => new() { Rows = [new() { Id = 3, Primary = "Honorarios" }, new() { Id = 4, Primary = "Salario" }] },
        "payment-methods-open" => new() { Rows = [new() { Id = 9, Primary = "Efectivo" }, new() { Id = 10, Primary = "Tarjeta" }] },
        _ => new()
        {
            ExpenseCategoryCards =
            [
                new() { Id = 1, Name = "Vivienda", Slug = "housing", SortOrder = 1, Subcategories = [new() { Name = "Arriendo", Slug = "rent" }] },
                new() { Id = 2, Name = "Mercado", Slug = "groceries", SortOrder = 2, Subcategories = [new() { Name = "Tienda", Slug = "shop" }, new() { Name = "Supermercado", Slug = "supermarket", SortOrder = 1 }] },
            ],
        },
    };

    private static (VoiceQuickEntrySaver Saver, Recorder Engine) Build(bool withCatalogs = true)
    {
        var engine = DispatchProxy.Create<IFinancialEngine, Recorder>();
        var store = DispatchProxy.Create<IModuleListStore, Recorder>();
        ((Recorder)(object)store).Answer = (_, args) => Task.FromResult(withCatalogs ? Catalog((string)args[0]!) : new ModuleListReadModel());
        return (new VoiceQuickEntrySaver(engine, new LoadModuleList(store), new LedgerUser()), (Recorder)(object)engine);
    }

    private static VoiceConversationState Confirmed(string phrase)
    {
        var state = new VoiceConversationState();
        // The phrase must be accepted by TryAdvance, otherwise the test fails here rather than in
        // the saver.
        Assert.True(VoiceConversationEngine.TryAdvance(state, phrase, out _));
        return state;
    }

    private static T Written<T>(Recorder engine, string method)
    {
        // Exactly two calls in this order: the named register method, then RecalculateAsync.
        Assert.Equal([method, "RecalculateAsync"], engine.Calls.Select(c => c.Name));
        Assert.Equal(7L, engine.Calls[0].Args[0]);
        return Assert.IsType<T>(engine.Calls[0].Args[1]);
    }

    [Fact]
    public async Task Confirmed_entries_are_written_as_the_engine_records_then_recalculated()
    {
        var today = DateOnly.FromDateTime(DateTime.Today);
        var (saver, engine) = Build();
        // "mercado" resolves to the groceries category and its supermarket subcategory, the one
        // with SortOrder 1 rather than shop, and to payment method 9, the first row.
        Assert.Equal("Gasto #41 guardado.", await saver.SaveAsync(Confirmed("gasté cincuenta mil en mercado")));
        Assert.Equal(
            new ExpenseWriteData(50_000m, "Mercado", today, "paid", true, "one_time", "COP", "necessary", "groceries", "supermarket",
                IsRecurring: false, PaymentMethodId: 9, Priority: "medium"),
            Written<ExpenseWriteData>(engine, "RegisterExpenseAsync"));

        (saver, engine) = Build();
        Assert.Equal("Ingreso #41 guardado.", await saver.SaveAsync(Confirmed("recibí 2,5 millones de salario")));
        // "2,5 millones" becomes 2,500,000, and "salario" matches income source 4 by its name.
        Assert.Equal(new IncomeWriteData(2_500_000m, "Salario", today, 4, "COP", false), Written<IncomeWriteData>(engine, "RegisterIncomeAsync"));

        (saver, engine) = Build();
        Assert.Equal("Deuda registrada.", await saver.SaveAsync(Confirmed("debo 300 mil a Juan")));
        // The heard name becomes the creditor, the amount fills both total and balance, and today
        // fills the start, next installment and due dates.
        Assert.Equal(new DebtWriteData("Juan", 300_000m, 300_000m, StartDate: today, NextInstallmentDate: today, DueDate: today),
            Written<DebtWriteData>(engine, "RegisterDebtAsync"));
    }

    [Fact]
    public async Task Incomplete_unsupported_or_uncatalogued_entries_write_nothing()
    {
        var (saver, engine) = Build(withCatalogs: false);
        // A blank state is not confirmed and is refused; the DebtPayment entry at Confirm is
        // refused as well.
        await Assert.ThrowsAsync<InvalidOperationException>(() => saver.SaveAsync(new VoiceConversationState()));
        await Assert.ThrowsAsync<InvalidOperationException>(() => saver.SaveAsync(new VoiceConversationState
        {
            Step = VoiceConversationStep.Confirm, Kind = VoiceFinancialIntentKind.DebtPayment, Amount = 10m, Detail = "Banco",
        }));
        var error = await Assert.ThrowsAsync<InvalidOperationException>(() => saver.SaveAsync(Confirmed("recibí 20 mil de ventas")));
        Assert.Equal("No hay fuentes de ingreso configuradas.", error.Message);
        error = await Assert.ThrowsAsync<InvalidOperationException>(() => saver.SaveAsync(Confirmed("gasté 20 mil en comida")));
        Assert.Equal("No hay categorías de gasto configuradas.", error.Message);
        // None of the refused entries reached the engine.
        Assert.Empty(engine.Calls);
    }
}
