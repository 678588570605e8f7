/*
 * Works out what a payment does to a debt: how many installments a paid amount covers, the percent
 * paid, a schedule of paid and pending installments, a suggested payment, and the new balances,
 * status and next due date. Apply is the entry point. It checks the amount, resolves which
 * installment numbers the payment targets through NormalizeInstallmentNumbers, and prices them
 * with SuggestAmount, which rebuilds the schedule through BuildInstallmentSlots. Schedule
 * building, due dates and Apply all count installments with the four-argument
 * CountInstallmentsPaid, so their counts agree. Amounts are compared with a 0.009 tolerance to
 * absorb cent rounding.
 */
namespace Galnovex.Domain.Finance;

public static class DebtPaymentApplicator
{
    public const string DebtTargetType = "App\\Models\\Debt";
    public const string MovementType = "debt_payment";

    public static int CountInstallmentsPaid(decimal paidAmount, decimal installment, int? totalInstallments)
    {
        if (installment <= 0)
        {
            return 0;
        }

        // The 0.009 tolerance lets an amount a fraction below a whole multiple still count. For
        // example, 299.995 paid on 100 installments gives 3.00004, which floors to 3. The result
        // is then capped at the declared total.
        var count = (int)Math.Floor((double)((paidAmount + 0.009m) / installment));
        if (totalInstallments is > 0)
        {
            count = Math.Min(count, totalInstallments.Value);
        }

        return Math.Max(0, count);
    }

    public static int CountInstallmentsPaid(decimal paidAmount, decimal installment, int? totalInstallments, decimal principal)
    {
        if (installment > 0)
        {
            return CountInstallmentsPaid(paidAmount, installment, totalInstallments);
        }

        // With no fixed installment, progress is proportional to the principal. For example, 500
        // paid of 1200 over 12 installments gives 5.
        if (totalInstallments is > 0 && principal > 0)
        {
            return Math.Min(
                (int)Math.Floor((double)(paidAmount / principal * totalInstallments.Value)),
                totalInstallments.Value
            );
        }

        return 0;
    }

    public static double ProgressPercent(decimal paidAmount, decimal principal, decimal remaining)
    {
        if (principal > 0)
        {
            // The result is capped at 100 and kept to one decimal; 333 paid of 1000 gives 33.3.
            return (double)Math.Round(Math.Min(100m, paidAmount / principal * 100m), 1, MidpointRounding.AwayFromZero);
        }

        // Without a positive principal there is no ratio, so the debt counts as fully paid only
        // when nothing remains.
        return remaining <= 0 ? 100d : 0d;
    }

    public static IReadOnlyList<DebtInstallmentSlot> BuildInstallmentSlots(DebtPaymentState state, int maxPending = 24)
    {
        var paidCount = CountInstallmentsPaid(state.PaidAmount, state.Installment, state.TotalInstallments, state.Principal);
        var remaining = Math.Max(0m, state.RemainingBalance);

        // The number of pending slots is the declared total minus the paid count, else the
        // remaining balance divided by the installment and rounded up, else one slot for whatever
        // remains.
        int pendingSlots;
        if (state.TotalInstallments is > 0)
        {
            pendingSlots = Math.Max(0, state.TotalInstallments.Value - paidCount);
        }
        else if (state.Installment > 0 && remaining > 0)
        {
            pendingSlots = (int)Math.Ceiling((double)(remaining / state.Installment));
        }
        else
        {
            pendingSlots = remaining > 0 ? 1 : 0;
        }

        // The cap bounds the schedule for open-ended debts. The paid slots are not capped.
        pendingSlots = Math.Min(pendingSlots, maxPending);
        var slots = new List<DebtInstallmentSlot>(paidCount + pendingSlots);

        for (var n = 1; n <= paidCount; n++)
        {
            var dueDate = EstimateDueDate(state, n);
            slots.Add(new DebtInstallmentSlot(
                n,
                dueDate,
                state.Installment > 0 ? state.Installment : 0,
                "paid"
            ));
        }

        // Pending amounts draw down the remaining balance, so the last slot carries the remainder.
        // For example, 250 left on 100 installments gives 100, 100, 50.
        var principalLeft = remaining;
        for (var i = 1; i <= pendingSlots; i++)
        {
            var n = paidCount + i;
            decimal expected;
            if (state.Installment > 0)
            {
                expected = SnapshotIdentity.Round2(Math.Min(state.Installment, principalLeft));
            }
            else
            {
                expected = SnapshotIdentity.Round2(principalLeft);
            }

            // Once the balance is used up, the loop stops early, so a debt with a declared total
            // can list fewer pending slots than its count.
            if (expected <= 0 && principalLeft <= 0)
            {
                break;
            }

            // If the rounded amount is not positive while a balance is left, the whole balance
            // goes into this slot.
            if (expected <= 0)
            {
                expected = SnapshotIdentity.Round2(principalLeft);
            }

            principalLeft = SnapshotIdentity.Round2(Math.Max(0, principalLeft - expected));
            slots.Add(new DebtInstallmentSlot(n, EstimateDueDate(state, n), expected, "pending"));
        }

        return slots;
    }

