/*
 * Builds capital-utility rows for a category list. It first sums transaction credits for a fixed
 * set of category keys, one SQL query per key. It then walks the debit-capped categories in order
 * and allocates credit to each against the available capital, enriching the row with the
 * terminal's project and due date and the category's assignee. Rows are finally sorted by their
 * position in the fixed key list.
 */
using Galnovex.Application.Abstractions;
using Galnovex.Application.Models;
using Galnovex.Application.ReadModels;
using Galnovex.Domain.Abstractions;
using Galnovex.Infrastructure.Services;
using Galnovex.Infrastructure.Util;
using Microsoft.Data.Sqlite;

namespace Galnovex.Infrastructure.Persistence;

public sealed partial class SqliteModuleListStore : IModuleListStore
{
    private async Task<IReadOnlyList<CapitalUtilityRow>> LoadCapitalUtilityAsync(
    SqliteConnection c, decimal availableCapital, CancellationToken ct)
    {
        var pairs = new[] { ("Steel","Tường thép"), ("Metal","Letter"), ("Studio","Studio"), ("Tent","Mái bạt"), ("Other","Khác"), ("Borrow","Đang mượn"), ("Pump","Máy bơm") };
        // Maps each key to its index in pairs, which becomes the row sort key; categories absent
        // from pairs sort last with 99.
        var pairMap = pairs.Select((p, i) => new { p.Item1, p.Item2, i }).ToDictionary(x => x.Item1, x => x.i);

        var trRepo = new TransactionRepository(c);

        // Prefetch toàn bộ mapping để dùng lại nhiều lần
        var assigns = await GetAssigneByCategoryAsync();
        var terminals = await GetTerminalsCashAsync();
        var categoryDebitCap = await trRepo.GetCategoryDebitCapAsync();

        var rows = new List<(long sort, string iconKey, string name, string value, decimal debit, decimal credit, decimal currentCredit, (string name, string due, long? assignedProject)? extra)>();

        foreach (var (iconKey, label) in pairs)
        {
            await using var cmd = c.CreateCommand();
            cmd.CommandText = "SELECT COALESCE(SUM(tx_amount),0) FROM transactions WHERE credit_cat_code=$k;";
            cmd.Parameters.AddWithValue("$k", CategoryCodes.Of[iconKey]);
            var amt = Convert.ToInt64(await cmd.ExecuteScalarAsync(ct));
            rows.Add((pairMap[iconKey], iconKey, label, Vn.Money(amt), 0, 0, 0, null));
        }

        // spend
        var debitTotal = 0.00m;
        var T = TransactionType.ById();
        foreach (var (categoryCode, amt) in categoryDebitCap)
        {
            var catName = T[categoryCode].Name();

            // get current credit
            var currentCreditTrans = await trRepo.CurrentCreditCategoryOld(categoryCode);
            var currentCredit = currentCreditTrans.Sum(t => t.Amount);

            // Allocation depends on iteration order, since debitTotal carries forward: with
            // capital 100, first (amt 80, credit 30) gives maxCredit 100-(0-30)-80=50, result 30,
            // debitTotal 50; next (amt 60, credit 20) gives 100-(50-20)-60=10, result 10.
            var maxCredit = availableCapital - (debitTotal - currentCredit) - amt;
            // A negative headroom is clamped to 0, so the allocated credit never goes below zero.
            var catResult = Decimal.Round(Math.Min(currentCredit, maxCredit > 0 ? maxCredit : 0), 2);

            debitTotal += amt - catResult;

            long? assignedTo = assigns.ContainsKey(catName) ? assigns[catName] : null;
            terminals.TryGetValue(catName, out var terminal);
            var due = StripSuffix(terminal?.DueDate);

            rows.Add((pairMap.GetValueOrDefault(categoryCode, 99), categoryCode, catName, Vn.Money(catResult), amt, catResult, currentCredit, (terminal?.Project, due, assignedTo)));
        }

        // Rows with equal sort keys are ordered by the key's length.
        return rows.OrderBy(x => x.sort).ThenBy(x => x.iconKey.Length)
            .Select(x => new CapitalUtilityRow(x.iconKey, x.name, x.value, x.debit, x.credit, x.currentCredit, x.extra?.name)).ToList();
    }

    // ---- helpers used above (kept internal to file) ----
    private static string StripSuffix(string? s)
    {
        // Blank input yields "". Otherwise one trailing percent sign and all dots are removed, so
        // " 1.000% " becomes "1000".
        if (string.IsNullOrWhiteSpace(s)) return "";
        var x = s.Trim();
        if (x.EndsWith("%")) x = x[..^1].Trim();
        return x.Replace(".", "");
    }
}
