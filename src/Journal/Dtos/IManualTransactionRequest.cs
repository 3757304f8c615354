/*
 * Builds a transaction from a caller-supplied array of journal entry requests instead of fixed
 * named accounts.
 */
using ProjectLegolas.Journal.Entities;

namespace ProjectLegolas.Journal.Dtos;
public interface IManualTransactionRequest : ITransactionRequest<ManualTransaction>
{
    JournalEntryRequest[] Entries { get; set; }
}
