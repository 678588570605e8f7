/*
 * Forwards the payment id and the new data to the engine; neither a user id nor a project id is
 * passed, so the payment is addressed by its id alone.
 */
using Galnovex.Domain.Finance;

namespace Galnovex.Application.UseCases;

/// <summary>Edits a payment already registered on a project.</summary>
public sealed class UpdateProjectPayment
{
    private readonly IFinancialEngine _engine;

    public UpdateProjectPayment(IFinancialEngine engine) => _engine = engine;

    public Task ExecuteAsync(long paymentId, ProjectPaymentWriteData data, CancellationToken ct = default)
        => _engine.UpdateProjectPaymentAsync(paymentId, data, ct);
}
