/*
 * Keeps a set of running financial totals in memory and records each write as a text entry in
 * Ledger, with every write serialized by one lock. Seed sets the totals directly, and ToAggregates
 * turns them into a SnapshotAggregates record. The write methods either move amounts between
 * totals or only append a ledger line. Income raises TotalIncome and PendingUtility, distribution
 * moves pending utility into AssignedCapital, expenses land in PaidExpenses or
 * CommittedObligations, and vault operations adjust ReservedInVaults. Every write except Seed
 * calls EngineWriteGate.EnsureInside before locking _gate, and most new ids come from one shared
 * counter.
 */
using Galnovex.Domain.Finance;

namespace Galnovex.Infrastructure.Persistence;

/// <summary>
/// Implementación en memoria. Todo pasa por la misma canalización.
/// </summary>
public sealed class InMemoryFinancialMutationStore : IFinancialMutationStore
{
    /// <summary>
    /// Serializes every change to the totals, the ledger and _nextId. All methods here run
    /// synchronously and return completed tasks, so the lock is never held across an await.
    /// </summary>
    private readonly object _gate = new();
    /// <summary>
    /// One counter issues ids for incomes, income sources, expenses, debts, debt payments,
    /// distributions, funds, assets, goals, habits, journal entries, tags and projects, so ids are
    /// unique across those kinds. Seed does not reset it, so ids keep rising after a reseed.
    /// Expense catalog category and subcategory registration do not draw from it.
    /// </summary>
    private long _nextId = 1;

    /// <summary>
    /// Writes other than Seed pass every new total through SnapshotIdentity.Round2 before storing
    /// it.
    /// </summary>
    public decimal TotalIncome { get; private set; }
    public decimal PaidExpenses { get; private set; }
    public decimal AssignedCapital { get; private set; }
    public decimal ReservedInVaults { get; private set; }
    public decimal CommittedObligations { get; private set; }
    /// <summary>
    /// Income not yet distributed. Income registration raises it, DistributeToFundsAsync lowers it,
    /// and ReconcilePendingUtilitiesAsync caps it at available capital.
    /// </summary>
    public decimal PendingUtility { get; private set; }
    /// <summary>
    /// Holds one "operation:args" string per write call, except RegisterIncomeAsync, which writes a
    /// second entry when it reserves vault shares. Only Seed clears it.
    /// </summary>
    public List<string> Ledger { get; } = [];

    /// <summary>
    /// Overwrites all six totals and empties Ledger without calling EnsureInside and without
    /// rounding, so seeded values are stored exactly as given. _nextId is left as it is.
    /// </summary>
    public void Seed(decimal income, decimal paidExpenses, decimal assigned, decimal reserved, decimal committed, decimal pending)
    {
        lock (_gate)
        {
            TotalIncome = income;
            PaidExpenses = paidExpenses;
            AssignedCapital = assigned;
            ReservedInVaults = reserved;
            CommittedObligations = committed;
            PendingUtility = pending;
            Ledger.Clear();
        }
    }

    /// <summary>
    /// Reads the totals without taking _gate. HistoricalResult and CurrentAvailableResult both
    /// equal TotalIncome minus PaidExpenses; for example, 1000 income and 300 paid give 700 for
    /// each. Debt figures are fixed at zero. ActiveFunds and VaultCount are 1 when their amount is
    /// positive and 0 otherwise, so a zero or negative amount counts as none.
    /// </summary>
    public SnapshotAggregates ToAggregates(long userId = 1) =>
        new(GlobalScopeId: Guid.Empty,
            UtilityAmountGenerated: TotalIncome,
            PaidExpenses: PaidExpenses,
            AssignedCapital: AssignedCapital,
            ReservedInVaults: ReservedInVaults,
            CommittedObligations: CommittedObligations,
            DebtOutstanding: 0m,
            UtilityAvailablePending: PendingUtility,
            HistoricalResult: TotalIncome - PaidExpenses,
            CurrentAvailableResult: TotalIncome - PaidExpenses,
            NetDebtExposure: 0m,
            ActiveFunds: AssignedCapital > 0 ? 1 : 0,
            VaultCount: ReservedInVaults > 0 ? 1 : 0,
            VaultReservedAmount: ReservedInVaults);

