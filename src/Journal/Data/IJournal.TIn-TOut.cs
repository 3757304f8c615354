using ProjectLegolas.Accounts.Entities;
using ProjectLegolas.Journal.Dtos;
using ProjectLegolas.Journal.Entities;

namespace ProjectLegolas.Journal.Data;

/// <summary>
/// Journal bound to one transaction and entry type. The Try variants return a success flag and a
/// message instead of throwing. Only overloads that take an account type touch balances.
/// </summary>
public interface IJournal<TTransaction, TJournalEntry>
	where TTransaction : Transaction
	where TJournalEntry : JournalEntry
{
	/// <summary>
	/// Appends entries to an account.
	/// </summary>
	/// <exception cref="InvalidOperationException"></exception>
	Task AppendAsync(TTransaction transaction, CancellationToken cancellationToken = default);

	/// <summary>
	/// Appends entries to an account and applies them.
	/// </summary>
	Task AppendAsync<TAccount>(
		TTransaction transaction,
		CancellationToken cancellationToken = default
	)
		where TAccount : Account;

	/// <summary>
	/// Appends entries and returns whether the transaction succeeded and an error message.
	/// </summary>
	Task<(bool success, string message)> TryAppendAsync(
		TTransaction transaction,
		CancellationToken cancellationToken = default
	);

	/// <summary>
	/// Appends entries and returns whether the transaction succeeded and an error message.
	/// </summary>
	Task<(bool success, string message)> TryAppendAsync<TAccount>(
		TTransaction transaction,
		CancellationToken cancellationToken = default
	)
		where TAccount : Account;

	/// <summary>
	/// Gets the entries for a transaction.
	/// </summary>
	Task<TJournalEntry[]> GetEntriesAsync(
		TransactionId transactionId,
		CancellationToken cancellationToken = default
	);

	/// <summary>
	/// Gets the entries for a transaction.
	/// </summary>
	Task<TJournalEntry[]> GetEntriesAsync(
		GetEntriesQuery<TJournalEntry> getEntriesQuery,
		CancellationToken cancellationToken = default
	);

	/// <summary>
	/// Gets transactions.
	/// </summary>
	Task<TTransaction[]> GetTransactionsAsync(
		GetTransactionsQuery<TTransaction> query,
		CancellationToken cancellationToken = default
	);

	/// <summary>
	/// Gets transactions queryable by a query.
	/// </summary>
	IQueryable<TTransaction> GetTransactionsQueryable(GetTransactionsQuery<TTransaction> query);

	/// <summary>
	/// Gets the transactions queryable.
	/// </summary>
	IQueryable<TTransaction> GetTransactionsQueryable();

	/// <summary>
	/// Gets a transaction by id.
	/// </summary>
	Task<TTransaction> GetTransactionAsync(
		TransactionId id,
		CancellationToken cancellationToken = default
	);

	/// <summary>
	/// Updates the transaction and deltas only. Recalculates the accounts.
	/// </summary>
	Task UpdateAsync(TTransaction transaction, CancellationToken cancellationToken = default);

	/// <summary>
	/// Deletes the transaction without touching the accounts.
	/// </summary>
	Task DeleteAsync(TTransaction transaction, CancellationToken cancellationToken = default);

	/// <summary>
	/// Reverts and deletes the transaction.
	/// </summary>
	Task RevertAndDeleteAsync<TAccount>(
		TTransaction transaction,
		CancellationToken cancellationToken = default
	)
		where TAccount : Account;

	/// <summary>
	/// Reverts the transaction.
	/// </summary>
	Task RevertAsync<TAccount>(
		TTransaction transaction,
		CancellationToken cancellationToken = default
	)
		where TAccount : Account;
}
