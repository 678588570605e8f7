using Galnovex.Domain.Finance;

namespace Galnovex.Application.UseCases;

/// <summary>Journal entries and their tags.</summary>
public sealed class SaveJournalEntry
{
    private readonly IFinancialEngine _engine;

    public SaveJournalEntry(IFinancialEngine engine) => _engine = engine;

    /// <summary>Creates or updates the entry; returns its id.</summary>
    public Task<long> ExecuteAsync(JournalWriteData data, long userId = 1, CancellationToken ct = default)
        => _engine.UpsertJournalEntryAsync(userId, data, ct);

    public Task DeleteAsync(long journalEntryId, CancellationToken ct = default)
        => _engine.DeleteJournalEntryAsync(journalEntryId, ct);

    /// <summary>Adds a tag to the journal catalog; returns its id.</summary>
    public Task<long> CreateTagAsync(string name, string? color = null, long userId = 1, CancellationToken ct = default)
        => _engine.RegisterJournalTagAsync(userId, name.Trim(), color, ct);
}
