/*
 * Builds the payment form for one debt from local SQLite. It checks the debt-funding schema over a
 * short-lived read-write connection, then reads the debt row and its linked capital fund over a
 * read-only connection. From that row it derives installment slots, paid and remaining counts, a
 * suggested amount, progress and payment history. It returns null when the database file is
 * absent, the debt row is missing or any step throws.
 */
using System.Runtime.ExceptionServices;
using System.Text.Json;
using Galnovex.Application.Abstractions;
using Galnovex.Application.Finance;
using Galnovex.Application.ReadModels;
using Galnovex.Application.Localization;
using Galnovex.Domain.Finance;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;

namespace Galnovex.Infrastructure.Persistence;

/// <summary>Reads module host list/report chrome from local SQLite when available.</summary>
public sealed partial class SqliteModuleListStore : IModuleListStore
{
    public async Task<DebtPaymentFormReadModel?> LoadDebtPaymentFormAsync(
        long debtId,
        CancellationToken cancellationToken = default)
    {
        // With no database file there is nothing to read, so the caller gets the same null as for
        // an unknown debt.
        if (!_paths.DatabaseExists) return null;

        try
        {
            await using var c = _factory.OpenReadOnly();
            // The read-write connection lives only inside this block, so it is disposed before the
            // SELECT runs on the read-only connection opened above.
            await using (var writeConn = _factory.OpenReadWrite())
            {
                await SqliteDebtFunding.EnsureSchemaAsync(writeConn, cancellationToken).ConfigureAwait(false);
            }

            DebtPaymentState? state = null;
            var notes = "";
            long? fundId = null;
            string? fundName = null;

            await using (var cmd = c.CreateCommand())
            {
                // The reader below reads columns by position (0 to 12), so any change to this
                // column order must be matched there; COALESCE turns null amounts into 0 and fills
                // in default status and currency.
                cmd.CommandText = """
SELECT d.creditor,
       COALESCE(d.principal, 0), COALESCE(d.remaining_balance, 0), COALESCE(d.paid_amount, 0),
       COALESCE(d.installment, 0), d.total_installments,
       d.next_installment_date, d.start_date,
       COALESCE(d.status, 'active'), COALESCE(d.currency, 'COP'),
       COALESCE(d.notes, ''),
       d.capital_fund_id, f.name
FROM debts d
LEFT JOIN capital_funds f ON f.id = d.capital_fund_id
WHERE d.id = $id;
""";
                cmd.Parameters.AddWithValue("$id", debtId);

                await using (var r = await cmd.ExecuteReaderAsync(cancellationToken))
                {
                    // An unknown id yields no row, and the method returns null.
                    if (!await r.ReadAsync(cancellationToken)) return null;

                    notes = r.GetValue(10)?.ToString() ?? "";
                    // A fund id of zero or below counts as no fund; the LEFT JOIN leaves the name
                    // null when the fund row is gone.
                    if (!r.IsDBNull(11) && Convert.ToInt64(r.GetValue(11)) > 0)
                    {
                        fundId = Convert.ToInt64(r.GetValue(11));
                        fundName = r.IsDBNull(12) ? null : r.GetValue(12)?.ToString();
                    }

                    state = new(
                        Convert.ToDecimal(r.GetValue(1)),
                        Convert.ToDecimal(r.GetValue(2)),
                        Convert.ToDecimal(r.GetValue(3)),
                        Convert.ToDecimal(r.GetValue(4)),
                        r.IsDBNull(5) ? null : Convert.ToInt32(r.GetValue(5)),
                        TryParseDate(r.IsDBNull(6) ? null : r.GetValue(6)?.ToString()),
                        TryParseDate(r.IsDBNull(7) ? null : r.GetValue(7)?.ToString()),
                        r.GetValue(8)?.ToString() ?? "active",
                        r.GetValue(9)?.ToString() ?? "COP",
                        r.GetValue(0)?.ToString() ?? "");
                }
            }

            if (state is null) return null;

            var slots = DebtPaymentApplicator.BuildInstallmentSlots(state, 24);
            int paid = DebtPaymentApplicator.CountInstallmentsPaid(
                state.PaidAmount, state.Installment, state.TotalInstallments, state.Principal);
            // With a positive total, left is total minus paid, floored at 0 (12 total, 5 paid
            // gives 7). Without one it is ceil(balance / installment), so 1000 / 300 gives 4. A
            // settled balance gives 0; otherwise the count is unknown (null).
            int? left = state.TotalInstallments is > 0
                ? Math.Max(0, state.TotalInstallments.Value - paid)
                : state.Installment > 0 && state.RemainingBalance > 0
                    ? (int)Math.Ceiling((double)(state.RemainingBalance / state.Installment))
                    : state.RemainingBalance <= 0
                        ? 0
                        : null;

            // The first pending slot becomes the installment the suggested amount is based on.
            var firstPending = slots.FirstOrDefault(s => s.Status == "pending");
            // Any slot status other than "paid" maps to the pending key.
            var options = slots.Select(slot => new DebtInstallmentOptionVm
            {
                Number = slot.Number,
                DueDate = slot.DueDate,
                SuggestedAmount = slot.ExpectedAmount,
                StatusKey = slot.Status == "paid" ? "inst_paid" : "inst_pending",
            }).ToList();

            // History is read over the same read-only connection and tagged with the debt's
            // currency.
            var history = await QueryDebtPaymentHistoryAsync(
                c, debtId, state.Currency, cancellationToken);

            decimal suggested = DebtPaymentApplicator.SuggestAmount(
                state,
                firstPending is null ? null : [firstPending.Number]);

            return new DebtPaymentFormReadModel
            {
                DebtId = debtId,
                Creditor = state.Creditor,
                Notes = notes,
                Currency = state.Currency,
                Principal = state.Principal,
                RemainingBalance = state.RemainingBalance,
                PaidAmount = state.PaidAmount,
                Installment = state.Installment,
                ProgressPercent = DebtPaymentApplicator.ProgressPercent(
                    state.PaidAmount, state.Principal, state.RemainingBalance),
                InstallmentsPaid = paid,
                InstallmentsTotal = state.TotalInstallments,
                InstallmentsLeft = left,
                Status = state.Status,
                NextInstallmentDate = state.NextInstallmentDate,
                SuggestedAmount = suggested,
                CapitalFundId = fundId,
                CapitalFundName = fundName,
                Installments = options,
                PaymentHistory = history,
            };
        }
        catch (Exception ex)
        {
            // Failures are logged only at Debug level, and callers cannot tell them apart from a
            // missing debt.
            _logger.LogDebug(ex, "LoadDebtPaymentForm {DebtId} failed", debtId);
            return null;
        }
    }
}
