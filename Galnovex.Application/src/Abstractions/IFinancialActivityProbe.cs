namespace Galnovex.Application.Abstractions;

/// <summary>Tells whether the user has recorded no financial data yet.</summary>
public interface IFinancialActivityProbe
{
    Task<bool> IsFinanciallyEmptyAsync(long userId = 1, CancellationToken ct = default);
}
