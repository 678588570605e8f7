/*
 * Kind of an imported movement: income, expense, or Unknown as a third case.
 */
namespace Galnovex.Application.ReadModels;

public enum MovementImportKind
{
    Income,
    Expense,
    Unknown,
}
