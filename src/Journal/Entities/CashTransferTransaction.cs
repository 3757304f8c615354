/*
 * Moves an amount of money from one account to another as a single credit/debit pair. SetProps
 * stores both account ids and a copy of the request's money. IsValid returns a reason code for the
 * first broken rule, and Validate throws it. AppendJournalEntries rebuilds the entry list from
 * scratch, crediting the from-account and debiting the to-account by the same amount.
 */
using ProjectLegolas.Accounts.Entities;
using ProjectLegolas.Journal.Dtos;

namespace ProjectLegolas.Journal.Entities;

public class CashTransferTransaction : Transaction
{
    public AccountId FromAccountId { get; set; }
    public Account FromAccount { get; set; }
    
    public AccountId ToAccountId { get; set; }
    public Account ToAccount { get; set; }
    /// <summary>
    /// Entries take their amount and note from the request, while their accounts, transaction id
    /// and timestamp come from the entity, so SetProps must have run first.
    /// </summary>
    protected override void AppendJournalEntries<TTransaction, TRequest>(TRequest request)
    {
        if (request is not ICashTransferRequest cashTransfer)
            throw new ArgumentException("Request must be an BalanceEditRequest", nameof(request));
        
        // Clearing first keeps a repeated call from adding to earlier entries. Each entry's id is
        // derived from the list's count at the moment it is built.
        _journalEntries.Clear();

        Apply(new JournalEntry
        {
            AccountId = FromAccountId,
            Id = JournalEntryId.From(_journalEntries.Count + 1),
            Money = cashTransfer.Money,
            TransactionId =  Id,
            TransactionType = nameof(CashTransferTransaction),
            Type = JournalEntryType.Credit,
            Note = cashTransfer.Note,
            Timestamp = Timestamp,
        });
        
        Apply(new JournalEntry
        {
            AccountId = ToAccountId,
            Id = JournalEntryId.From(_journalEntries.Count + 1),
            Money = cashTransfer.Money,
            TransactionId =  Id,
            TransactionType = nameof(CashTransferTransaction),
            Type = JournalEntryType.Debit,
            Note = cashTransfer.Note,
            Timestamp = Timestamp,
        });
    }

    protected override void Validate<TTransaction, TRequest>(TRequest request)
    {
        var (isValid, reason) = IsValid<TTransaction, TRequest>(request);
        if (!isValid) throw new Exception(reason);
        
    }

    protected override (bool IsValid, string Reason) IsValid<TTransaction, TRequest>(TRequest request)
    {
        if (request is not ICashTransferRequest cashTransfer)
            return (false, "NotCashTransferRequest");

        // A transfer onto the same account would credit and debit one account by the same amount,
        // so it is rejected. The checks after it require a positive amount and non-empty account
        // ids.
        if (cashTransfer.FromAccountId == cashTransfer.ToAccountId)
            return (false, "SameAccounts");

        if (cashTransfer.Money.Amount <= decimal.Zero)
            return (false, "NonPositiveMoney");

        if (cashTransfer.FromAccountId.Value == Ulid.Empty)
            return (false, "EmptyFromAccountId");

        if (cashTransfer.ToAccountId.Value == Ulid.Empty)
            return (false, "EmptyToAccountId");

        return (true, string.Empty);
    }

    protected override void SetProps<TTransaction, TRequest>(TRequest request)
    {
        base.SetProps<TTransaction, TRequest>(request);
        
        if (request is not ICashTransferRequest cashTransfer)
            throw new ArgumentException("Request must be an CashTransferRequest", nameof(request));

        FromAccountId = cashTransfer.FromAccountId;
        ToAccountId = cashTransfer.ToAccountId;
        // Builds a new Money from the currency and amount instead of holding the request's object.
        Money = new Monetary.Money(cashTransfer.Money.Currency, cashTransfer.Money.Amount);
    }
    
    
    public Monetary.Money Money { get; set; } = new("USD", decimal.Zero);
}
