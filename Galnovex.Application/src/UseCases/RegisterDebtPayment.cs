/*
 * Records a debt payment through the financial engine and then runs a full recalculation for the
 * same user before returning the payment result. If the payment call throws, the recalculation
 * does not run and the exception propagates.
 */
using Galnovex.Domain.Finance;

namespace Galnovex.Application.UseCases;

/// <summary>
/// Caso de uso para registrar el pago de una deuda.
/// </summary>
public sealed class RegisterDebtPayment
{
    private readonly IFinancialEngine _engine;

    public RegisterDebtPayment(IFinancialEngine engine)
    {
        _engine = engine;
    }

    public async Task<DebtPaymentResult> ExecuteAsync(
        long debtId,
        DebtPaymentWriteData data,
        long userId = 1,
        CancellationToken cancellationToken = default)
    {
        var result = await _engine.RegisterDebtPaymentAsync(userId, debtId, data, cancellationToken)
                                  .ConfigureAwait(false);
        await _engine.RecalculateAsync(userId, cancellationToken).ConfigureAwait(false);
        return result;
    }
}
