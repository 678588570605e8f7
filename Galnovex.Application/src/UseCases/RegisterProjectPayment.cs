/*
 * Passes a project payment straight to the financial engine and returns the long value it yields;
 * no recalculation follows here.
 */
using Galnovex.Domain.Finance;

namespace Galnovex.Application.UseCases;

public sealed class RegisterProjectPayment
{
    private readonly IFinancialEngine _engine;

    public RegisterProjectPayment(IFinancialEngine engine)
    {
        _engine = engine;
    }

    public Task<long> ExecuteAsync(long userId, ProjectPaymentWriteData data,
        CancellationToken cancellationToken = default)
        => _engine.RegisterProjectPaymentAsync(userId, data, cancellationToken);
}