    public static decimal SuggestAmount(DebtPaymentState state, IReadOnlyList<int> installmentNumbers)
    {
        var remaining = Math.Max(0m, state.RemainingBalance);
        if (remaining <= 0)
        {
            return 0;
        }

        // With no selection, the suggestion is one installment capped at the balance, or the whole
        // balance when there is no fixed installment.
        if (installmentNumbers is null || installmentNumbers.Count == 0)
        {
            return state.Installment > 0
                ? SnapshotIdentity.Round2(Math.Min(state.Installment, remaining))
                : remaining;
        }

        var pending = BuildInstallmentSlots(state)
            .Where(s => s.Status == "pending")
            .ToDictionary(s => s.Number);

        decimal sum = 0;
        // Duplicate numbers and numbers that are not pending slots add nothing, so the sum covers
        // only real pending installments.
        foreach (var n in installmentNumbers.Distinct().OrderBy(x => x))
        {
            if (pending.TryGetValue(n, out var slot))
            {
                sum = SnapshotIdentity.Round2(sum + slot.ExpectedAmount);
            }
        }

        return SnapshotIdentity.Round2(Math.Min(sum, remaining));
    }

    public static DebtPaymentApplied Apply(DebtPaymentState state, DebtPaymentWriteData payment)
    {
        var financed = SnapshotIdentity.Round2(payment.Amount);
        if (financed <= 0.009m)
        {
            throw new InvalidOperationException("El valor del pago debe ser mayor a cero.");
        }

        var remainingBefore = SnapshotIdentity.Round2(Math.Max(0, state.RemainingBalance));
        if (remainingBefore <= 0.009m)
        {
            throw new InvalidOperationException("Esta deuda ya está totalmente pagada.");
        }

        // An amount up to one cent over the balance is accepted; anything larger is rejected.
        if (financed - remainingBefore > 0.01m)
        {
            throw new InvalidOperationException(
                $"El pago ({financed:0.00}) no puede superar el saldo pendiente ({remainingBefore:0.00})."
            );
        }

        var installmentNumbers = NormalizeInstallmentNumbers(state, payment.InstallmentNumbers, financed);
        var applyToReference = SuggestAmount(state, installmentNumbers);
        // The payment is marked custom when it falls short of what the selected installments, or a
        // single installment, would cost.
        var usesCustomValue = installmentNumbers.Count > 0
            ? (financed + 0.009m) < applyToReference
            : state.Installment > 0 && (financed + 0.009m) < Math.Min(state.Installment, remainingBefore);

        var remainingAfter = SnapshotIdentity.Round2(Math.Max(0, remainingBefore - financed));
        var paidBefore = SnapshotIdentity.Round2(Math.Max(0, state.PaidAmount));
        var paidAfter = SnapshotIdentity.Round2(paidBefore + financed);

        var paidCountBefore = CountInstallmentsPaid(paidBefore, state.Installment, state.TotalInstallments, state.Principal);
        var paidCountAfter = CountInstallmentsPaid(paidAfter, state.Installment, state.TotalInstallments, state.Principal);

        int? remainingInstallments = null;
        if (state.TotalInstallments is > 0)
        {
            remainingInstallments = Math.Max(0, state.TotalInstallments.Value - paidCountAfter);
        }
        else if (state.Installment > 0 && remainingAfter > 0)
        {
            remainingInstallments = (int)Math.Ceiling((double)(remainingAfter / state.Installment));
        }
        else
        {
            // When there is neither a declared total nor a fixed installment, the count is 0 once
            // settled and otherwise stays unknown.
            remainingInstallments = remainingAfter <= 0 ? 0 : remainingInstallments;
        }

        var countedInstallments = Math.Max(0, paidCountAfter - paidCountBefore);
        DateOnly? nextInstallmentDate = state.NextInstallmentDate;
        // The due date is cleared when the debt is settled. Otherwise it moves one month for each
        // newly completed installment, or is recomputed from the start date when no next date was
        // set.
        if (remainingAfter <= 0.009m)
        {
            nextInstallmentDate = null;
        }
        else if (countedInstallments > 0 && nextInstallmentDate is { } next)
        {
            nextInstallmentDate = next.AddMonths(countedInstallments);
        }
        else if (countedInstallments > 0 && state.StartDate is { } start)
        {
            nextInstallmentDate = start.AddMonths(paidCountAfter + 1);
        }

        var status = string.IsNullOrWhiteSpace(state.Status) ? "active" : state.Status!;
        // A settled balance forces "paid". A debt still owing that was marked paid or closed is
        // reopened as active.
        if (remainingAfter <= 0.009m)
        {
            status = "paid";
        }
        else if (string.Equals(status, "paid", StringComparison.Ordinal) || string.Equals(status, "closed", StringComparison.Ordinal))
        {
            status = "active";
        }

        if (string.IsNullOrWhiteSpace(status))
        {
            status = "active";
        }

        var progressPercent = ProgressPercent(paidAfter, state.Principal, remainingAfter);

        // Numbers arrive sorted, so the range shows the lowest and highest. Gaps are not shown: a
        // selection of 3 and 5 reads "3-5".
        var movementDescription = installmentNumbers.Count switch
        {
            0 => $"Pago deuda: {state.Creditor}",
            1 => $"Pago cuota {installmentNumbers[0]}: {state.Creditor}",
            _ => $"Pago cuotas {installmentNumbers[0]}-{installmentNumbers[^1]}: {state.Creditor}",
        };

        if (!string.IsNullOrWhiteSpace(payment.Notes))
        {
            movementDescription = $"{movementDescription} — {payment.Notes!.Trim()}";
        }

        return new DebtPaymentApplied(
            financed,
            remainingBefore,
            remainingAfter <= 0.009m ? 0 : remainingAfter,
            paidBefore,
            paidAfter,
            progressPercent,
            paidCountBefore,
            paidCountAfter,
            state.TotalInstallments,
            remainingInstallments,
            status,
            nextInstallmentDate,
            usesCustomValue,
            installmentNumbers,
            movementDescription
        );
    }

