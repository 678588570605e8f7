namespace Galnovex.Domain.Finance;

/// <summary>
/// Data transfer object for write operations on debts.
/// Contains all fields that are mutable by the user (no IDs or computed properties).
/// This record is position-agnostic - it doesn't know if it's for a payable or receivable debt.
/// </summary>
/// <param name="Creditor">The name of the creditor (person or entity) who lent the money or to whom the debt is owed.</param>
/// <param name="Principal">The original amount of the debt when it was created.</param>
/// <param name="RemainingBalance">The current outstanding balance of the debt that still needs to be paid.</param>
/// <param name="PaidAmount">The cumulative total amount that has been paid towards this debt.</param>
/// <param name="Installment">The amount to be paid per installment, if the debt is paid in installments.</param>
/// <param name="TotalInstallments">The total number of installments required to fully pay this debt. Null if the debt has no fixed installment count.</param>
/// <param name="InterestRate">The annual interest rate applied to the debt, expressed as a decimal percentage (e.g., 0.05 represents 5% annual interest).</param>
/// <param name="Currency">The ISO 4217 currency code indicating in which currency the debt is denominated (e.g., "USD", "EUR", "COP").</param>
/// <param name="Status">The current lifecycle status of the debt (e.g., Active, Paid, Overdue, Cancelled).</param>
/// <param name="Priority">The priority level assigned to the debt for repayment organization (e.g., High, Medium, Low).</param>
/// <param name="StartDate">The date when the debt was initiated or the first payment is scheduled. Null if the debt has no defined start date.</param>
/// <param name="NextInstallmentDate">The date when the next payment is due. Null if there is no upcoming payment scheduled.</param>
/// <param name="DueDate">The final deadline date by which the debt must be fully paid. Null if the debt has no fixed due date.</param>
/// <param name="Notes">Optional additional notes or details about the debt, such as terms, conditions, or other relevant information.</param>
/// <param name="CapitalFundId">The ID of the capital fund this debt belongs to. Null if this debt is not associated with any capital fund.</param>
public sealed record DebtWriteData(
    string Creditor,
    decimal Principal,
    decimal RemainingBalance,
    decimal PaidAmount = 0m,
    decimal Installment = 0m,
    int? TotalInstallments = null,
    decimal InterestRate = 0m,
    string Currency = "COP",
    string Status = "active",
    string Priority = "medium",
    DateOnly? StartDate = null,
    DateOnly? NextInstallmentDate = null,
    DateOnly? DueDate = null,
    string? Notes = null,
    long? CapitalFundId = null);
