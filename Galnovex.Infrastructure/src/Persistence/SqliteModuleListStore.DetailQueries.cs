/*
 * Reads a user's debts and expenses, and incomes, from SQLite and turns them into display rows for
 * detail lists. Each method runs one SELECT capped at 200 rows that fills missing columns with
 * COALESCE defaults. For each row it parses a date, compares it to today's local date to set a
 * lateness flag, and maps status, category and frequency keys to text through the class's label
 * helpers. The connection belongs to the caller; each method disposes only its own command and
 * reader. Any exception is caught and turned into an empty list, so a failed query looks the same
 * as having no rows.
 */
using System.Data.Common;
using Microsoft.Data.Sqlite;
using Galnovex.Application.Abstractions;
using Galnovex.Application.ReadModels;

namespace Galnovex.Infrastructure.Persistence;

public sealed partial class SqliteModuleListStore : IModuleListStore
{
    /// <summary>
    /// Builds debt rows and works out installment counts and percent progress from the stored
    /// amounts, since the table holds no paid-installment count.
    /// </summary>
    public async Task<IReadOnlyList<DebtDetailRow>> GetDebtDetailsAsync(SqliteConnection c, long userId, CancellationToken ct = default)
    {
        try
        {
            await using var cmd = c.CreateCommand();
            // Column 10 falls back from next_installment_date to due_date. The ORDER BY uses the
            // raw priority column, and in SQLite NULL priorities sort last under DESC.
            cmd.CommandText = @"SELECT id, creditor,
       COALESCE(principal, 0),
       COALESCE(paid_amount, 0),
       COALESCE(remaining_balance, 0),
       COALESCE(total_installments, 0),
       COALESCE(installment, 0),
       COALESCE(interest_rate, 0),
       COALESCE(status, ''),
       COALESCE(currency, 'USD'),
       COALESCE(next_installment_date, due_date),
       COALESCE(notes, ''),
       COALESCE(priority, ''), start_date, due_date, capital_fund_id
FROM debts
WHERE user_id = $u
ORDER BY priority DESC, remaining_balance DESC
LIMIT 200;";
            cmd.Parameters.AddWithValue("$u", userId);

            var list        = new List<DebtDetailRow>();
            // The es-CO culture is used both to parse dates and to format the "d MMM yyyy" month
            // names, so displayed month abbreviations follow that culture.
            var culture     = System.Globalization.CultureInfo.GetCultureInfo("es-CO");
            // Today's local date is read once, so every row is compared against the same day.
            var hoy         = DateOnly.FromDateTime(DateTime.Today);

            await using var r = await cmd.ExecuteReaderAsync(ct);
            while (await r.ReadAsync(ct))
            {
                // Convert.ToDecimal accepts whichever numeric type SQLite returns for the column,
                // whether integer or real.
                var principal    = Convert.ToDecimal(r.GetValue(2));
                var paid         = Convert.ToDecimal(r.GetValue(3));
                var remaining    = Convert.ToDecimal(r.GetValue(4));
                var totalInst    = Convert.ToInt32(r.GetValue(5));
                var nextAmount   = Convert.ToDecimal(r.GetValue(6));
                var status       = r.GetValue(8)?.ToString() ?? "";

                // With an installment amount, paid installments are paid divided by that amount,
                // floored. For example, 300 paid at 100 gives 3, and the 0.005 added lets 299.996
                // also count as 3. Without an amount, a share of the principal is used instead:
                // 250 paid of 1000 over 12 installments gives 3.
                int inst;
                if (nextAmount > 0)
                    inst = (int)Math.Min(totalInst > 0 ? totalInst : int.MaxValue,
                                          Math.Floor((double)((paid + 0.005m) / nextAmount)));
                else if (totalInst > 0 && principal > 0)
                    inst = (int)Math.Floor((double)((paid / principal) * totalInst));
                else
                    inst = 0;
                // Clamps the count so overpayment never reports more installments than the total.
                // When the total is unknown, the int.MaxValue bound above left the count uncapped.
                if (totalInst > 0) inst = Math.Min(inst, totalInst);

                // Left is null rather than zero when the total is unknown, so the UI can tell
                // "unknown" from "finished".
                var left       = totalInst > 0 ? (int?)Math.Max(0, totalInst - inst) : null;
                // For example, 250 of 1000 gives 25.0, capped at 100. With no principal, progress
                // is all or nothing, based on whether the remaining balance is at or below zero.
                var progress   = principal > 0
                    ? (double)Math.Round(Math.Min(100m, paid / principal * 100m), 1)
                    : (remaining <= 0 ? 100d : 0d);

                var cuotas = totalInst > 0 ? $"{inst} / {totalInst}" : "—";

                DateOnly? nextDate = null;
                // Only the first ten characters are parsed, so a date-time text is read by its
                // date part. A value that fails to parse leaves the date null and the row not late
                // by date.
                var rawDate = r.IsDBNull(10) ? null : r.GetValue(10)?.ToString();
                if (!string.IsNullOrWhiteSpace(rawDate) &&
                    DateOnly.TryParse(rawDate.AsSpan(0, Math.Min(10, rawDate.Length)), culture,
                        System.Globalization.DateTimeStyles.None, out var nd))
                    nextDate = nd;

                // The "paid" and "closed" comparisons are exact and case-sensitive.
                bool isLate = nextDate is not null && nextDate < hoy &&
                              status != "paid" && status != "closed";

                // InstallmentsPaid is null only when neither a total nor an installment amount
                // exists. IsLate is also forced true by an "overdue" status, matched ignoring
                // case, even without a past date.
                list.Add(new DebtDetailRow
                {
                    Id                = Convert.ToInt64(r.GetValue(0)),
                    Acreedor          = r.GetValue(1)?.ToString() ?? "",
                    Notes             = r.GetValue(11)?.ToString() ?? "",
                    Principal         = principal,
                    Paid              = paid,
                    Remaining         = remaining,
                    Cuotas            = cuotas,
                    InstallmentsPaid  = totalInst > 0 || nextAmount > 0 ? inst : null,
                    InstallmentsTotal = totalInst > 0 ? totalInst : null,
                    InstallmentsLeft  = left,
                    Progress          = progress,
                    InterestRate      = Convert.ToDouble(r.GetValue(7)),
                    Estado            = DebtStatusLabel(status),
                    EstadoKey         = status,
                    Currency          = r.GetValue(9)?.ToString() ?? "USD",
                    NextPayment       = nextDate?.ToString("d MMM yyyy", culture) ?? "—",
                    NextPaymentDate   = nextDate,
                    NextAmount        = nextAmount,
                    IsLate            = isLate || string.Equals(status, "overdue", StringComparison.OrdinalIgnoreCase),
                    Priority          = r.GetValue(12)?.ToString() ?? "",
                    StartDate         = TryParseDate(r.GetValue(13)?.ToString()),
                    DueDate           = TryParseDate(r.GetValue(14)?.ToString()),
                    CapitalFundId     = r.IsDBNull(15) ? null : Convert.ToInt64(r.GetValue(15)),
                });
            }
            return list;
        }
        catch { return Array.Empty<DebtDetailRow>(); }
    }

