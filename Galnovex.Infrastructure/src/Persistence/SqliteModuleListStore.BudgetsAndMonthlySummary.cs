/*
 * Reads finance data from a SQLite connection and shapes it into display rows for list and summary
 * screens. Two fixed queries, for budget health and monthly plan summary, share one reader routine
 * that maps six positional columns into ModuleListRow, so each query must keep that column order.
 * The income and expense detail methods run their own queries and turn stored dates into short
 * labels through two static helpers. Each public method creates a fresh command on the shared
 * connection and returns an empty list instead of throwing when the query or row mapping fails;
 * the income method first retries with a simpler query.
 */
using Galnovex.Application.Abstractions;
using Galnovex.Application.ReadModels;
using Microsoft.Data.Sqlite;
using System.Globalization;

namespace Galnovex.Infrastructure.Persistence;

/// <summary>
/// sqlite-001: Implementaciones SQLite para instrumentos (presupuestos, proyección,
/// adopción de verdad) — T2.7 del plan Sprint 1-2.
///
/// Cada query respeta el shape de <see cref="ModuleListRow"/>: 4 slots -
/// Primary (línea principal), Secondary (datos clave), Tertiary (metadata),
/// Status (badge de estado). Status se clasifica por reglas de negocio.
///
/// IDs en SQLite son INTEGER (long en C#); Id devuelto en ModuleListRow es <see cref="long"/>.
/// </summary>
public sealed class SqliteModuleListStore : IModuleListStore
{
    /// <summary>
    /// Spent per budget sums expenses whose category name equals the budget's category, within
    /// period_start through period_end, or through today's local date when period_end is NULL.
    /// COALESCE turns "no matching expenses" into 0.0. Columns feed Fetch as Primary = category,
    /// Secondary = period text (NULL end shows "rolling"), Tertiary = label, Amount = limit,
    /// Status. Overspent needs spent strictly above the limit: with a limit of 100, spent 100 is
    /// 'ok' and 100.01 is 'overspent'.
    /// </summary>
    const string BudgetQuery = @"
WITH spent_summary AS (
    SELECT b.id AS budget_id,
           COALESCE((SELECT SUM(e.value)
                     FROM expenses e
                     JOIN recurring_expense_categories c ON c.id = e.category_id
                     WHERE c.name = b.category
                       AND date(e.date) >= date(b.period_start)
                       AND date(e.date) <= COALESCE(date(b.period_end), date('now', 'localtime'))), 0.0) AS spent
    FROM budgets b
)
SELECT b.id,
       COALESCE(i.name, 'Sin categoría') AS category_name,
       b.period_start || ' a ' || COALESCE(date(b.period_end), 'rolling') AS period,
       'Presupuesto: ' || CASE WHEN s.spent > b.limit_amount THEN 'SOBREGIRADO' ELSE 'DENTRO' END AS sobre,
       b.limit_amount AS limit_amount,
       CASE WHEN s.spent > b.limit_amount THEN 'overspent' ELSE 'ok' END AS status
FROM budgets b
LEFT JOIN spent_summary s ON s.budget_id = b.id
LEFT JOIN recurring_expense_categories i ON i.name = b.category
LEFT JOIN plans p ON p.id = (SELECT MIN(p2.id) FROM plans p2 WHERE p2.period_start = b.period_start);";

    /// <summary>
    /// Incomes and expenses are summed per plan_id in separate subqueries before joining, so each
    /// plan joins to at most one income row and one expense row and neither total is multiplied by
    /// the other table's row count. A plan with no incomes or expenses shows 0, and a missing
    /// currency shows USD. Status is 'positive' when available is zero or more, so an available of
    /// 0 counts as positive.
    /// </summary>
    const string MonthlySummaryQuery = @"
SELECT m.id,
       m.year_month || ' - Proyección',
       m.plan_date,
       'Renta: ' || COALESCE(CAST(COALESCE(i.income, 0) AS TEXT), '0') || ' ' || COALESCE(m.currency, 'USD') || ' | Gasto: ' || COALESCE(CAST(COALESCE(e.expense, 0) AS TEXT), '0') || ' ' || COALESCE(m.currency, 'USD'),
       COALESCE(m.available, 0),
       CASE WHEN COALESCE(m.available, 0) >= 0 THEN 'positive' ELSE 'negative' END
FROM monthly_plans m
LEFT JOIN (
    SELECT plan_id, SUM(Amount) AS income FROM incomes GROUP BY plan_id
) i ON i.plan_id = m.id
LEFT JOIN (
    SELECT plan_id, SUM(value) AS expense FROM expenses GROUP BY plan_id
) e ON e.plan_id = m.id;";

