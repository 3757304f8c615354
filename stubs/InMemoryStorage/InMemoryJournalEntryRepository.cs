// Stand-in for the caller's database: the journal's stored entries.
using ProjectLegolas.Journal.Data;
using ProjectLegolas.Journal.Dtos;
using ProjectLegolas.Journal.Entities;

namespace InMemoryStorage;

public class InMemoryJournalEntryRepository(InMemoryDatabase database) : IJournalEntryRepository<JournalEntry>
{
    public Task AddAsync(IEnumerable<JournalEntry> entries, CancellationToken cancellationToken = default)
    {
        var added = entries.ToArray();
        database.Entries.AddRange(added);
        database.Changed(added.Length);
        return Task.CompletedTask;
    }

    public Task<JournalEntry[]> GetAsync<TQuery>(TQuery query, CancellationToken cancellationToken = default)
        where TQuery : GetEntriesQuery<JournalEntry>
        => Task.FromResult(query.Filter(database.Entries.AsQueryable()).ToArray());

    public Task<JournalEntry[]> GetAsync(TransactionId transactionId, CancellationToken cancellationToken = default)
        => Task.FromResult(database.Entries.Where(x => x.TransactionId == transactionId).ToArray());

    public Task<Dictionary<TransactionId, JournalEntry[]>> GetAsync(IEnumerable<TransactionId> transactionIds,
        CancellationToken cancellationToken = default)
        => Task.FromResult(database.Entries
            .Where(x => transactionIds.Contains(x.TransactionId))
            .GroupBy(x => x.TransactionId)
            .ToDictionary(x => x.Key, x => x.ToArray()));

    public Task<int> SaveChangesAsync(CancellationToken cancellationToken = default) => database.SaveChangesAsync();
}
