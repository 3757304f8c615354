using System.Linq.Expressions;
using ProjectLegolas.Accounts.Dtos;
using ProjectLegolas.Accounts.Entities;
using ProjectLegolas.Journal.Entities;

namespace ProjectLegolas.Accounts.Data;

/// <summary>
/// Storage for accounts of one account type. Changes are only persisted after SaveChangesAsync is
/// called.
/// </summary>
public interface IAccountRepository<TAccount>
	where TAccount : Account
{
	/// <summary>
	/// Adds a new account to the chart.
	/// </summary>
	Task AddAsync(TAccount account, CancellationToken cancellationToken = default);

	/// <summary>
	/// Gets the account by the given id. Throws if not found.
	/// </summary>
	Task<TAccount> FindAsync(AccountId id, CancellationToken cancellationToken = default);

	/// <summary>
	/// Returns the first account matching the predicate. Throws if not found.
	/// </summary>
	Task<TAccount> FindAsync(
		Expression<Func<TAccount, bool>> predicate,
		CancellationToken cancellationToken = default
	);

	/// <summary>
	/// Gets accounts by the given ids.
	/// </summary>
	Task<TAccount[]> GetAsync(
		IEnumerable<AccountId> ids,
		CancellationToken cancellationToken = default
	);

	/// <summary>
	/// Gets accounts using the given query.
	/// </summary>
	Task<TAccount[]> GetAsync<TQuery>(
		TQuery query,
		CancellationToken cancellationToken = default
	)
		where TQuery : GetAccountsQuery<TAccount>;

	/// <summary>
	/// Gets the base IQueryable for this repository by applying the query.
	/// </summary>
	IQueryable<TAccount> GetQueryable<TQuery>(TQuery query)
		where TQuery : GetAccountsQuery<TAccount>;

	/// <summary>
	/// Gets the base IQueryable for this repository.
	/// </summary>
	IQueryable<TAccount> GetQueryable();

	/// <summary>
	/// Checks whether any account matches the query.
	/// </summary>
	Task<bool> AnyAsync<TQuery>(TQuery query, CancellationToken cancellationToken = default)
		where TQuery : GetAccountsQuery<TAccount>;

	/// <summary>
	/// Updates an existing account.
	/// </summary>
	Task UpdateAsync(TAccount account, CancellationToken cancellationToken = default);

	/// <summary>
	/// Updates multiple accounts at once.
	/// </summary>
	Task UpdateRangeAsync(
		IEnumerable<TAccount> account,
		CancellationToken cancellationToken = default
	);

	/// <summary>
	/// Deletes an account from the chart.
	/// </summary>
	Task DeleteAsync(TAccount account, CancellationToken cancellationToken = default);

	/// <summary>
	/// Deletes multiple accounts at once.
	/// </summary>
	Task DeleteRangeAsync(
		IEnumerable<TAccount> account,
		CancellationToken cancellationToken = default
	);

	/// <summary>
	/// Deletes an account by its id.
	/// </summary>
	Task DeleteAsync(AccountId accountId, CancellationToken cancellationToken = default);

	/// <summary>
	/// Counts the accounts matching the query.
	/// </summary>
	Task<int> CountAsync<TQuery>(TQuery query, CancellationToken cancellationToken = default)
		where TQuery : GetAccountsQuery<TAccount>;

	/// <summary>
	/// Saves the changes made to the chart.
	/// </summary>
	Task<int> SaveChangesAsync(CancellationToken cancellationToken = default);

	/// <summary>
	/// Reads an account's journal entries a page at a time. Pass the last id seen as idGt to get
	/// the next page. At most limit entries (25 by default) are returned.
	/// </summary>
	Task<JournalEntry[]> GetEntriesAsync(
		AccountId accountId,
		JournalEntryId? idGt = null,
		int limit = 25,
		CancellationToken cancellationToken = default
	);
}