    /// <summary>
    /// Shared by every query. The class never opens or disposes it, so the caller owns its lifetime
    /// and must open it first; a closed connection makes each query fail, and the methods return
    /// empty lists.
    /// </summary>
    readonly SqliteConnection c;

    public SqliteModuleListStore(SqliteConnection connection)
        => c = connection ?? throw new ArgumentNullException(nameof(connection));

    public async Task<IReadOnlyList<ModuleListRow>> GetBudgetHealthAsync(CancellationToken ct = default)
        => await Fetch(BudgetQuery, ct);

    public async Task<IReadOnlyList<ModuleListRow>> GetMonthlySummaryAsync(CancellationToken ct = default)
        => await Fetch(MonthlySummaryQuery, ct);

    /// <summary>
    /// Maps columns by position: 0 Id, 1 Primary, 2 Secondary, 3 Tertiary, 4 Amount, 5 Status.
    /// NULLs become 0 or an empty string. Any exception, including cancellation through ct, yields
    /// an empty array rather than a partial list.
    /// </summary>
    async Task<IReadOnlyList<ModuleListRow>> Fetch(string sql, CancellationToken ct)
    {
        try
        {
            await using var cmd = c.CreateCommand();
            cmd.CommandText = sql;

            var rows = new List<ModuleListRow>();

            await using var reader = await cmd.ExecuteReaderAsync(ct);
            while (await reader.ReadAsync(ct))
            {
                rows.Add(new ModuleListRow
                {
                    Id = reader.IsDBNull(0) ? 0 : Convert.ToInt64(reader.GetValue(0)),
                    Primary = reader.IsDBNull(1) ? "" : reader.GetValue(1)?.ToString() ?? "",
                    Secondary = reader.IsDBNull(2) ? "" : reader.GetValue(2)?.ToString() ?? "",
                    Tertiary = reader.IsDBNull(3) ? "" : reader.GetValue(3)?.ToString() ?? "",
                    Amount = reader.IsDBNull(4) ? 0 : Convert.ToDecimal(reader.GetValue(4)),
                    Status = reader.IsDBNull(5) ? "" : reader.GetValue(5)?.ToString() ?? "",
                });
            }

            return rows;
        }
        catch
        {
            return Array.Empty<ModuleListRow>();
        }
    }

