using ProjectLegolas.Journal.Dtos;

namespace ProjectLegolas.Journal.Entities;

/// <summary>
/// Base of the transaction types, and itself a transaction that writes the lines its
/// TransactionRequest lists.
/// </summary>
public class Transaction : BaseTransaction
{
    protected override void AppendJournalEntries<TTransaction, TRequest>(TRequest request)
    {
        if (request is not ITransactionRequest transactionRequest)
        {
            throw new ArgumentException("Request must be a TransactionRequest", nameof(request));
        }
        // A blank request type falls back to "Transaction".
        var type = string.IsNullOrWhiteSpace(request.Type) ? nameof(Transaction) : request.Type.Trim();
        _journalEntries.Clear();
        foreach (var entry in transactionRequest.Entries)
        {
            Apply(new JournalEntry
            {
                AccountId = entry.AccountId,
                Money = entry.Money,
                TransactionId = Id,
                TransactionType = type,
                Type = entry.Type,
                Note = entry.Note,
                Timestamp = Timestamp
            });
        }
    }

    /// <summary>
    /// Checks a request against the type's rules: the first failed rule's code as Reason, or an
    /// empty Reason when it passes.
    /// </summary>
    protected virtual (bool IsValid, string Reason) IsValid<TTransaction, TRequest>(TRequest request)
        where TTransaction : BaseTransaction
        where TRequest : IBaseTransactionRequest<TTransaction>
        => (true, string.Empty);
}
