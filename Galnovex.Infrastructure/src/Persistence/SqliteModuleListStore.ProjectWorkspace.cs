/*
 * Builds the workspace read model for one project from a single SQLite connection: the projects
 * row first, then the cost breakdown, quotes, expenses, payments, documents, timeline events,
 * notes and supplier links, each read by its own command. Only the projects row is required; each
 * later query sits in a try whose catch discards any exception, so that section simply stays empty
 * and loading continues. After the lists are read, paid, pending, expense, utility, collection and
 * margin figures are derived from the expense and payment rows. All of it is then turned into
 * display labels through the FormatMoney, FormatProjectDate and label helpers.
 */
using System.Data;
using System.Data.Common;
using Galnovex.Application.Abstractions;
using Galnovex.Application.Projects;
using Galnovex.Application.ReadModels;
using Microsoft.Data.Sqlite;

namespace Galnovex.Infrastructure.Persistence;

public sealed partial class SqliteModuleListStore : IModuleListStore
{
    /// <summary>
    /// Expects c to be open already, since it is neither opened nor closed here, and returns null
    /// when no project has projectId. The sections run one after another on the same connection,
    /// and each reader is disposed before the next command starts.
    /// </summary>
    private static async Task<ProjectWorkspaceReadModel?> LoadProjectWorkspaceCoreAsync(SqliteConnection c, long projectId, CancellationToken ct)
    {
        // These defaults match the COALESCE fallbacks in the query below; they are all overwritten
        // once a project row is read.
        string name = "", client = "", responsible = "", statusKey = "in_progress", priorityKey = "medium",
            currency = "COP", notes = "";
        string? startIso = null, endIso = null;
        decimal quoteAmount = 0m, expensesAmount = 0m, utilityAmount = 0m;
        int progressPercent = 0;

        await using (var cmd = c.CreateCommand())
        {
            // Status and priority are lowercased in SQL so later key comparisons and
            // ProjectOperationalStatus.Resolve see one casing. start_date and end_date are left
            // uncoalesced so an absent date stays null rather than becoming an empty string.
            cmd.CommandText = """
                SELECT COALESCE(name,''), COALESCE(client,''), COALESCE(responsible,''),
                       lower(COALESCE(status,'in_progress')), lower(COALESCE(priority,'medium')),
                       COALESCE(currency,'COP'), COALESCE(quote_amount,0), COALESCE(expenses_amount,0),
                       COALESCE(utility_amount,0), COALESCE(progress_percent,0),
                       start_date, end_date, COALESCE(notes,'')
                FROM projects WHERE id = $id;
                """;
            cmd.Parameters.AddWithValue("$id", projectId);
            await using var r = await cmd.ExecuteReaderAsync(ct);
            // Returning here skips every related query, so an unknown id costs one round trip.
            if (!await r.ReadAsync(ct)) return null;

            name = r.GetValue(0)?.ToString() ?? "";
            client = r.GetValue(1)?.ToString() ?? "";
            responsible = r.GetValue(2)?.ToString() ?? "";
            statusKey = r.GetValue(3)?.ToString() ?? "in_progress";
            priorityKey = r.GetValue(4)?.ToString() ?? "medium";
            currency = r.GetValue(5)?.ToString() ?? "COP";
            // This block has no try, so a stored value that Convert cannot turn into a number
            // propagates to the caller, unlike failures in the sections below.
            quoteAmount = Convert.ToDecimal(r.GetValue(6));
            expensesAmount = Convert.ToDecimal(r.GetValue(7));
            utilityAmount = Convert.ToDecimal(r.GetValue(8));
            progressPercent = Convert.ToInt32(r.GetValue(9));
            // IsDBNull keeps a missing date as null, which FormatProjectDate and
            // NormalizeProjectDateIso later receive as is.
            startIso = r.IsDBNull(10) ? null : r.GetValue(10)?.ToString();
            endIso = r.IsDBNull(11) ? null : r.GetValue(11)?.ToString();
            notes = r.GetValue(12)?.ToString() ?? "";
        }

        // The quote amount is the contracted amount unless the breakdown supplies a positive
        // contracted_value. For example, quote 1,000,000 with contracted_value 0 stays 1,000,000,
        // while contracted_value 1,200,000 replaces it.
        decimal contractedAmount = quoteAmount;
        bool hasCostBreakdown = false;
        // Label and formatted value pairs, added in the fixed column order of the breakdown query
        // and left empty when there is no breakdown row.
        var costBreakdownRows = new List<(string Label, string Value)>();
        try
        {
            await using var cmd = c.CreateCommand();
            cmd.CommandText = """
                SELECT COALESCE(contracted_value,0), COALESCE(production_cost,0), COALESCE(providers_cost,0),
                       COALESCE(materials_cost,0), COALESCE(transport_cost,0), COALESCE(dispatch_cost,0),
                       COALESCE(labor_cost,0), COALESCE(other_costs,0), COALESCE(admin_expenses,0), COALESCE(taxes,0)
                FROM project_cost_breakdowns WHERE project_id = $id LIMIT 1;
                """;
            cmd.Parameters.AddWithValue("$id", projectId);
            await using var r = await cmd.ExecuteReaderAsync(ct);
            if (await r.ReadAsync(ct))
            {
                // The flag is set only when a row exists, even if all of its costs are zero.
                hasCostBreakdown = true;
                var contracted = Convert.ToDecimal(r.GetValue(0));
                if (contracted > 0) contractedAmount = contracted;
                // This row shows the raw contracted_value, so it can read zero while
                // ContractedAmount shows the quote fallback.
                costBreakdownRows.Add(("Valor contratado", FormatMoney(contracted, currency)));
                costBreakdownRows.Add(("Producción", FormatMoney(Convert.ToDecimal(r.GetValue(1)), currency)));
                costBreakdownRows.Add(("Proveedores", FormatMoney(Convert.ToDecimal(r.GetValue(2)), currency)));
                costBreakdownRows.Add(("Materiales", FormatMoney(Convert.ToDecimal(r.GetValue(3)), currency)));
                costBreakdownRows.Add(("Transporte", FormatMoney(Convert.ToDecimal(r.GetValue(4)), currency)));
                costBreakdownRows.Add(("Despacho", FormatMoney(Convert.ToDecimal(r.GetValue(5)), currency)));
                costBreakdownRows.Add(("Mano de obra", FormatMoney(Convert.ToDecimal(r.GetValue(6)), currency)));
                costBreakdownRows.Add(("Otros costos", FormatMoney(Convert.ToDecimal(r.GetValue(7)), currency)));
                costBreakdownRows.Add(("Gastos administrativos", FormatMoney(Convert.ToDecimal(r.GetValue(8)), currency)));
                costBreakdownRows.Add(("Impuestos", FormatMoney(Convert.ToDecimal(r.GetValue(9)), currency)));
            }
        }
        catch { /* tabla ausente en DB muy antigua */ }

        var quotes = new List<ProjectQuoteRow>();
        try
        {
            await using var cmd = c.CreateCommand();
            // The current quote sorts first, then the highest ids, and at most 50 are returned.
            cmd.CommandText = """
                SELECT id, COALESCE(number,''), COALESCE(status,'draft'), COALESCE(total,0),
                       issued_at, COALESCE(is_current,0)
                FROM project_quotes WHERE project_id = $id ORDER BY is_current DESC, id DESC LIMIT 50;
                """;
            cmd.Parameters.AddWithValue("$id", projectId);
            await using var r = await cmd.ExecuteReaderAsync(ct);
            while (await r.ReadAsync(ct))
            {
                // Any nonzero is_current counts as current, not just 1.
                quotes.Add(new ProjectQuoteRow
                {
                    Id = Convert.ToInt64(r.GetValue(0)),
                    Number = r.GetValue(1)?.ToString() ?? "",
                    StatusLabel = ProjectQuoteStatusLabel(r.GetValue(2)?.ToString() ?? "draft"),
                    TotalLabel = FormatMoney(Convert.ToDecimal(r.GetValue(3)), currency),
                    IssuedLabel = FormatProjectDate(r.IsDBNull(4) ? null : r.GetValue(4)?.ToString()),
                    IsCurrent = Convert.ToInt64(r.GetValue(5)) != 0
                });
            }
        }
        catch { /* tabla ausente */ }

        var expenses = new List<ProjectExpenseRow>();
        try
        {
            await using var cmd = c.CreateCommand();
            // Unlike the other lists, expenses have no LIMIT, because the totals below sum every
            // row read here.
            cmd.CommandText = """
                SELECT id, COALESCE(description,''), COALESCE(amount,0), spent_at,
                       COALESCE(category,''), COALESCE(nature,'one_time'), notes
                FROM expenses WHERE project_id = $id ORDER BY spent_at DESC;
                """;
            cmd.Parameters.AddWithValue("$id", projectId);
            await using var r = await cmd.ExecuteReaderAsync(ct);
            while (await r.ReadAsync(ct))
            {
                var spentAtIso = r.IsDBNull(3) ? null : r.GetValue(3)?.ToString();
                var category = r.GetValue(4)?.ToString() ?? "";
                // Amount keeps the raw decimal for the sums, while AmountLabel is only for
                // display.
                expenses.Add(new ProjectExpenseRow
                {
                    Id = Convert.ToInt64(r.GetValue(0)),
                    Description = r.GetValue(1)?.ToString() ?? "",
                    Amount = Convert.ToDecimal(r.GetValue(2)),
                    AmountLabel = FormatMoney(Convert.ToDecimal(r.GetValue(2)), currency),
                    DateLabel = FormatProjectDate(spentAtIso),
                    SpentAtIso = NormalizeProjectDateIso(spentAtIso),
                    CategoryLabel = category,
                    CategoryKey = string.IsNullOrWhiteSpace(category) ? "necessary" : category,
                    NatureKey = r.GetValue(5)?.ToString() ?? "one_time",
                    Notes = r.IsDBNull(6) ? null : r.GetValue(6)?.ToString()
                });
            }
        }
        catch { /* tabla ausente */ }

        var payments = new List<ProjectPaymentRow>();
        try
        {
            await using var cmd = c.CreateCommand();
            cmd.CommandText = """
                SELECT id, COALESCE(concept,''), COALESCE(type,'partial'), COALESCE(amount,0), paid_at, income_id,
                       payment_method, reference, notes
                FROM project_payments WHERE project_id = $id ORDER BY paid_at DESC;
                """;
            cmd.Parameters.AddWithValue("$id", projectId);
            await using var r = await cmd.ExecuteReaderAsync(ct);
            while (await r.ReadAsync(ct))
            {
                // Lowercasing the type here makes the type matches in the totals and status flags
                // below independent of stored casing.
                var type = (r.GetValue(2)?.ToString() ?? "partial").ToLowerInvariant();
                var paidAtIso = r.IsDBNull(4) ? null : r.GetValue(4)?.ToString();
                payments.Add(new ProjectPaymentRow
                {
                    Id = Convert.ToInt64(r.GetValue(0)),
                    Concept = r.GetValue(1)?.ToString() ?? "",
                    TypeKey = type,
                    TypeLabel = ProjectPaymentTypeLabel(type),
                    Amount = Convert.ToDecimal(r.GetValue(3)),
                    AmountLabel = FormatMoney(Convert.ToDecimal(r.GetValue(3)), currency),
                    DateLabel = FormatProjectDate(paidAtIso),
                    PaidAtIso = NormalizeProjectDateIso(paidAtIso),
                    IncomeId = r.IsDBNull(5) ? null : Convert.ToInt64(r.GetValue(5)),
                    PaymentMethod = r.IsDBNull(6) ? null : r.GetValue(6)?.ToString(),
                    Reference = r.IsDBNull(7) ? null : r.GetValue(7)?.ToString(),
                    Notes = r.IsDBNull(8) ? null : r.GetValue(8)?.ToString()
                });
            }
        }
        catch { /* tabla ausente */ }

        var documents = new List<ProjectDocumentRow>();
        try
        {
            await using var cmd = c.CreateCommand();
            // The newest 100 documents by created_at are returned.
            cmd.CommandText = """
                SELECT id, COALESCE(name,''), COALESCE(category,'other'), COALESCE(size_bytes,0), created_at
                FROM project_documents WHERE project_id = $id ORDER BY created_at DESC LIMIT 100;
                """;
            cmd.Parameters.AddWithValue("$id", projectId);
            await using var r = await cmd.ExecuteReaderAsync(ct);
            while (await r.ReadAsync(ct))
            {
                documents.Add(new ProjectDocumentRow
                {
                    Id = Convert.ToInt64(r.GetValue(0)),
                    Name = r.GetValue(1)?.ToString() ?? "",
                    CategoryLabel = ProjectDocumentCategoryLabel(r.GetValue(2)?.ToString() ?? "other"),
                    SizeLabel = FormatBytes(Convert.ToInt64(r.GetValue(3))),
                    DateLabel = FormatProjectDate(r.IsDBNull(4) ? null : r.GetValue(4)?.ToString())
                });
            }
        }
        catch { /* tabla ausente */ }

        var timeline = new List<ProjectTimelineRow>();
        try
        {
            await using var cmd = c.CreateCommand();
            // The newest 100 events by occurred_at are returned, whether milestones or not.
            cmd.CommandText = """
                SELECT id, COALESCE(title,''), description, occurred_at, COALESCE(is_milestone,0)
                FROM project_timeline_events WHERE project_id = $id ORDER BY occurred_at DESC LIMIT 100;
                """;
            cmd.Parameters.AddWithValue("$id", projectId);
            await using var r = await cmd.ExecuteReaderAsync(ct);
            while (await r.ReadAsync(ct))
            {
                timeline.Add(new ProjectTimelineRow
                {
                    Id = Convert.ToInt64(r.GetValue(0)),
                    Title = r.GetValue(1)?.ToString() ?? "",
                    Description = r.IsDBNull(2) ? null : r.GetValue(2)?.ToString(),
                    DateLabel = FormatProjectDate(r.IsDBNull(3) ? null : r.GetValue(3)?.ToString()),
                    IsMilestone = Convert.ToInt64(r.GetValue(4)) != 0
                });
            }
        }
        catch { /* tabla ausente */ }

        var workspaceNotes = new List<ProjectNoteRow>();
        try
        {
            await using var cmd = c.CreateCommand();
            // The newest 100 notes by created_at are returned.
            cmd.CommandText = """
                SELECT id, COALESCE(title,''), COALESCE(body,''), created_at
                FROM project_notes WHERE project_id = $id ORDER BY created_at DESC LIMIT 100;
                """;
            cmd.Parameters.AddWithValue("$id", projectId);
            await using var r = await cmd.ExecuteReaderAsync(ct);
            while (await r.ReadAsync(ct))
            {
                workspaceNotes.Add(new ProjectNoteRow
                {
                    Id = Convert.ToInt64(r.GetValue(0)),
                    Title = r.GetValue(1)?.ToString() ?? "",
                    Body = r.GetValue(2)?.ToString() ?? "",
                    DateLabel = FormatProjectDate(r.IsDBNull(3) ? null : r.GetValue(3)?.ToString())
                });
            }
        }
        catch { /* tabla ausente */ }

        // Only when at least one expense row was read do the summed rows replace the stored
        // expenses_amount and utility_amount. For example, contracted 1,000 with expenses 300 and
        // 200 gives expenses 500 and utility 500. Utility goes negative when expenses exceed the
        // contracted amount.
        if (expenses.Count > 0)
        {
            expensesAmount = expenses.Sum(x => x.Amount);
            utilityAmount = contractedAmount - expensesAmount;
        }

        // advance, partial and final payments add to the paid total, retention and discount
        // subtract, and any other type is ignored. For example, advance 400 plus partial 300 minus
        // retention 50 gives 650.
        decimal pagosAcumulados = 0m;
        foreach (var p in payments)
        {
            var tk = p.TypeKey;
            if (tk is "advance" or "partial" or "final") pagosAcumulados += p.Amount;
            else if (tk is "retention" or "discount") pagosAcumulados -= p.Amount;
        }
        // The paid total is floored at zero. Pending is floored too, so an overpayment shows 0
        // pending rather than a negative amount.
        pagosAcumulados = Math.Max(0m, pagosAcumulados);
        var pendiente = Math.Max(0m, contractedAmount - pagosAcumulados);
        // The zero check avoids a decimal division by zero. With paid 650 of 1,000 this gives
        // 65.0, and it can exceed 100 when payments exceed the contracted amount.
        var porcentajeRecaudo = contractedAmount > 0m
            ? Math.Round((double)(pagosAcumulados / contractedAmount) * 100.0, 1)
            : 0d;
        // The margin is utility over the contracted amount, rounded to one decimal. Utility 500 of
        // 1,000 gives 50.0, and negative utility gives a negative percent.
        var porcentajeMargen = contractedAmount > 0m
            ? Math.Round((double)(utilityAmount / contractedAmount) * 100.0, 1)
            : 0d;

        // Only advance payments set hasAdvance, and only partial or final payments set
        // hasCollection. Retentions and discounts set neither.
        var hasAdvance = payments.Any(p => p.TypeKey == "advance");
        var hasCollection = payments.Any(p => p.TypeKey is "partial" or "final");
        var financialStatus = ProjectFinancialStatus.Resolve(contractedAmount, pagosAcumulados, hasAdvance, hasCollection);
        var operationalStatus = ProjectOperationalStatus.Resolve(statusKey);

        var supplierLinks = new List<ProjectSupplierLinkRow>();
        try
        {
            await using var cmd = c.CreateCommand();
            // Only expenses of this project that are linked to a supplier appear, once per link,
            // newest first, capped at 200. The amount and currency columns are not coalesced, so
            // nulls are handled per row below.
            cmd.CommandText = """
                SELECT s.id, s.name, COALESCE(s.type,'company'), e.id, COALESCE(e.description,''), e.amount, e.currency, e.spent_at
                FROM expense_supplier es
                JOIN expenses e ON e.id = es.expense_id
                JOIN suppliers s ON s.id = es.supplier_id
                WHERE e.project_id = $id
                ORDER BY e.spent_at DESC, e.id DESC
                LIMIT 200;
                """;
            cmd.Parameters.AddWithValue("$id", projectId);
            await using var r = await cmd.ExecuteReaderAsync(ct);
            while (await r.ReadAsync(ct))
            {
                var supplierType = (r.GetValue(2)?.ToString() ?? "company").ToLowerInvariant();
                var typeLabel = supplierType == "person" ? "Persona" : "Empresa";
                // A null expense currency falls back to the project currency, so each link's
                // amount is formatted in its own currency where one is stored.
                var rowCurrency = r.IsDBNull(6) ? currency : (r.GetValue(6)?.ToString() ?? currency);
                // e.amount is not coalesced, so a null amount is read here as 0.
                var amt = r.IsDBNull(5) ? 0m : Convert.ToDecimal(r.GetValue(5));
                supplierLinks.Add(new ProjectSupplierLinkRow
                {
                    SupplierId = Convert.ToInt64(r.GetValue(0)),
                    SupplierName = r.GetValue(1)?.ToString() ?? "",
                    TypeLabel = typeLabel,
                    ExpenseId = Convert.ToInt64(r.GetValue(3)),
                    Concept = string.IsNullOrWhiteSpace(r.GetValue(4)?.ToString()) ? "Gasto" : r.GetValue(4)!.ToString()!,
                    AmountLabel = FormatMoney(amt, rowCurrency),
                    DateLabel = FormatProjectDate(r.IsDBNull(7) ? null : r.GetValue(7)?.ToString())
                });
            }
        }
        catch { /* tablas ausentes */ }

        // The client shows "Sin cliente" and the responsible shows "—" when blank, progress is
        // clamped to 0–100, and the priority colours are the same for every priority. The expense
        // and utility figures are the recomputed values when expense rows were read.
        return new ProjectWorkspaceReadModel
        {
            Id = projectId,
            Name = name,
            Client = string.IsNullOrWhiteSpace(client) ? "Sin cliente" : client,
            Responsible = string.IsNullOrWhiteSpace(responsible) ? "—" : responsible,
            StatusKey = statusKey,
            StatusLabel = operationalStatus.Label,
            StatusBg = operationalStatus.Bg,
            StatusFg = operationalStatus.Fg,
            StatusIcon = operationalStatus.Icon,
            FinancialStatusKey = financialStatus.Key,
            FinancialStatusLabel = financialStatus.Label,
            FinancialStatusBg = financialStatus.Background,
            FinancialStatusFg = financialStatus.Foreground,
            FinancialStatusIcon = financialStatus.Icon,
            PriorityKey = priorityKey,
            PriorityLabel = ProjectPriorityLabel(priorityKey),
            PriorityBg = "#DBEAFE",
            PriorityFg = "#1E40AF",
            Currency = currency,
            Notes = notes,
            ProgressPercent = Math.Clamp(progressPercent, 0, 100),
            StartDateLabel = FormatProjectDate(startIso),
            EndDateLabel = FormatProjectDate(endIso),
            StartDateIso = NormalizeProjectDateIso(startIso),
            EndDateIso = NormalizeProjectDateIso(endIso),
            QuoteAmount = quoteAmount,
            ContractedAmount = contractedAmount,
            PaidAmount = pagosAcumulados,
            PendingAmount = pendiente,
            ExpensesAmount = expensesAmount,
            UtilityAmount = utilityAmount,
            MarginPercent = porcentajeMargen,
            CollectionPercent = porcentajeRecaudo,
            HasAdvancePayment = hasAdvance,
            QuoteLabel = FormatMoney(quoteAmount, currency),
            ContractedLabel = FormatMoney(contractedAmount, currency),
            PaidLabel = FormatMoney(pagosAcumulados, currency),
            PendingLabel = FormatMoney(pendiente, currency),
            ExpensesLabel = FormatMoney(expensesAmount, currency),
            UtilityLabel = FormatMoney(utilityAmount, currency),
            MarginLabel = FormatPercent1(porcentajeMargen),
            HasCostBreakdown = hasCostBreakdown,
            CostBreakdownRows = costBreakdownRows,
            Quotes = quotes,
            Expenses = expenses,
            Payments = payments,
            SupplierLinks = supplierLinks,
            Documents = documents,
            Timeline = timeline,
            WorkspaceNotes = workspaceNotes
        };
    }
}
