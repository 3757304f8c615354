using ProjectLegolas.Journal.Dtos;
using ProjectLegolas.Journal.Entities;

namespace ProjectLegolas.Journal.Data;

/// <summary>
/// Stores journal entries. Added entries are only persisted after SaveChangesAsync is called.
/// </summary>
public interface IJournalEntryRepository<TEntry>
	where TEntry : JournalEntry
{
	/// <summary>
	/// Appends new entries.
	/// </summary>
	Task AddAsync(IEnumerable<TEntry> entries, CancellationToken cancellationToken = default);

	/// <summary>
	/// Gets the entries matching the query.
	/// </summary>
	Task<TEntry[]> GetAsync<TQuery>(TQuery query, CancellationToken cancellationToken = default)
		where TQuery : GetEntriesQuery<TEntry>;

	/// <summary>
	/// Gets the entries for a transaction.
	/// </summary>
	Task<TEntry[]> GetAsync(
		TransactionId transactionId,
		CancellationToken cancellationToken = default
	);

	/// <summary>
	/// Gets the entries for a transactions.
	/// </summary>
	Task<Dictionary<TransactionId, TEntry[]>> GetAsync(
		IEnumerable<TransactionId> transactionIds,
		CancellationToken cancellationToken = default
	);

	/// <summary>
	/// Persists entries added since the last save and returns the number of changes written.
	/// </summary>
	Task<int> SaveChangesAsync(CancellationToken cancellationToken = default);
}