    /// <summary>
    /// With monthOnly set, it lists the current month's expenses, excluding templates, newest
    /// first, dated by spent_at. Otherwise it lists pending, scheduled, template or recurring
    /// expenses, dated by next_due_at or else spent_at, with the oldest spent_at first.
    /// </summary>
    public async Task<IReadOnlyList<ExpenseDetailRow>> GetExpenseDetailsAsync(SqliteConnection c, long userId, bool monthOnly, CancellationToken ct = default)
    {
        try
        {
            await using var cmd = c.CreateCommand();
            // SQLite's 'now' is UTC, so the month compared here is the UTC month, while lateness
            // below uses the local date.
            var monthClause = monthOnly
                ? "WHERE e.user_id = $u AND strftime('%Y-%m', e.spent_at) = strftime('%Y-%m', 'now')\n  AND COALESCE(e.payment_status,'') != 'template'"
                : "WHERE e.user_id = $u AND (COALESCE(e.payment_status,'') IN ('pending','scheduled','template')\n   OR COALESCE(e.is_recurring,0) = 1)";

            // The category falls back from category_group to category to 'other'. A missing
            // frequency becomes 'monthly' for recurring rows and 'one_time' otherwise.
            cmd.CommandText = $@"SELECT e.id,
       COALESCE(NULLIF(e.description,''), 'Gasto'),
       COALESCE(NULLIF(e.category_group,''), NULLIF(e.category,''), 'other'),
       COALESCE(e.frequency, CASE WHEN COALESCE(e.is_recurring,0)=1 THEN 'monthly' ELSE 'one_time' END),
       {(monthOnly ? "e.spent_at" : "COALESCE(e.next_due_at, e.spent_at)")},
       e.amount,
       COALESCE(e.currency, 'USD'),
       COALESCE(e.payment_status, ''),
       COALESCE(p.name, 'General'),
       COALESCE(e.is_recurring, 0)
FROM expenses e
LEFT JOIN projects p ON p.id = e.project_id
{monthClause}
ORDER BY {(monthOnly ? "e.spent_at DESC" : "e.spent_at ASC")}
LIMIT 200;";
            cmd.Parameters.AddWithValue("$u", userId);

            var list    = new List<ExpenseDetailRow>();
            var culture = System.Globalization.CultureInfo.GetCultureInfo("es-CO");
            var hoy     = DateOnly.FromDateTime(DateTime.Today);

            await using var r = await cmd.ExecuteReaderAsync(ct);
            while (await r.ReadAsync(ct))
            {
                var categoriaKey = r.GetValue(2)?.ToString() ?? "other";
                var estadoKey    = r.GetValue(7)?.ToString() ?? "";

                // Parsing runs in two tries: first the ten-character date prefix, then the whole
                // text as a date-time read as local time, for values whose prefix does not parse
                // alone.
                DateOnly? fechaRef = null;
                var rawDate = r.IsDBNull(4) ? null : r.GetValue(4)?.ToString();
                if (!string.IsNullOrWhiteSpace(rawDate) &&
                    DateOnly.TryParse(rawDate.AsSpan(0, Math.Min(10, rawDate.Length)), culture,
                        System.Globalization.DateTimeStyles.None, out var fd))
                    fechaRef = fd;
                else if (!string.IsNullOrWhiteSpace(rawDate) &&
                         DateTime.TryParse(rawDate, culture, System.Globalization.DateTimeStyles.AssumeLocal, out var ddt))
                    fechaRef = DateOnly.FromDateTime(ddt);

                var isPaid = estadoKey == "paid";
                // Paid rows, both spellings of cancelled, and templates are never late, whatever
                // their date.
                var isLate = fechaRef is not null && fechaRef < hoy && !isPaid &&
                             estadoKey != "cancelled" && estadoKey != "canceled" && estadoKey != "template";

                // A template status also counts as recurring, even when is_recurring is 0.
                list.Add(new ExpenseDetailRow
                {
                    Id          = Convert.ToInt64(r.GetValue(0)),
                    Concepto    = r.GetValue(1)?.ToString() ?? "Gasto",
                    CategoriaKey= categoriaKey,
                    Categoria   = ExpenseCategoryLabel(categoriaKey),
                    Frecuencia  = ExpenseFrequencyLabel(r.GetValue(3)?.ToString()),
                    Fecha       = fechaRef?.ToString("d MMM yyyy", culture) ?? "—",
                    DueDate     = fechaRef,
                    IsLate      = isLate,
                    Amount      = Convert.ToDecimal(r.GetValue(5)),
                    Moneda      = r.GetValue(6)?.ToString() ?? "USD",
                    EstadoKey   = estadoKey,
                    Estado      = ExpenseStatusLabel(estadoKey),
                    Proyecto    = r.IsDBNull(8) ? "General" : r.GetValue(8)?.ToString() ?? "General",
                    IsRecurring = Convert.ToInt32(r.GetValue(9)) == 1 || estadoKey == "template",
                });
            }
            return list;
        }
        catch { return Array.Empty<ExpenseDetailRow>(); }
    }

