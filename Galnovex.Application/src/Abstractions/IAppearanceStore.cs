using Galnovex.Application.ReadModels;

namespace Galnovex.Application.Abstractions;

/// <summary>Appearance preferences, such as how money amounts are displayed.</summary>
public interface IAppearanceStore
{
    Task<AppearanceBoardReadModel> LoadAsync(long userId = 1, CancellationToken ct = default);
    Task SaveMoneyDisplayAsync(long userId, string moneyDisplay, CancellationToken ct = default);
}
