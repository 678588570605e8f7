/*
 * Turns expense query rows into display rows, with es-CO date formatting, localized labels and a
 * lateness flag, and runs single-value queries that fall back to zero. The reader expects a fixed
 * column order: id, concept, category, frequency, due date, amount, currency, status, project and
 * recurring flag.
 */
using System.Data.Common;
using Galnovex.Application.Abstractions;
using Galnovex.Application.ReadModels;
using Microsoft.Data.Sqlite;

namespace Galnovex.Infrastructure.Persistence;

public sealed partial class SqliteModuleListStore : IModuleListStore
{
    private static async Task<IReadOnlyList<ExpenseDetailRow>> ReadExpenseDetailRowsFromCommandAsync(SqliteCommand cmd, CancellationToken ct)
    {
        List<ExpenseDetailRow> list = [];
        var es = System.Globalization.CultureInfo.GetCultureInfo("es-CO");
        // Lateness is measured against the local machine date, read once so every row in a call
        // uses the same day.
        DateOnly today = DateOnly.FromDateTime(DateTime.Today);
        await using SqliteDataReader reader = await cmd.ExecuteReaderAsync(ct);
        while (await reader.ReadAsync(ct))
        {
            string catEn = reader.GetValue(2)?.ToString() ?? "other";
            string stEn = reader.GetValue(7)?.ToString() ?? "";
            DateOnly? dOnly = null;
            string? dueRaw = reader.IsDBNull(4) ? null : reader.GetValue(4)?.ToString();
            if (!string.IsNullOrWhiteSpace(dueRaw))
            {
                // The first ten characters are tried as a plain date, which drops any trailing
                // time part; if that fails, the whole text is parsed as a local date-time.
                if (DateOnly.TryParse(dueRaw.AsSpan(0, Math.Min(10, dueRaw.Length)), es, System.Globalization.DateTimeStyles.None, out DateOnly dp))
                    dOnly = dp;
                else if (DateTime.TryParse(dueRaw, es, System.Globalization.DateTimeStyles.AssumeLocal, out DateTime dt))
                    dOnly = DateOnly.FromDateTime(dt);
            }
            bool isPaid = stEn == "paid";
            // An unpaid row is late only if its due date is before today and it is not cancelled
            // (either spelling) or a template; rows without a parseable date are never late.
            bool late = dOnly.HasValue && dOnly.Value < today && !isPaid
                        && stEn != "cancelled" && stEn != "canceled" && stEn != "template";
            list.Add(new ExpenseDetailRow
            {
                Id = Convert.ToInt64(reader.GetValue(0)),
                Concepto = reader.GetValue(1)?.ToString() ?? "Gasto",
                CategoriaKey = catEn,
                Categoria = ExpenseCategoryLabel(catEn),
                Frecuencia = ExpenseFrequencyLabel(reader.GetValue(3)?.ToString()),
                Fecha = dOnly?.ToString("d MMM yyyy", es) ?? "—",
                DueDate = dOnly,
                IsLate = late,
                Amount = Convert.ToDecimal(reader.GetValue(5)),
                Moneda = reader.GetValue(6)?.ToString() ?? "USD",
                EstadoKey = stEn,
                Estado = ExpenseStatusLabel(stEn),
                Proyecto = reader.IsDBNull(8) ? "General" : reader.GetValue(8)?.ToString() ?? "General",
                IsRecurring = Convert.ToInt32(reader.GetValue(9)) == 1 || stEn == "template"
            });
        }
        return list;
    }

    private static async Task<decimal> ScalarAsync(SqliteConnection c, string sql, CancellationToken ct, long? userId = null)
    {
        try
        {
            await using SqliteCommand cmd = c.CreateCommand();
            cmd.CommandText = sql;
            if (userId is { } u)
                cmd.Parameters.AddWithValue("$u", u);
            object? o = await cmd.ExecuteScalarAsync(ct);
            return o is null or DBNull ? 0m : Convert.ToDecimal(o);
        }
        catch
        {
            return 0m;
        }
    }
}
