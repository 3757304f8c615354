using ProjectLegolas.Journal.Entities;

namespace ProjectLegolas.Journal.Data;

/// <summary>
/// Assigns a number to a transaction. It receives the whole transaction, so numbering may depend on
/// its contents or type.
/// </summary>
public interface ITransactionNumberGenerator
{
	/// <summary>
	/// Generates the number for the given transaction.
	/// </summary>
	Task<string> GenerateAsync<TTransaction>(
		TTransaction transaction,
		CancellationToken cancellationToken = default
	)
		where TTransaction : Transaction;
}
