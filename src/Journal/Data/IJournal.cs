using ProjectLegolas.Accounts.Entities;
using ProjectLegolas.Journal.Dtos;
using ProjectLegolas.Journal.Entities;

namespace ProjectLegolas.Journal.Data;

/// <summary>
/// Non-generic journal: each call names its transaction type. The overloads that take an account
/// type also change account balances, and the others only store data.
/// </summary>
public interface IJournal
{
	// AppendAsync, UpdateAsync, DeleteAsync, RevertAsync
	/// <summary>
	/// Appends entries to an account.
	/// </summary>
	/// <exception cref="InvalidOperationException"></exception>
	Task AppendAsync<TTransaction>(
		TTransaction transaction,
		CancellationToken cancellationToken = default
	)
		where TTransaction : Transaction, new();

	/// <summary>
	/// Appends entries to an account and applies them.
	/// </summary>
	/// <exception cref="InvalidOperationException"></exception>
	Task AppendAsync<TAccount, TTransaction>(
		TTransaction transaction,
		CancellationToken cancellationToken = default
	)
		where TAccount : Account
		where TTransaction : Transaction, new();

	/// <summary>
	/// Gets the entries for a transaction.
	/// </summary>
	Task<JournalEntry[]> GetEntriesAsync(
		TransactionId transactionId,
		CancellationToken cancellationToken = default
	);

	/// <summary>
	/// Gets the entries for a transaction.
	/// </summary>
	Task<JournalEntry[]> GetEntriesAsync(
		GetEntriesQuery<JournalEntry> getEntriesQuery,
		CancellationToken cancellationToken = default
	);

	/// <summary>
	/// Gets transactions.
	/// </summary>
	Task<TTransaction[]> GetTransactionsAsync<TTransaction>(
		GetTransactionsQuery<TTransaction> query,
		CancellationToken cancellationToken = default
	)
		where TTransaction : Transaction, new();

	/// <summary>
	/// Gets transactions queryable by a query.
	/// </summary>
	IQueryable<TTransaction> GetTransactionsQueryable<TTransaction>(
		GetTransactionsQuery<TTransaction> query
	)
		where TTransaction : Transaction, new();

	/// <summary>
	/// Gets the transactions queryable.
	/// </summary>
	IQueryable<TTransaction> GetTransactionsQueryable<TTransaction>()
		where TTransaction : Transaction, new();

	/// <summary>
	/// Gets a transaction by id.
	/// </summary>
	Task<TTransaction> GetTransactionAsync<TTransaction>(
		TransactionId id,
		CancellationToken cancellationToken = default
	)
		where TTransaction : Transaction, new();

	/// <summary>
	/// Updates the transaction and deltas only. Recalculates the accounts.
	/// </summary>
	Task UpdateAsync<TTransaction>(
		TTransaction transaction,
		CancellationToken cancellationToken = default
	)
		where TTransaction : Transaction, new();

	/// <summary>
	/// Deletes the transaction without touching the accounts.
	/// </summary>
	Task DeleteAsync<TTransaction>(
		TTransaction transaction,
		CancellationToken cancellationToken = default
	)
		where TTransaction : Transaction, new();

	/// <summary>
	/// Reverts and deletes the transaction.
	/// </summary>
	Task RevertAsync<TTransaction, TAccount>(
		TTransaction transaction,
		CancellationToken cancellationToken = default
	)
		where TTransaction : Transaction, new()
		where TAccount : Account;
}
