/*
 * Represents one side of a posting: a debit or credit of an amount to an account for a
 * transaction, labelled with the transaction type and a timestamp. The required members must be
 * set in the object initializer when an entry is created.
 */
using Morabaa.X.Common.Core.Entities;
using ProjectLegolas.Monetary;
using ProjectLegolas.ProfitCenters.Entities;
using ProjectLegolas.Accounts.Entities;

namespace ProjectLegolas.Journal.Entities;

public class JournalEntry : IEntity<JournalEntryId>
{
    public JournalEntryId Id { get; set; }
    public required AccountId AccountId { get; set; }
    public Account Account { get; set; }
    public required TransactionId TransactionId { get; set; }
    public ProfitCenterId? ProfitCenterId { get; set; }
    public ProfitCenter? ProfitCenter { get; set; }
    public required string TransactionType { get; set; }
    public required Money Money { get; set; }
    public required JournalEntryType Type { get; set; }
    public string Note { get; set; }
    public required DateTimeOffset Timestamp { get; set; }

    public JournalEntry()
    {
        // The random id is only a default. An initializer that sets Id, as the transfer, exchange
        // and expense transactions do, replaces it because it runs after this constructor.
        Id = JournalEntryId.From(Random.Shared.Next());
    }
    public virtual bool IsValid()
    {
        // Requires a positive amount and rejects the minimum and maximum Ulid for both the account
        // id and the transaction id.
        return Money > decimal.Zero 
               && AccountId.Value != Ulid.MaxValue 
               && AccountId.Value != Ulid.MinValue 
               && TransactionId.Value != Ulid.MaxValue 
               && TransactionId.Value != Ulid.MinValue;
    }
}
