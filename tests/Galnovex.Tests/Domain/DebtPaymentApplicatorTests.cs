/*
 * Tests for applying a payment to an installment debt. Each case starts from one fixed schedule
 * built by State, passes it to DebtPaymentApplicator, and checks the balance, installment count,
 * due date and status that come back. Invalid payments must throw InvalidOperationException. The
 * pending installment slots must reproduce the remaining balance.
 */
using Galnovex.Domain.Finance;

namespace Galnovex.Tests.Domain;

public sealed class DebtPaymentApplicatorTests
{
    /// <summary>
    /// The default schedule covers the principal exactly: 10 installments of 100 make 1000, with
    /// the next one due on 15 January 2026. Callers change only the remaining balance, the amount
    /// paid, the installment size and the count.
    /// </summary>
    private static DebtPaymentState State(decimal remaining, decimal paid = 0m, decimal installment = 100m, int? total = 10) =>
        new(Principal: 1000m, RemainingBalance: remaining, PaidAmount: paid, Installment: installment,
            TotalInstallments: total, NextInstallmentDate: new DateOnly(2026, 1, 15), StartDate: null,
            Status: "active", Currency: "COP", Creditor: "Banco");

    [Fact]
    public void Payment_of_two_installments_advances_count_and_due_date()
    {
        // 200 already paid means installments 1 and 2 are settled, so a payment of 200 covers
        // installments 3 and 4.
        var applied = DebtPaymentApplicator.Apply(State(800m, paid: 200m), new DebtPaymentWriteData(200m, new DateOnly(2026, 1, 10)));

        Assert.Equal(600m, applied.RemainingAfter);
        Assert.Equal(4, applied.InstallmentsPaidAfter);
        Assert.Equal(6, applied.InstallmentsLeft);
        // The due date moves two months from 15 January because two installments were paid. The
        // payment date of 10 January does not set it.
        Assert.Equal(new DateOnly(2026, 3, 15), applied.NextInstallmentDateAfter);
        Assert.Equal(new[] { 3, 4 }, applied.InstallmentNumbers);
        Assert.Equal("Pago cuotas 3-4: Banco", applied.Description);
        Assert.False(applied.IsPartial);
    }

    [Fact]
    public void Final_payment_closes_the_debt_and_partial_one_is_flagged()
    {
        // Paying the last 100 of 1000 closes the debt: the status becomes "paid", there is no next
        // due date, and progress is 100 (a double).
        var last = DebtPaymentApplicator.Apply(State(100m, paid: 900m), new DebtPaymentWriteData(100m, default));
        Assert.Equal("paid", last.StatusAfter);
        Assert.Null(last.NextInstallmentDateAfter);
        Assert.Equal(100d, last.ProgressPercent);

        // 50 is less than one installment of 100, so the payment is flagged as partial and the
        // paid count stays at 2.
        var partial = DebtPaymentApplicator.Apply(State(800m, paid: 200m), new DebtPaymentWriteData(50m, default));
        Assert.True(partial.IsPartial);
        Assert.Equal(2, partial.InstallmentsPaidAfter);
    }

    [Fact]
    public void Invalid_payments_are_refused()
    {
        // Refused cases: a zero amount, a debt with nothing left, a payment 0.02 above the
        // remaining 100, and naming installment 1 when installments 1 and 2 are already paid.
        Assert.Throws<InvalidOperationException>(() => DebtPaymentApplicator.Apply(State(800m), new DebtPaymentWriteData(0m, default)));
        Assert.Throws<InvalidOperationException>(() => DebtPaymentApplicator.Apply(State(0m), new DebtPaymentWriteData(10m, default)));
        Assert.Throws<InvalidOperationException>(() => DebtPaymentApplicator.Apply(State(100m), new DebtPaymentWriteData(100.02m, default)));
        Assert.Throws<InvalidOperationException>(() => DebtPaymentApplicator.Apply(State(800m, paid: 200m), new DebtPaymentWriteData(100m, default, new[] { 1 })));
    }

    [Fact]
    public void Slots_and_suggested_amount_follow_the_schedule()
    {
        // With 750 of 1000 paid, installments 1 to 7 show as paid. The 250 left spreads as 100,
        // 100 and 50, so the last slot takes the shortfall.
        var state = State(250m, paid: 750m);
        var slots = DebtPaymentApplicator.BuildInstallmentSlots(state);

        Assert.Equal(7, slots.Count(s => s.Status == "paid"));
        Assert.Equal(new[] { 100m, 100m, 50m }, slots.Where(s => s.Status == "pending").Select(s => s.ExpectedAmount));
        // Slot 9 is worth 100 and slot 10 is worth 50. Slot 3 is already paid and adds nothing,
        // which gives 150.
        Assert.Equal(150m, DebtPaymentApplicator.SuggestAmount(state, new[] { 9, 10, 3 }));
        // CountInstallmentsPaid is also checked on plain values, without a DebtPaymentState.
        Assert.Equal(3, DebtPaymentApplicator.CountInstallmentsPaid(250m, 0m, 12, 1000m));
    }
}