    private static IReadOnlyList<int> NormalizeInstallmentNumbers(DebtPaymentState state, IReadOnlyList<int>? numbers, decimal amount)
    {
        // Explicit selections are kept only if they are positive and still pending, then
        // deduplicated and sorted. If none survive, the payment is rejected.
        if (numbers is { Count: > 0 })
        {
            var pending = BuildInstallmentSlots(state)
                .Where(s => s.Status == "pending")
                .Select(s => s.Number)
                .ToHashSet();

            var valid = numbers
                .Where(n => n > 0 && pending.Contains(n))
                .Distinct()
                .OrderBy(n => n)
                .ToList();

            if (valid.Count == 0)
            {
                throw new InvalidOperationException("Selecciona al menos una cuota pendiente válida.");
            }

            return valid;
        }

        if (state.Installment <= 0)
        {
            return Array.Empty<int>();
        }

        var paidCount = CountInstallmentsPaid(state.PaidAmount, state.Installment, state.TotalInstallments, state.Principal);
        // Without a selection, the amount picks whole installments following the paid ones, at
        // least one. For example, with 2 paid and 100 installments, 250 selects 3 and 4, and 50
        // selects 3.
        var count = Math.Max(1, (int)Math.Floor((double)((amount + 0.009m) / state.Installment)));
        var result = new List<int>(count);
        for (var i = 1; i <= count; i++)
        {
            result.Add(paidCount + i);
        }

        return result;
    }

    private static DateOnly? EstimateDueDate(DebtPaymentState state, int installmentNumber)
    {
        // Installment paidCount+1 falls on the stored next date, and each later one falls a month
        // further on. Already-paid numbers are clamped to that next date.
        if (state.NextInstallmentDate is { } next)
        {
            var paidCount = CountInstallmentsPaid(state.PaidAmount, state.Installment, state.TotalInstallments, state.Principal);
            var offset = installmentNumber - paidCount - 1;
            return next.AddMonths(Math.Max(0, offset));
        }

        if (state.StartDate is { } start)
        {
            // Without a next date, installment n is placed n months after the start date. With
            // neither date, no due date is given.
            return start.AddMonths(Math.Max(0, installmentNumber));
        }

        return null;
    }
}
