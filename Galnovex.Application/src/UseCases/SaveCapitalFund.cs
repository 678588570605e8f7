using Galnovex.Application.Localization;
using Galnovex.Domain.Finance;

namespace Galnovex.Application.UseCases;

/// <summary>Creates a capital fund, or updates it when an id is given. Returns the fund id.</summary>
public sealed class SaveCapitalFund
{
    private readonly IFinancialEngine _engine;

    public SaveCapitalFund(IFinancialEngine engine) => _engine = engine;

    /// <summary>Throws <see cref="InvalidOperationException"/> with the message to show when the name is blank or the percentage is outside 0–100.</summary>
    public async Task<long> ExecuteAsync(long? fundId, CapitalFundWriteData data, long userId = 1, CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(data.Name))
            throw new InvalidOperationException(GalnovexLocale.T("capitalFund.nameRequired", "Indica el nombre del fondo."));
        if (data.DefaultPercentage is < 0m or > DistributionPercentageRules.MaxTotal)
            throw new InvalidOperationException(GalnovexLocale.T("capitalFund.percentRange", "El porcentaje debe estar entre 0 y 100."));

        data = data with { Name = data.Name.Trim() };
        if (fundId is > 0)
        {
            await _engine.UpdateCapitalFundAsync(fundId.Value, data, ct).ConfigureAwait(false);
            return fundId.Value;
        }

        return await _engine.RegisterCapitalFundAsync(userId, data, ct).ConfigureAwait(false);
    }
}
