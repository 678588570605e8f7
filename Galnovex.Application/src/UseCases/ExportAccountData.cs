using Galnovex.Application.Abstractions;

namespace Galnovex.Application.UseCases;

/// <summary>The user's profile and record counts as indented JSON.</summary>
public sealed class ExportAccountData
{
    private readonly IAccountStore _store;

    public ExportAccountData(IAccountStore store) => _store = store;

    public Task<string> ExecuteAsync(long userId, CancellationToken ct = default)
        => _store.ExportDataJsonAsync(userId, ct);
}
