/*
 * Loads every list shown for one user from SQLite in one pass. It opens a single connection, runs
 * one query per table (income sources, income pipeline, VAT obligations, contracts, insurance
 * policies, subscriptions and warranties) and maps each row into a read-model record. Each query
 * filters on the same user id, and each reader is disposed before the next command runs. Dates are
 * stored as "yyyy-MM-dd" text and parsed with the invariant culture, while integer flags count as
 * true only when they equal 1. Insurance rows also pull their attached documents through
 * SharedModuleStore on the same connection, and all seven lists are returned together.
 */
using System.Globalization;
using Galnovex.Application.Abstractions;
using Galnovex.Application.ReadModels;
using Microsoft.Data.Sqlite;

namespace Galnovex.Infrastructure.Persistence;

public sealed partial class SqliteModuleListStore : IModuleListStore
{
    /// <summary>
    /// A user with no rows gets seven empty lists. A stored date text that does not match
    /// "yyyy-MM-dd" makes ParseExact throw a FormatException, which aborts the whole load.
    /// </summary>
    public async Task<ModuleListReadModel> GetListDataAsync(long userId, CancellationToken ct)
    {
        // All commands below reuse this one connection, which is disposed when the method returns
        // or throws.
        await using var connection = await SqliteConnectionFactory.OpenAsync();

        var incomeSources = new List<IncomeSourceDetailRow>();
        var sourceCommand = connection.CreateCommand();
        // Ordering by Id keeps the list in a stable order between loads.
        sourceCommand.CommandText =
            "SELECT Id,Name,Type,Company,Position,IBAN,PaymentDay,ContractType,MonthlyAmountEur,IsActive FROM income_sources WHERE UserId=$user ORDER BY Id;";
        sourceCommand.Parameters.AddWithValue("$user", userId);

        await using (var reader = await sourceCommand.ExecuteReaderAsync(ct))
        {
            while (await reader.ReadAsync(ct))
            {
                // Nullable columns become null, and IsActive is true only for the stored value 1,
                // so any other integer reads as inactive.
                incomeSources.Add(new IncomeSourceDetailRow(
                    reader.GetInt64(0),
                    reader.GetString(1),
                    reader.GetString(2),
                    reader.IsDBNull(3) ? null : reader.GetString(3),
                    reader.IsDBNull(4) ? null : reader.GetString(4),
                    reader.IsDBNull(5) ? null : reader.GetString(5),
                    reader.IsDBNull(6) ? null : reader.GetInt32(6),
                    reader.GetString(7),
                    reader.GetDecimal(8),
                    reader.GetInt64(9) == 1));
            }
        }

        var pipelineCommand = connection.CreateCommand();
        // The CASE puts rows without an expected invoice date after all dated rows. Dated rows
        // then sort by their text, which follows calendar order for the "yyyy-MM-dd" format, and
        // Id breaks ties between equal dates.
        pipelineCommand.CommandText =
            "SELECT Id,ProjectOrJobName,EstimatedAmountEur,ExpectedInvoiceDate FROM income_pipeline WHERE UserId=$user ORDER BY CASE WHEN ExpectedInvoiceDate IS NULL THEN 1 ELSE 0 END, ExpectedInvoiceDate, Id;";
        pipelineCommand.Parameters.AddWithValue("$user", userId);

        var incomePipeline = new List<IncomePipelineRow>();
        await using (var reader = await pipelineCommand.ExecuteReaderAsync(ct))
        {
            while (await reader.ReadAsync(ct))
            {
                incomePipeline.Add(new IncomePipelineRow(
                    reader.GetInt64(0),
                    reader.GetString(1),
                    reader.GetDecimal(2),
                    reader.IsDBNull(3) ? null : DateOnly.ParseExact(reader.GetString(3), "yyyy-MM-dd", CultureInfo.InvariantCulture)));
            }
        }

        var vatCommand = connection.CreateCommand();
        // The due date is non-nullable here, so a NULL DueDate would fail in GetString.
        vatCommand.CommandText = "SELECT Id,DueDate,EstimatedAmountEur FROM vat_obligations WHERE UserId=$user ORDER BY DueDate;";
        vatCommand.Parameters.AddWithValue("$user", userId);

        var vatObligations = new List<VatPeriodRow>();
        await using (var reader = await vatCommand.ExecuteReaderAsync(ct))
        {
            while (await reader.ReadAsync(ct))
            {
                var dueDate = DateOnly.ParseExact(reader.GetString(1), "yyyy-MM-dd", CultureInfo.InvariantCulture);
                // The label is "VAT " plus the due date's year and month, so two obligations due
                // in the same month get identical labels.
                vatObligations.Add(new VatPeriodRow(reader.GetInt64(0), $"VAT {dueDate:yyyy-MM}", dueDate, reader.GetDecimal(2)));
            }
        }

        var contractCommand = connection.CreateCommand();
        contractCommand.CommandText = "SELECT Id,Party,RenewalDate,NoticePeriodDays,Notes FROM contracts WHERE UserId=$user ORDER BY RenewalDate;";
        contractCommand.Parameters.AddWithValue("$user", userId);

        var contracts = new List<ContractRow>();
        await using (var reader = await contractCommand.ExecuteReaderAsync(ct))
        {
            while (await reader.ReadAsync(ct))
            {
                var party = reader.GetString(1);
                var renewalDate = DateOnly.ParseExact(reader.GetString(2), "yyyy-MM-dd", CultureInfo.InvariantCulture);
                // The title joins the party with the notice period, so a party with 30 notice days
                // reads "<party> - 30d notice". NoticePeriodDays fills two fields, and the renewal
                // date is passed in two positions. The renewal text has no culture argument, so
                // its month abbreviation follows the current culture.
                contracts.Add(new ContractRow(
                    reader.GetInt64(0),
                    $"{party} - {reader.GetInt32(3)}d notice",
                    party,
                    renewalDate,
                    reader.GetInt32(3),
                    renewalDate,
                    $"Renewal on {renewalDate:dd MMM yyyy}",
                    reader.IsDBNull(4) ? null : reader.GetString(4)));
            }
        }

        // The shared store wraps the already open connection rather than opening its own.
        var shared = new SharedModuleStore(connection);
        var insuranceCommand = connection.CreateCommand();
        insuranceCommand.CommandText =
            "SELECT Id,PolicyName,Provider,RenewalDate,PremiumAmountEur,Notes FROM insurance_policies WHERE UserId=$user ORDER BY RenewalDate;";
        insuranceCommand.Parameters.AddWithValue("$user", userId);

        var insurancePolicies = new List<InsuranceReadModelRow>();
        await using (var reader = await insuranceCommand.ExecuteReaderAsync(ct))
        {
            while (await reader.ReadAsync(ct))
            {
                var policyId = reader.GetInt64(0);
                var policyName = reader.GetString(1);
                var provider = reader.GetString(2);
                var renewalDate = DateOnly.ParseExact(reader.GetString(3), "yyyy-MM-dd", CultureInfo.InvariantCulture);
                var amount = reader.GetDecimal(4);
                var notes = reader.IsDBNull(5) ? null : reader.GetString(5);
                // This call runs once per policy while the policy reader is still open, so loading
                // grows with the number of policies.
                var documents = await shared.GetDocumentsAsync("Insurance", policyId, ct);

                // Each document is copied field by field into a DocumentAttachmentDto, and the
                // final argument repeats the document count.
                insurancePolicies.Add(new InsuranceReadModelRow(
                    policyId,
                    policyName,
                    provider,
                    renewalDate,
                    amount,
                    notes,
                    documents.Select(document => new DocumentAttachmentDto(
                        document.Id,
                        document.ModuleName,
                        document.EntityId,
                        document.FileName,
                        document.StoredPath,
                        document.UploadedAtUtc,
                        document.Notes)).ToArray(),
                    documents.Count));
            }
        }

        var subscriptionCommand = connection.CreateCommand();
        subscriptionCommand.CommandText =
            "SELECT Id,ServiceName,Description,BillingCycle,AmountEur,NextPaymentDate,AutoRenew,Url FROM subscriptions WHERE UserId=$user ORDER BY NextPaymentDate;";
        subscriptionCommand.Parameters.AddWithValue("$user", userId);

        var subscriptions = new List<SubscriptionReadModelRow>();
        await using (var reader = await subscriptionCommand.ExecuteReaderAsync(ct))
        {
            while (await reader.ReadAsync(ct))
            {
                subscriptions.Add(new SubscriptionReadModelRow(
                    reader.GetInt64(0),
                    reader.GetString(1),
                    reader.IsDBNull(2) ? null : reader.GetString(2),
                    reader.GetString(3),
                    reader.GetDecimal(4),
                    DateOnly.ParseExact(reader.GetString(5), "yyyy-MM-dd", CultureInfo.InvariantCulture),
                    reader.GetInt64(6) == 1,
                    reader.IsDBNull(7) ? null : reader.GetString(7)));
            }
        }

        var warrantyCommand = connection.CreateCommand();
        warrantyCommand.CommandText =
            "SELECT Id,ProductName,WarrantyEndDate,PurchaseDate,ReceiptAvailable FROM warranties WHERE UserId=$user ORDER BY WarrantyEndDate;";
        warrantyCommand.Parameters.AddWithValue("$user", userId);

        var warranties = new List<WarrantyReadModelRow>();
        await using (var reader = await warrantyCommand.ExecuteReaderAsync(ct))
        {
            while (await reader.ReadAsync(ct))
            {
                // The purchase date may be missing and then stays null, while the warranty end
                // date is required. ReceiptAvailable is true only for 1.
                warranties.Add(new WarrantyReadModelRow(
                    reader.GetInt64(0),
                    reader.GetString(1),
                    DateOnly.ParseExact(reader.GetString(2), "yyyy-MM-dd", CultureInfo.InvariantCulture),
                    reader.IsDBNull(3) ? null : DateOnly.ParseExact(reader.GetString(3), "yyyy-MM-dd", CultureInfo.InvariantCulture),
                    reader.GetInt64(4) == 1));
            }
        }

        // The lists are passed in the order that the ModuleListReadModel constructor takes them.
        return new ModuleListReadModel(incomeSources, incomePipeline, vatObligations, contracts, insurancePolicies, subscriptions, warranties);
    }
}
