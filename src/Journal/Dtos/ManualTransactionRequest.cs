/*
 * A manual transaction request that holds its journal lines, defaulting to an empty array.
 */
using ProjectLegolas.Journal.Entities;
namespace ProjectLegolas.Journal.Dtos;

public class ManualTransactionRequest : TransactionRequest<ManualTransaction>, IManualTransactionRequest, ITransactionRequest
{
    public JournalEntryRequest[] Entries { get; set; } = [];
}
