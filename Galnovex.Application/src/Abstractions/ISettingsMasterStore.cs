/*
 * Loads the settings master board for one user, user 1 when none is given.
 */
using Galnovex.Application.ReadModels;

namespace Galnovex.Application.Abstractions;

/// <summary>Reads the settings master board.</summary>
public interface ISettingsMasterStore
{
    Task<SettingsMasterReadModel> LoadAsync(long userId = 1, CancellationToken ct = default);
}
