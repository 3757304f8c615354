/*
 * Request that carries journal entry lines for a Transaction; Entries starts as an empty array,
 * not null.
 */
using ProjectLegolas.Journal.Entities;

namespace ProjectLegolas.Journal.Dtos;

public interface ITransactionRequest : IBaseTransactionRequest<Transaction>
{
    public JournalEntryRequest[] Entries { get; set; }
}

public class TransactionRequest :
    BaseTransactionRequest<Transaction>,
    ITransactionRequest
{
    public JournalEntryRequest[] Entries { get; set; } = [];
}