    /// <summary>
    /// Takes no user id. The WHERE clause keeps only rows with a received, pending or scheduled
    /// status, or marked recurring, ordered by next or received date, earliest first.
    /// </summary>
    public async Task<IReadOnlyList<IncomeDetailRow>> GetIncomeDetailsAsync(SqliteConnection c, CancellationToken ct = default)
    {
        try
        {
            await using var cmd = c.CreateCommand();
            // The concept falls back from source to the category name to 'Ingreso'. Without a
            // category, the category is derived from kind. Column 9 is a SQL OR, so it yields 1
            // when the income is mandatory or recurring.
            cmd.CommandText = @"SELECT i.id,
       COALESCE(NULLIF(i.source,''), ic.name, 'Ingreso'),
       i.kind,
       COALESCE(i.frequency, 'one_time'),
       COALESCE(i.next_receive_at, i.received_at),
       i.amount,
       COALESCE(i.currency, 'USD'),
       COALESCE(i.status, ''),
       COALESCE(ic.name, CASE i.kind WHEN 'salary' THEN 'Sueldo' WHEN 'business' THEN 'Negocio' ELSE 'Otros ingresos' END),
       COALESCE(i.is_mandatory,0) OR COALESCE(i.is_recurring,0)
FROM incomes i
LEFT JOIN income_categories ic ON ic.id = i.income_category_id
WHERE COALESCE(i.status,'') IN ('received','pending','scheduled')
   OR COALESCE(i.is_recurring,0) = 1
ORDER BY COALESCE(i.next_receive_at, i.received_at) ASC
LIMIT 200;";

            var list    = new List<IncomeDetailRow>();
            var culture = System.Globalization.CultureInfo.GetCultureInfo("es-CO");
            var hoy     = DateOnly.FromDateTime(DateTime.Today);

            await using var r = await cmd.ExecuteReaderAsync(ct);
            while (await r.ReadAsync(ct))
            {
                var statusKey = r.GetValue(7)?.ToString() ?? "";
                DateOnly? fechaRef = null;
                // Unlike the expense parser, there is no second full date-time try here. A date
                // whose ten-character prefix fails to parse stays null.
                var rawDate = r.IsDBNull(4) ? null : r.GetValue(4)?.ToString();
                if (!string.IsNullOrWhiteSpace(rawDate) &&
                    DateOnly.TryParse(rawDate.AsSpan(0, Math.Min(10, rawDate.Length)), culture,
                        System.Globalization.DateTimeStyles.None, out var fd))
                    fechaRef = fd;

                // Any status other than "received", including an empty one, lets a past date mark
                // the income late.
                var isPaid = statusKey == "received";
                var isLate = fechaRef is not null && fechaRef < hoy && !isPaid;

                list.Add(new IncomeDetailRow
                {
                    Id          = Convert.ToInt64(r.GetValue(0)),
                    Concepto    = r.GetValue(1)?.ToString() ?? "Ingreso",
                    KindKey     = r.GetValue(2)?.ToString() ?? "other",
                    Kind        = IncomeKindLabel(r.GetValue(2)?.ToString()),
                    Frecuencia  = ExpenseFrequencyLabel(r.GetValue(3)?.ToString()),
                    Fecha       = fechaRef?.ToString("d MMM yyyy", culture) ?? "—",
                    DueDate     = fechaRef,
                    IsLate      = isLate,
                    Amount      = Convert.ToDecimal(r.GetValue(5)),
                    Moneda      = r.GetValue(6)?.ToString() ?? "USD",
                    EstadoKey   = statusKey,
                    Estado      = IncomeStatusLabel(statusKey),
                    Categoria   = r.GetValue(8)?.ToString() ?? "Otros ingresos",
                    IsRecurring = Convert.ToInt32(r.GetValue(9)) == 1,
                });
            }
            return list;
        }
        catch { return Array.Empty<IncomeDetailRow>(); }
    }
}