    /// <summary>
    /// Adds zero to PendingUtility, so the only effect on the totals is to re-round that value.
    /// incomeId appears only in the ledger entry.
    /// </summary>
    public Task RegisterIncomeUtilityAsync(long incomeId, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        lock (_gate)
        {
            PendingUtility = SnapshotIdentity.Round2(PendingUtility + 0m);
            Ledger.Add($"registerIncomeUtility:{incomeId}");
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Raises TotalIncome and PendingUtility by the same amount, but issues no id and reserves no
    /// vault share, unlike RegisterIncomeAsync. A negative amount lowers both. The ledger shows the
    /// amount as passed, not rounded.
    /// </summary>
    public Task RegisterIncomeAmountAsync(decimal amount)
    {
        EngineWriteGate.EnsureInside();
        lock (_gate)
        {
            TotalIncome = SnapshotIdentity.Round2(TotalIncome + amount);
            PendingUtility = SnapshotIdentity.Round2(PendingUtility + amount);
            Ledger.Add($"registerIncomeAmount:{amount}");
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Leaves every total untouched. Only the ledger records the removal.
    /// </summary>
    public Task RemoveIncomeUtilityAsync(long incomeId, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        lock (_gate)
        {
            Ledger.Add($"removeIncomeUtility:{incomeId}");
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Reserves a share of the whole current PendingUtility, not of one income's amount. The
    /// percentages are summed and applied to it. With PendingUtility 200 and percentages 10 and 15,
    /// totalPct is 25, and 50 is added to ReservedInVaults. An empty dictionary adds 0. Each call
    /// adds again, so calling twice for the same incomeId reserves twice.
    /// </summary>
    public Task SyncIncomeVaultReservationsAsync(long incomeId, IReadOnlyDictionary<long, decimal> percentages, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        lock (_gate)
        {
            var totalPct = percentages.Values.Sum();
            var reserved = SnapshotIdentity.Round2(PendingUtility * totalPct / 100m);
            ReservedInVaults = SnapshotIdentity.Round2(ReservedInVaults + reserved);
            Ledger.Add($"syncVaultReservations:{incomeId}:{reserved}");
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Adds the income to TotalIncome and PendingUtility and draws an id. Then, if vault
    /// percentages are given, it reserves their summed share of this income's own amount. Unlike
    /// SyncIncomeVaultReservationsAsync, it does not base the share on all pending utility.
    /// </summary>
    public Task<long> RegisterIncomeAsync(long userId, IncomeWriteData data, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        lock (_gate)
        {
            TotalIncome = SnapshotIdentity.Round2(TotalIncome + data.Amount);
            PendingUtility = SnapshotIdentity.Round2(PendingUtility + data.Amount);
            // The id is drawn before the vault step because the sync ledger entry below is keyed
            // by it.
            var id = _nextId++;
            Ledger.Add($"registerIncome:{userId}:{id}:{data.Amount}");
            // A null or empty VaultPercentages skips the reservation and its ledger entry.
            if (data.VaultPercentages is { Count: > 0 })
            {
                // For an amount of 1000 with percentages 10 and 20, totalPct is 30, so 300 is
                // added to ReservedInVaults and logged under the new id.
                var totalPct = data.VaultPercentages.Values.Sum();
                var reserved = SnapshotIdentity.Round2(data.Amount * totalPct / 100m);
                ReservedInVaults = SnapshotIdentity.Round2(ReservedInVaults + reserved);
                Ledger.Add($"syncVaultReservations:{id}:{reserved}");
            }

            return Task.FromResult(id);
        }
    }

    /// <summary>
    /// Only the ledger changes. No total is adjusted for data.Amount, so the amount added at
    /// registration stays in TotalIncome and PendingUtility.
    /// </summary>
    public Task UpdateIncomeAsync(long incomeId, IncomeWriteData data, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        lock (_gate)
        {
            Ledger.Add($"updateIncome:{incomeId}:{data.Amount}");
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Only the ledger changes. Amounts added when the income was registered remain in the totals.
    /// </summary>
    public Task DeleteIncomeAsync(long incomeId, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        lock (_gate)
        {
            Ledger.Add($"deleteIncome:{incomeId}");
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Draws an id from the shared counter and logs the source name. No total changes.
    /// </summary>
    public Task<long> RegisterIncomeSourceAsync(long userId, IncomeSourceWriteData data, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        lock (_gate)
        {
            var id = _nextId++;
            Ledger.Add($"registerIncomeSource:{userId}:{id}:{data.Name}");
            return Task.FromResult(id);
        }
    }

    /// <summary>
    /// Logs the new name. Nothing else is stored.
    /// </summary>
    public Task UpdateIncomeSourceAsync(long incomeSourceId, IncomeSourceWriteData data, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        lock (_gate)
        {
            Ledger.Add($"updateIncomeSource:{incomeSourceId}:{data.Name}");
            return Task.CompletedTask;
        }
    }

    public Task DeleteIncomeSourceAsync(long incomeSourceId, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        lock (_gate)
        {
            Ledger.Add($"deleteIncomeSource:{incomeSourceId}");
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Reads under the lock but without EnsureInside, so it can be called outside the write gate.
    /// It returns the store-wide PendingUtility, floored at zero and rounded, for any userId and
    /// utilityId.
    /// </summary>
    public Task<decimal> GetUtilityRawPendingAsync(long userId, long utilityId, CancellationToken cancellationToken = default)
    {
        lock (_gate)
        {
            return Task.FromResult(SnapshotIdentity.Round2(Math.Max(0m, PendingUtility)));
        }
    }

    /// <summary>
    /// Moves pending utility into AssignedCapital, limited by the capital available. It validates
    /// the percentage total, works out an amount to consume, rejects results that round to nothing,
    /// shifts that amount and returns a new id.
    /// </summary>
    public Task<long> DistributeToFundsAsync(long userId, long utilityId, IReadOnlyList<FundAllocation> allocations, string notes, decimal availableCapital, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        lock (_gate)
        {
            // The allocation percentages are summed and rounded before EnsureAssignmentTotal
            // judges them. The allocations are used for nothing else in this method.
            DistributionPercentageRules.EnsureAssignmentTotal(SnapshotIdentity.Round2(allocations.Sum(a => a.Percentage)));
            // The first input is TotalIncome minus PaidExpenses floored at zero, so expenses above
            // income give a base of 0 rather than a negative one.
            var identity = SnapshotIdentity.Compute(
                Math.Max(0m, TotalIncome - PaidExpenses),
                AssignedCapital,
                ReservedInVaults,
                CommittedObligations);
            // A negative availableCapital defers to the computed identity figure, while zero or
            // more is taken from the caller after rounding. Passing -1 uses SnapshotIdentity's
            // value, but passing 0 forces zero available.
            var available = availableCapital >= 0m ? SnapshotIdentity.Round2(availableCapital) : identity.AvailableCapital;
            // DistributableFor.Compute weighs PendingUtility against the available figure. Its
            // Effective value, rounded, is the amount actually moved.
            var consume = SnapshotIdentity.Round2(DistributableFor.Compute(PendingUtility, available).Effective);
            // A value of 0.009 or less, including zero and negatives, throws before any total, the
            // counter or the ledger changes. 0.01 is the smallest value that passes.
            if (consume <= 0.009m)
                throw new InvalidOperationException("La utilidad fue consumida por movimientos posteriores. No hay liquidez disponible para asignar.");

            AssignedCapital = SnapshotIdentity.Round2(AssignedCapital + consume);
            // Pending is floored at zero in case consume exceeds it. For example, pending 40 with
            // consume 50 leaves pending at 0, while AssignedCapital still rises by the full 50.
            PendingUtility = SnapshotIdentity.Round2(Math.Max(0m, PendingUtility - consume));
            var id = _nextId++;
            Ledger.Add($"distributeToFunds:{utilityId}:{consume}");
            return Task.FromResult(id);
        }
    }

    /// <summary>
    /// An expense lands in one bucket or none. A status of "paid" in any letter case, such as
    /// "PAID", adds it to PaidExpenses. Otherwise, CommitsLiquidity adds it to
    /// CommittedObligations. If neither applies, no total changes, but an id is still issued and
    /// logged.
    /// </summary>
    public Task<long> RegisterExpenseAsync(long userId, ExpenseWriteData data, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        lock (_gate)
        {
            if (string.Equals(data.PaymentStatus, "paid", StringComparison.OrdinalIgnoreCase))
                PaidExpenses = SnapshotIdentity.Round2(PaidExpenses + data.Amount);
            else if (data.CommitsLiquidity)
                CommittedObligations = SnapshotIdentity.Round2(CommittedObligations + data.Amount);

            var id = _nextId++;
            Ledger.Add($"registerExpense:{id}:{data.Amount}:{data.PaymentStatus}");
            return Task.FromResult(id);
        }
    }

    /// <summary>
    /// Only the ledger changes. No total is moved for the new amount or status.
    /// </summary>
    public Task UpdateExpenseAsync(long expenseId, ExpenseWriteData data, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        lock (_gate)
        {
            Ledger.Add($"updateExpense:{expenseId}:{data.Amount}:{data.PaymentStatus}");
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Only the ledger changes. The expense's amount stays in whichever total it was added to.
    /// </summary>
    public Task DeleteExpenseAsync(long expenseId, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        lock (_gate)
        {
            Ledger.Add($"deleteExpense:{expenseId}");
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Draws an id and logs the creditor and principal. The principal is not added to any total,
    /// and ToAggregates reports debt as zero in any case.
    /// </summary>
    public Task<long> RegisterDebtAsync(long userId, DebtWriteData data, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        lock (_gate)
        {
            var id = _nextId++;
            Ledger.Add($"registerDebt:{id}:{data.Creditor}:{data.Principal}");
            return Task.FromResult(id);
        }
    }

    public Task UpdateDebtAsync(long debtId, DebtWriteData data, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        lock (_gate)
        {
            Ledger.Add($"updateDebt:{debtId}:{data.Creditor}");
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Applies the payment to a debt state built only from the payment data and debtId, because no
    /// debt is stored here. It then lowers CommittedObligations by the applied amount and returns
    /// the applicator's figures along with a new payment id.
    /// </summary>
    public Task<DebtPaymentResult> RegisterDebtPaymentAsync(long userId, long debtId, DebtPaymentWriteData data, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        lock (_gate)
        {
            // The state's first argument is twice the payment amount, the count argument is 2,
            // both date arguments are PaidAt, the status is "active", the currency is "COP", and
            // the label is built from debtId. The outcome therefore depends only on data and
            // debtId.
            var state = new DebtPaymentState(
                SnapshotIdentity.Round2(data.Amount * 2),
                data.Amount,
                0m,
                data.Amount,
                (int?)2,
                (DateOnly?)data.PaidAt,
                (DateOnly?)data.PaidAt,
                "active",
                "COP",
                $"debt-{debtId}");
            var applied = DebtPaymentApplicator.Apply(state, data);
            // The reduction is floored at zero. With 100 committed and 150 applied,
            // CommittedObligations becomes 0, not -50.
            CommittedObligations = SnapshotIdentity.Round2(Math.Max(0m, CommittedObligations - applied.AmountApplied));
            var paymentId = _nextId++;
            Ledger.Add($"registerDebtPayment:{paymentId}:{debtId}:{applied.AmountApplied}");
            return Task.FromResult(new DebtPaymentResult(
                PaymentId: paymentId,
                DebtId: debtId,
                AmountApplied: applied.AmountApplied,
                RemainingAfter: applied.RemainingAfter,
                PaidAfter: applied.PaidAfter,
                ProgressPercent: applied.ProgressPercent,
                InstallmentsPaidAfter: applied.InstallmentsPaidAfter,
                InstallmentsTotal: applied.InstallmentsTotal,
                InstallmentsLeft: applied.InstallmentsLeft,
                StatusAfter: applied.StatusAfter,
                NextInstallmentDateAfter: applied.NextInstallmentDateAfter,
                IsPartial: applied.IsPartial,
                InstallmentNumbers: applied.InstallmentNumbers));
        }
    }

    /// <summary>
    /// Only the ledger changes. Amounts move from committed to paid only through
    /// MarkExpensePaidAmountAsync.
    /// </summary>
    public Task MarkExpensePaidAsync(long expenseId, DateTimeOffset? paidAt, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        lock (_gate)
        {
            Ledger.Add($"markExpensePaid:{expenseId}");
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Moves at most the committed amount into PaidExpenses. With 80 committed and an amount of
    /// 100, move is 80, leaving 0 committed and adding 80 to paid. A negative amount passes through
    /// Math.Min unchanged, which raises CommittedObligations and lowers PaidExpenses.
    /// </summary>
    public Task MarkExpensePaidAmountAsync(decimal amount)
    {
        EngineWriteGate.EnsureInside();
        lock (_gate)
        {
            var move = SnapshotIdentity.Round2(Math.Min(amount, CommittedObligations));
            CommittedObligations = SnapshotIdentity.Round2(CommittedObligations - move);
            PaidExpenses = SnapshotIdentity.Round2(PaidExpenses + move);
            Ledger.Add($"markExpensePaidAmount:{move}");
        }

        return Task.CompletedTask;
    }

    public Task RecordVaultMovementAsync(long vaultId, VaultMovementKind kind, decimal amount, string? description, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        lock (_gate)
        {
            // The sign of amount is ignored. Deposit and ProfitAllocation add its absolute value,
            // and every other kind subtracts it.
            var signed = kind is VaultMovementKind.Deposit or VaultMovementKind.ProfitAllocation ? Math.Abs(amount) : -Math.Abs(amount);
            // The total is floored at zero. With 50 reserved and a withdrawal of 80 or -80, the
            // result is 0. The ledger still shows the raw amount and kind.
            ReservedInVaults = SnapshotIdentity.Round2(Math.Max(0m, ReservedInVaults + signed));
            Ledger.Add($"vaultMovement:{vaultId}:{kind}:{amount}");
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Caps ReservedInVaults at income minus paid expenses, floored at zero. With income 1000, paid
    /// 300 and 900 reserved, reserves drop to 700. Reserves at or below the cap are left as they
    /// are, so this never raises them.
    /// </summary>
    public Task AlignVaultReservesAsync(long userId, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        lock (_gate)
        {
            var fundCap = SnapshotIdentity.Round2(Math.Max(0m, TotalIncome - PaidExpenses));
            if (ReservedInVaults > fundCap)
                ReservedInVaults = fundCap;
            Ledger.Add($"alignVaultReserves:{userId}");
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Delegates to AlignVaultReservesAsync, so the ledger shows an alignVaultReserves entry and no
    /// rebuild entry.
    /// </summary>
    public Task RebuildVaultReservesAsync(long userId, CancellationToken cancellationToken = default) => AlignVaultReservesAsync(userId, cancellationToken);

    /// <summary>
    /// Lowers PendingUtility to the available capital that SnapshotIdentity computes from the same
    /// four inputs used in DistributeToFundsAsync. Because it takes the minimum, it never raises
    /// pending. Run it after expenses, reserves or commitments grow so that pending does not exceed
    /// what is available.
    /// </summary>
    public Task ReconcilePendingUtilitiesAsync(long userId, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        lock (_gate)
        {
            var identity = SnapshotIdentity.Compute(
                Math.Max(0m, TotalIncome - PaidExpenses),
                AssignedCapital,
                ReservedInVaults,
                CommittedObligations);
            PendingUtility = SnapshotIdentity.Round2(Math.Min(PendingUtility, identity.AvailableCapital));
            Ledger.Add($"reconcilePending:{userId}");
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Logs the call. No total is recomputed.
    /// </summary>
    public Task RecalculateAsync(long userId, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        lock (_gate)
        {
            Ledger.Add($"recalculate:{userId}");
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Logs the call. No total is rebuilt.
    /// </summary>
    public Task RebuildBalancesAsync(long userId, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        lock (_gate)
        {
            Ledger.Add($"rebuildBalances:{userId}");
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Logs the call. AssignedCapital is not changed.
    /// </summary>
    public Task RealignCapitalFundsAsync(long userId, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        lock (_gate)
        {
            Ledger.Add($"realignCapitalFunds:{userId}");
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Draws an id but leaves AssignedCapital unchanged. Capital reaches funds only through
    /// DistributeToFundsAsync.
    /// </summary>
    public Task<long> RegisterCapitalFundAsync(long userId, CapitalFundWriteData data, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        lock (_gate)
        {
            var id = _nextId++;
            Ledger.Add($"registerCapitalFund:{userId}:{data.Name}:{id}");
            return Task.FromResult(id);
        }
    }

    /// <summary>
    /// Fund update, delete and restore each log one entry and change no total.
    /// </summary>
    public Task UpdateCapitalFundAsync(long fundId, CapitalFundWriteData data, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        lock (_gate)
        {
            Ledger.Add($"updateCapitalFund:{fundId}:{data.Name}");
            return Task.CompletedTask;
        }
    }

    public Task DeleteCapitalFundAsync(long fundId, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        lock (_gate)
        {
            Ledger.Add($"deleteCapitalFund:{fundId}");
            return Task.CompletedTask;
        }
    }

    public Task RestoreCapitalFundAsync(long fundId, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        lock (_gate)
        {
            Ledger.Add($"restoreCapitalFund:{fundId}");
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Asset and asset type operations only draw ids or write ledger entries. No asset value enters
    /// any total.
    /// </summary>
    public Task<long> RegisterAssetAsync(long userId, AssetWriteData data, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        lock (_gate)
        {
            var id = _nextId++;
            Ledger.Add($"registerAsset:{userId}:{data.Name}:{id}");
            return Task.FromResult(id);
        }
    }

    public Task UpdateAssetAsync(long assetId, AssetWriteData data, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        lock (_gate)
        {
            Ledger.Add($"updateAsset:{assetId}:{data.Name}");
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// newValue is logged as passed and is not stored anywhere else.
    /// </summary>
    public Task UpdateAssetValueAsync(long assetId, decimal newValue, string note, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        lock (_gate)
        {
            Ledger.Add($"updateAssetValue:{assetId}:{newValue}");
            return Task.CompletedTask;
        }
    }

    public Task ToggleAssetArchiveAsync(long assetId, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        lock (_gate)
        {
            Ledger.Add($"toggleAssetArchive:{assetId}");
            return Task.CompletedTask;
        }
    }

    public Task DeleteAssetAsync(long assetId, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        lock (_gate)
        {
            Ledger.Add($"deleteAsset:{assetId}");
            return Task.CompletedTask;
        }
    }

    public Task<long> RegisterAssetTypeAsync(long userId, AssetTypeWriteData data, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        lock (_gate)
        {
            var id = _nextId++;
            Ledger.Add($"registerAssetType:{userId}:{data.Name}:{id}");
            return Task.FromResult(id);
        }
    }

    public Task UpdateAssetTypeAsync(long assetTypeId, AssetTypeWriteData data, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        lock (_gate)
        {
            Ledger.Add($"updateAssetType:{assetTypeId}:{data.Name}");
            return Task.CompletedTask;
        }
    }

    public Task ToggleAssetTypeArchiveAsync(long assetTypeId, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        lock (_gate)
        {
            Ledger.Add($"toggleAssetTypeArchive:{assetTypeId}");
            return Task.CompletedTask;
        }
    }

    public Task DeleteAssetTypeAsync(long assetTypeId, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        lock (_gate)
        {
            Ledger.Add($"deleteAssetType:{assetTypeId}");
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Returns 1 for every new category instead of drawing from _nextId, so repeated registrations
    /// report the same id.
    /// </summary>
    public Task<long> RegisterExpenseCatalogCategoryAsync(long userId, ExpenseCatalogCategoryWriteData data, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        lock (_gate)
        {
            Ledger.Add($"registerExpenseCategory:{data.Name}");
            return Task.FromResult(1L);
        }
    }

    public Task UpdateExpenseCatalogCategoryAsync(long categoryId, ExpenseCatalogCategoryWriteData data, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        lock (_gate)
        {
            Ledger.Add($"updateExpenseCategory:{categoryId}");
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// status and direction are logged as given. No catalog state is kept to check them against.
    /// </summary>
    public Task SetExpenseCatalogCategoryStatusAsync(long categoryId, string status, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        lock (_gate)
        {
            Ledger.Add($"setExpenseCategoryStatus:{categoryId}:{status}");
            return Task.CompletedTask;
        }
    }

    public Task DeleteExpenseCatalogCategoryAsync(long categoryId, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        lock (_gate)
        {
            Ledger.Add($"deleteExpenseCategory:{categoryId}");
            return Task.CompletedTask;
        }
    }

    public Task MoveExpenseCatalogCategoryAsync(long categoryId, string direction, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        lock (_gate)
        {
            Ledger.Add($"moveExpenseCategory:{categoryId}:{direction}");
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Returns the id it received, not a new one, so the copy shares its source's id.
    /// </summary>
    public Task<long> DuplicateExpenseCatalogCategoryAsync(long categoryId, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        lock (_gate)
        {
            Ledger.Add($"duplicateExpenseCategory:{categoryId}");
            return Task.FromResult(categoryId);
        }
    }

    /// <summary>
    /// Like category registration, this reports 1 for every subcategory without using the counter.
    /// </summary>
    public Task<long> RegisterExpenseCatalogSubcategoryAsync(long userId, long categoryId, ExpenseCatalogSubcategoryWriteData data, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        lock (_gate)
        {
            Ledger.Add($"registerExpenseSubcategory:{categoryId}:{data.Name}");
            return Task.FromResult(1L);
        }
    }

    public Task UpdateExpenseCatalogSubcategoryAsync(long subcategoryId, ExpenseCatalogSubcategoryWriteData data, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        lock (_gate)
        {
            Ledger.Add($"updateExpenseSubcategory:{subcategoryId}");
            return Task.CompletedTask;
        }
    }

    public Task SetExpenseCatalogSubcategoryStatusAsync(long subcategoryId, string status, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        lock (_gate)
        {
            Ledger.Add($"setExpenseSubcategoryStatus:{subcategoryId}:{status}");
            return Task.CompletedTask;
        }
    }

    public Task DeleteExpenseCatalogSubcategoryAsync(long subcategoryId, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        lock (_gate)
        {
            Ledger.Add($"deleteExpenseSubcategory:{subcategoryId}");
            return Task.CompletedTask;
        }
    }

    public Task MoveExpenseCatalogSubcategoryAsync(long subcategoryId, string direction, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        lock (_gate)
        {
            Ledger.Add($"moveExpenseSubcategory:{subcategoryId}:{direction}");
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Goal, habit, journal, tag and project operations only draw ids or log entries. None of them
    /// touches a financial total.
    /// </summary>
    public Task<long> RegisterGoalAsync(long userId, GoalWriteData data, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        lock (_gate)
        {
            var id = _nextId++;
            Ledger.Add($"registerGoal:{userId}:{data.Title}:{id}");
            return Task.FromResult(id);
        }
    }

    public Task UpdateGoalAsync(long goalId, GoalWriteData data, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        lock (_gate)
        {
            Ledger.Add($"updateGoal:{goalId}:{data.Title}");
            return Task.CompletedTask;
        }
    }

    public Task SetGoalStatusAsync(long goalId, string status, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        lock (_gate)
        {
            Ledger.Add($"setGoalStatus:{goalId}:{status}");
            return Task.CompletedTask;
        }
    }

    public Task DeleteGoalAsync(long goalId, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        lock (_gate)
        {
            Ledger.Add($"deleteGoal:{goalId}");
            return Task.CompletedTask;
        }
    }

    public Task<long> RegisterHabitAsync(long userId, HabitWriteData data, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        lock (_gate)
        {
            var id = _nextId++;
            Ledger.Add($"registerHabit:{userId}:{data.Name}:{id}");
            return Task.FromResult(id);
        }
    }

    public Task UpdateHabitAsync(long habitId, HabitWriteData data, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        lock (_gate)
        {
            Ledger.Add($"updateHabit:{habitId}:{data.Name}");
            return Task.CompletedTask;
        }
    }

    public Task SetHabitArchivedAsync(long habitId, bool archived, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        lock (_gate)
        {
            Ledger.Add($"setHabitArchived:{habitId}:{archived}");
            return Task.CompletedTask;
        }
    }

    public Task DeleteHabitAsync(long habitId, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        lock (_gate)
        {
            Ledger.Add($"deleteHabit:{habitId}");
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Returns true on every call, so the caller cannot learn the toggled state from the result.
    /// Each call adds another entry.
    /// </summary>
    public Task<bool> ToggleHabitTodayAsync(long habitId, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        lock (_gate)
        {
            Ledger.Add($"toggleHabitToday:{habitId}");
            return Task.FromResult(true);
        }
    }

    /// <summary>
    /// Draws a new id on every call, even for a date logged before. EntryDate is written into the
    /// entry as yyyy-MM-dd.
    /// </summary>
    public Task<long> UpsertJournalEntryAsync(long userId, JournalWriteData data, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        lock (_gate)
        {
            var id = _nextId++;
            Ledger.Add($"upsertJournalEntry:{userId}:{data.EntryDate:yyyy-MM-dd}:{id}");
            return Task.FromResult(id);
        }
    }

    public Task DeleteJournalEntryAsync(long journalEntryId, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        lock (_gate)
        {
            Ledger.Add($"deleteJournalEntry:{journalEntryId}");
            return Task.CompletedTask;
        }
    }

    public Task<long> RegisterJournalTagAsync(long userId, string name, string? color = null, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        lock (_gate)
        {
            var id = _nextId++;
            Ledger.Add($"registerJournalTag:{userId}:{name}:{id}");
            return Task.FromResult(id);
        }
    }

    public Task<long> RegisterHabitCategoryAsync(long userId, string name, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        lock (_gate)
        {
            var id = _nextId++;
            Ledger.Add($"registerHabitCategory:{userId}:{name}:{id}");
            return Task.FromResult(id);
        }
    }

    public Task<long> RegisterProjectAsync(long userId, ProjectWriteData data, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        lock (_gate)
        {
            var id = _nextId++;
            Ledger.Add($"registerProject:{userId}:{data.Name}:{id}");
            return Task.FromResult(id);
        }
    }

    public Task UpdateProjectAsync(long projectId, ProjectWriteData data, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        lock (_gate)
        {
            Ledger.Add($"updateProject:{projectId}:{data.Name}");
            return Task.CompletedTask;
        }
    }

    public Task DeleteProjectAsync(long projectId, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        lock (_gate)
        {
            Ledger.Add($"deleteProject:{projectId}");
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// The payment amount is logged with the project id but is not added to TotalIncome or any
    /// other total.
    /// </summary>
    public Task<long> RegisterProjectPaymentAsync(long userId, ProjectPaymentWriteData data, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        lock (_gate)
        {
            var paymentId = _nextId++;
            Ledger.Add($"registerProjectPayment:{paymentId}:{data.ProjectId}:{data.Amount}");
            return Task.FromResult(paymentId);
        }
    }

    /// <summary>
    /// Logs the new amount. Nothing else changes.
    /// </summary>
    public Task UpdateProjectPaymentAsync(long paymentId, ProjectPaymentWriteData data, CancellationToken cancellationToken = default)
    {
        EngineWriteGate.EnsureInside();
        lock (_gate)
        {
            Ledger.Add($"updateProjectPayment:{paymentId}:{data.Amount}");
            return Task.CompletedTask;
        }
    }
}
