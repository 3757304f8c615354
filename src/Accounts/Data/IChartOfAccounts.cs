using ProjectLegolas.Accounts.Dtos;
using ProjectLegolas.Accounts.Entities;
using ProjectLegolas.Journal.Entities;

namespace ProjectLegolas.Accounts.Data;

/// <summary>
/// The chart of accounts as seen by callers. It combines account storage and numbering, the
/// frequently used preset accounts, and applying journal entries to balances.
/// </summary>
public interface IChartOfAccounts<TAccount>
	where TAccount : Account
{
	/// <summary>
	/// Checks if the account is valid for performing the transaction.
	/// </summary>
	Task<bool> IsValidAccountForTransactionAsync<TTransaction>(
		TAccount account,
		CancellationToken cancellationToken = default
	)
		where TTransaction : Transaction;

	/// <summary>
	/// Fills the chart with the default accounts. Uses the standard account number generator.
	/// </summary>
	Task<TAccount[]> SeedAsync(Guid businessId, CancellationToken cancellationToken = default);

	/// <summary>
	/// Adds a new account to the chart.
	/// </summary>
	Task AddAsync(TAccount account, CancellationToken cancellationToken = default);

	/// <summary>
	/// Adds a new account to the chart.
	/// </summary>
	Task<TAccount> AddAsync(
		AddAccountRequest addAccountRequest,
		CancellationToken cancellationToken = default
	);

	/// <summary>
	/// Adds a new tree of accounts to the chart.
	/// </summary>
	Task<TAccount[]> AddAsync(
		AccountTreeRequest accountTreeRequest,
		CancellationToken cancellationToken = default
	);

	/// <summary>
	/// Gets the account by the given id. Throws if not found.
	/// </summary>
	Task<TAccount> FindAsync(AccountId id, CancellationToken cancellationToken = default);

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
	/// Gets accounts by the given ids.
	/// </summary>
	Task<Dictionary<AccountId, TAccount>> GetAsync(
		IEnumerable<AccountId> ids,
		CancellationToken cancellationToken = default
	);

	/// <summary>
	/// Updates an existing account.
	/// </summary>
	Task UpdateAsync(TAccount account, CancellationToken cancellationToken = default);

	/// <summary>
	/// Updates multiple accounts at once.
	/// </summary>
	Task UpdateRangeAsync(
		IEnumerable<TAccount> accounts,
		CancellationToken cancellationToken = default
	);

	/// <summary>
	/// Apply entries to the affected account.
	/// </summary>
	Task ApplyEntriesAsync(
		IEnumerable<JournalEntry> entries,
		CancellationToken cancellationToken = default
	);

	/// <summary>
	/// Gets the account entries.
	/// </summary>
	Task<JournalEntry[]> GetEntriesAsync(
		AccountId accountId,
		JournalEntryId? idGt = null,
		int limit = 25,
		CancellationToken cancellationToken = default
	);

	/// <summary>
	/// Deletes an account from the chart.
	/// </summary>
	Task DeleteAsync(TAccount account, CancellationToken cancellationToken = default);

	/// <summary>
	/// Deletes accounts from the chart.
	/// </summary>
	Task DeleteRangeAsync(
		IEnumerable<TAccount> accounts,
		CancellationToken cancellationToken = default
	);

	/// <summary>
	/// Deletes an account from the chart by its id.
	/// </summary>
	Task DeleteAsync(AccountId accountId, CancellationToken cancellationToken = default);

	/// <summary>
	/// Saves the changes made to the chart.
	/// </summary>
	Task<int> SaveChangesAsync(CancellationToken cancellationToken = default);

	/// <summary>
	/// Returns the option keys that the frequently used lookups below accept.
	/// </summary>
	string[] GetFrequentlyUsedAccountOptions();

	/// <returns>null if not found.</returns>
	Task<TAccount?> TryFindFrequentlyUsedParentAccountAsync(
		Guid businessId,
		string option,
		CancellationToken cancellationToken = default
	);

	/// <returns>null if not found.</returns>
	Task<TAccount?> TryFindFrequentlyUsedAccountAsync(
		Guid businessId,
		string option,
		CancellationToken cancellationToken = default
	);

	/// <summary>
	/// Same lookup as TryFindFrequentlyUsedAccountAsync, but expected to fail rather than return
	/// null when the account is missing.
	/// </summary>
	Task<TAccount> FindFrequentlyUsedAccountAsync(
		Guid businessId,
		string option,
		CancellationToken cancellationToken = default
	);
}

/// <summary>
/// The chart over the base Account type.
/// </summary>
public interface IChartOfAccounts : IChartOfAccounts<Account>;