    /// <summary>Detalle de ingresos para la pestaña Resumen: fuente, descripción,
    /// modalidad y el método de pago usado (crypto-001).</summary>
    public async Task<IReadOnlyList<IncomeDetailRow>> GetIncomeDetailsAsync(CancellationToken ct = default)
    {
        try
        {
            await using var cmd = c.CreateCommand();
            // Returns at most the 200 most recent incomes by received_at. Column 9 is the payment
            // method name; source color and icon sit at 10 and 11, with defaults when the source
            // is missing or its icon is empty.
            cmd.CommandText = @"SELECT i.id,
       COALESCE(s.name, 'Sin fuente'),
       COALESCE(CAST(i.income_source_id AS TEXT), ''),
       COALESCE(NULLIF(i.description,''), '—'),
       i.amount,
       COALESCE(i.currency, 'USD'),
       i.received_at,
       COALESCE(strftime('%H:%M', i.created_at), '—'),
       COALESCE(i.is_recurring, 0),
       COALESCE(pm.name, '—'),
       COALESCE(s.color, '#94A3B8'),
       COALESCE(NULLIF(s.icon,''), 'wallet')
FROM incomes i
LEFT JOIN income_sources s ON s.id = i.income_source_id
LEFT JOIN payment_methods pm ON pm.id = i.payment_method_id
ORDER BY i.received_at DESC
LIMIT 200;";

            var rows = new List<IncomeDetailRow>();
            await using var reader = await cmd.ExecuteReaderAsync(ct);
            while (await reader.ReadAsync(ct))
            {
                // The source name is used for both Fuente and Categoria.
                var fuente = reader.GetValue(1)?.ToString() ?? "Sin fuente";
                // IsRecurring is true only when the stored value is exactly 1, and a NULL counts
                // as 0. An exception while mapping any row, for example from FormatIncomeFecha,
                // also sends control to the fallback query below.
                rows.Add(new IncomeDetailRow
                {
                    Id = Convert.ToInt64(reader.GetValue(0)),
                    Fuente = fuente,
                    FuenteId = reader.GetValue(2)?.ToString() ?? "",
                    FuenteColor = reader.FieldCount > 10 && !reader.IsDBNull(10) ? reader.GetValue(10)?.ToString() ?? "#94A3B8" : "#94A3B8",
                    FuenteIcon = reader.FieldCount > 11 && !reader.IsDBNull(11) ? reader.GetValue(11)?.ToString() ?? "wallet" : "wallet",
                    Descripcion = reader.GetValue(3)?.ToString() ?? "—",
                    Amount = Convert.ToDecimal(reader.GetValue(4)),
                    Moneda = reader.GetValue(5)?.ToString() ?? "USD",
                    Fecha = FormatIncomeFecha(reader.GetValue(6)?.ToString()),
                    Hora = reader.GetValue(7)?.ToString() ?? "—",
                    IsRecurring = Convert.ToInt32(reader.GetValue(8)) == 1,
                    Categoria = fuente,
                    Metodo = !reader.IsDBNull(9) ? reader.GetValue(9)?.ToString() ?? "—" : "—",
                    Estado = "Recibido",
                });
            }

            return rows;
        }
        catch
        {
            // Compatibilidad con esquemas sin la columna payment_method_id / sin LEFT JOIN viable.
            try
            {
                await using var cmd = c.CreateCommand();
                // Same as the first query but without the payment_methods join. Every column after
                // is_recurring moves down one slot, so color is read from index 9, icon from 10,
                // and Metodo is fixed to "—".
                cmd.CommandText = @"SELECT i.id,
       COALESCE(s.name, 'Sin fuente'),
       COALESCE(CAST(i.income_source_id AS TEXT), ''),
       COALESCE(NULLIF(i.description,''), '—'),
       i.amount,
       COALESCE(i.currency, 'USD'),
       i.received_at,
       COALESCE(strftime('%H:%M', i.created_at), '—'),
       COALESCE(i.is_recurring, 0),
       COALESCE(s.color, '#94A3B8'),
       COALESCE(NULLIF(s.icon,''), 'wallet')
FROM incomes i
LEFT JOIN income_sources s ON s.id = i.income_source_id
ORDER BY i.received_at DESC
LIMIT 200;";

                var rows = new List<IncomeDetailRow>();
                await using var reader = await cmd.ExecuteReaderAsync(ct);
                while (await reader.ReadAsync(ct))
                {
                    var fuente = reader.GetValue(1)?.ToString() ?? "Sin fuente";
                    rows.Add(new IncomeDetailRow
                    {
                        Id = Convert.ToInt64(reader.GetValue(0)),
                        Fuente = fuente,
                        FuenteId = reader.GetValue(2)?.ToString() ?? "",
                        FuenteColor = reader.FieldCount > 9 && !reader.IsDBNull(9) ? reader.GetValue(9)?.ToString() ?? "#94A3B8" : "#94A3B8",
                        FuenteIcon = reader.FieldCount > 10 && !reader.IsDBNull(10) ? reader.GetValue(10)?.ToString() ?? "wallet" : "wallet",
                        Descripcion = reader.GetValue(3)?.ToString() ?? "—",
                        Amount = Convert.ToDecimal(reader.GetValue(4)),
                        Moneda = reader.GetValue(5)?.ToString() ?? "USD",
                        Fecha = FormatIncomeFecha(reader.GetValue(6)?.ToString()),
                        Hora = reader.GetValue(7)?.ToString() ?? "—",
                        IsRecurring = Convert.ToInt32(reader.GetValue(8)) == 1,
                        Categoria = fuente,
                        Metodo = "—",
                        Estado = "Recibido",
                    });
                }

                return rows;
            }
            catch
            {
                return Array.Empty<IncomeDetailRow>();
            }
        }
    }

