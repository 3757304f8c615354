/*
 * Records an expense paid out of a cash account as one credit/debit pair. SetProps copies the cash
 * and expense account ids and the amount from an IExpenseRequest. Validate and IsValid enforce the
 * same two rules, a non-empty business id and a positive amount: Validate throws
 * InvalidDataException, and IsValid returns a reason code. AppendJournalEntries rebuilds the entry
 * list, crediting cash and debiting the expense account.
 */
using ProjectLegolas.Accounts.Entities;
using ProjectLegolas.Journal.Dtos;
using ProjectLegolas.Monetary;

namespace ProjectLegolas.Journal.Entities;

public class ExpenseTransaction : Transaction
{
    public AccountId CashAccountId { get; set; }
    public Account CashAccount { get; set; }
    
    public AccountId ExpenseAccountId { get; set; }
    public Account ExpenseAccount { get; set; }

    /// <summary>
    /// A request of the wrong type raises ArgumentException, while broken rules raise
    /// InvalidDataException.
    /// </summary>
    protected override void Validate<TTransaction, TRequest>(TRequest request)
    {
        if (request is not IExpenseRequest expense)
            throw new ArgumentException("Request must be a ExpenseRequest", nameof(request));
        if (expense.BusinessId == Guid.Empty) throw new InvalidDataException("BusinessId cannot be empty");
        if (expense.Money.Amount <= decimal.Zero) throw new InvalidDataException("Money must be positive");
    }

    protected override (bool IsValid, string Reason) IsValid<TTransaction, TRequest>(TRequest request)
    {
        if (request is not IExpenseRequest expense)
            return (false, "NotExpenseRequest");
        if (expense.BusinessId == Guid.Empty)
            return (false, "EmptyBusinessId");
        if (expense.Money.Amount <= decimal.Zero)
            return (false, "NonPositiveMoney");
        return (true, string.Empty);
    }

    protected override void SetProps<TTransaction, TRequest>(TRequest request)
    {
        base.SetProps<TTransaction, TRequest>(request);
        if (request is not IExpenseRequest expense)
            throw new ArgumentException("Request must be a ExpenseRequest", nameof(request));
        CashAccountId = expense.CashAccountId;
        ExpenseAccountId = expense.ExpenseAccountId;
        Money = expense.Money;
    }

    /// <summary>
    /// The entries use the request's amount rather than the stored Money, together with the account
    /// ids stored by SetProps.
    /// </summary>
    protected override void AppendJournalEntries<TTransaction, TRequest>(TRequest request)
    {
        if (request is not IExpenseRequest expense)
            throw new ArgumentException("Request must be a ExpenseRequest", nameof(request));
        // Clearing first keeps a repeated call from doubling the entries. The label falls back to
        // the class name when the request's Type is blank and is trimmed otherwise.
        _journalEntries.Clear();
        var transactionType = string.IsNullOrWhiteSpace(request.Type) ? nameof(ExpenseTransaction) : request.Type.Trim();
        Apply(new JournalEntry
        {
            AccountId = CashAccountId,
            Id = JournalEntryId.From(_journalEntries.Count + 1),
            Money = expense.Money,
            TransactionId = Id,
            TransactionType = transactionType,
            Type = JournalEntryType.Credit,
            Note = request.Note,
            Timestamp = Timestamp,
        });
        
        Apply(new JournalEntry
        {
            AccountId = ExpenseAccountId,
            Id = JournalEntryId.From(_journalEntries.Count + 1),
            Money = expense.Money,
            TransactionId = Id,
            TransactionType = transactionType,
            Type = JournalEntryType.Debit,
            Note = request.Note,
            Timestamp = Timestamp,
        });
        
    }


    /// <summary>
    /// Holds zero USD until SetProps copies the request's amount.
    /// </summary>
    public Monetary.Money Money { get; set; } = new("USD", decimal.Zero);
}
