namespace Galnovex.Application.Abstractions;

/// <summary>Resolves the id of the user whose ledger the app works on.</summary>
public interface ILedgerUserId
{
    Task<long> ResolveAsync(CancellationToken ct = default);
}
