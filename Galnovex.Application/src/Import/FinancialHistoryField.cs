/*
 * Fields an imported column can map to; Ignore, being zero, is the default.
 */
namespace Galnovex.Application.Import;

public enum FinancialHistoryField
{
    Ignore,
    Date,
    Description,
    Amount,
    Kind,
    Category,
    Fund,
    PaymentMethod,
    Origin,
    Currency,
}