    /// <summary>Detalle de gastos para la pestaña Resumen: día del mes + día de la semana,
    /// descripción, registrados en (dispositivo) y monto.</summary>
    public async Task<IReadOnlyList<ExpenseDetailRow>> GetExpenseDetailsAsync(CancellationToken ct = default)
    {
        try
        {
            await using var cmd = c.CreateCommand();
            // Returns at most the 500 most recent expenses by date. The category comes from a LEFT
            // JOIN, so an expense without a matching category shows 'Sin categoría'.
            cmd.CommandText = @"SELECT e.id,
       COALESCE(c.name, 'Sin categoría'),
       COALESCE(e.description, ''),
       e.value,
       COALESCE(e.currency, 'USD'),
       e.date,
       e.entered_at
FROM expenses e
LEFT JOIN recurring_expense_categories c ON c.id = e.category_id
ORDER BY e.date DESC
LIMIT 500;";

            var rows = new List<ExpenseDetailRow>();
            // Created once per call and reused for every row, so weekday names come out in
            // English.
            var enCulture = new CultureInfo("en-US");

            await using var reader = await cmd.ExecuteReaderAsync(ct);
            while (await reader.ReadAsync(ct))
            {
                var fecha = reader.GetValue(5)?.ToString() ?? "";
                var categoria = reader.GetValue(1)?.ToString() ?? "";
                var descripcion = reader.GetValue(2)?.ToString() ?? "";
                var enteredAt = reader.IsDBNull(6) ? null : reader.GetValue(6)?.ToString();

                // Fecha keeps the raw stored text, while Dia and DiaSemana are derived from it for
                // display.
                var (dia, diaSemana) = FormatExpenseFecha(fecha, enCulture);

                rows.Add(new ExpenseDetailRow
                {
                    Id = Convert.ToInt64(reader.GetValue(0)),
                    Fecha = fecha,
                    Dia = dia,
                    DiaSemana = diaSemana,
                    Descripcion = descripcion,
                    Categoria = categoria,
                    Monto = Convert.ToDecimal(reader.GetValue(3)),
                    Moneda = reader.GetValue(4)?.ToString() ?? "USD",
                    RegistradoEn = enteredAt ?? "—",
                    Icono = RecurringExpenseCategories.GetIcon(categoria),
                    Color = RecurringExpenseCategories.GetColor(categoria),
                });
            }

            return rows;
        }
        catch
        {
            return Array.Empty<ExpenseDetailRow>();
        }
    }

    /// <summary>
    /// Accepts either a parseable date string or a positive whole number read as a DateOnly day
    /// number. Text that fits neither is returned unchanged, and empty input gives "—". Today maps
    /// to "hoy", yesterday to "ayer", and any other date to day plus abbreviated month in es-CO. A
    /// day number beyond DateOnly's range throws from FromDayNumber.
    /// </summary>
    static string FormatIncomeFecha(string? iso)
    {
        if (string.IsNullOrWhiteSpace(iso))
            return "—";
        if (!DateOnly.TryParse(iso, CultureInfo.InvariantCulture, out var d))
        {
            // A failed parse leaves d2 at 0, so the check below catches both failed parses and
            // zero or negative numbers.
            int.TryParse(iso, NumberStyles.None, CultureInfo.InvariantCulture, out var d2);
            if (d2 <= 0)
                return iso;
            d = DateOnly.FromDayNumber(d2);
        }

        // Uses the local clock, so "hoy" and "ayer" depend on the machine's time zone and on when
        // the call runs.
        var today = DateOnly.FromDateTime(DateTime.Now);
        if (d == today)
            return "hoy";
        if (d == today.AddDays(-1))
            return "ayer";
        return d.ToString("d MMM", new CultureInfo("es-CO"));
    }

    /// <summary>
    /// Returns the day of the month and the first three letters of the culture's weekday name; with
    /// en-US, a Monday gives "Mon". Unparseable text comes back as the day with an empty weekday,
    /// and empty input gives "—" for both.
    /// </summary>
    static (string dia, string diaSemana) FormatExpenseFecha(string iso, CultureInfo culture)
    {
        if (string.IsNullOrWhiteSpace(iso))
            return ("—", "—");
        if (!DateOnly.TryParse(iso, CultureInfo.InvariantCulture, out var d))
            return (iso, "");
        return (d.Day.ToString(culture), culture.DateTimeFormat.GetDayName(d.DayOfWeek)[..3]);
    }
}
