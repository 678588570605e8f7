namespace Galnovex.Application.Abstractions;

/// <summary>Checks that a recovery key belongs to the user; throws when it does not.</summary>
public interface IRecoveryKeyOwnershipProof
{
    Task ProveAsync(long userId, string recoveryKey, CancellationToken ct = default);
}
