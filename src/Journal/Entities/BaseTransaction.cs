/*
 * Builds double-entry transactions from requests and checks them. From creates the instance and
 * calls Apply, which copies the request fields in SetProps, throws from Validate on a bad request,
 * and then has the subclass append journal entries. Entries added through Apply(JournalEntry) are
 * numbered by position and tied to the transaction's Id. IsValid checks the finished state: at
 * least one valid entry, a business, a usable Id, and every currency netting to zero.
 */
using Morabaa.X.Common.Core.Entities;
using ProjectLegolas.Journal.Dtos;
using ProjectLegolas.Monetary;

namespace ProjectLegolas.Journal.Entities;

public abstract class BaseTransaction : IDeletableEntity<TransactionId>
{
    #region Properties
    public TransactionId Id { get; set; }
    public Guid BusinessId { get; set; }
    public DateTimeOffset Timestamp { get; set; }
    public string Note { get; set; }
    public IReadOnlyList<JournalEntry> JournalEntries => _journalEntries;
    /// <summary>
    /// Subclasses can add to this list directly, which skips the validity check and numbering in
    /// Apply(JournalEntry).
    /// </summary>
    protected readonly List<JournalEntry> _journalEntries = [];
    public DateTimeOffset? DeletedAt { get; set; }
    public bool IsDeleted => DeletedAt.HasValue;
    public string Number { get; set; } = string.Empty;
    #endregion

    #region Constructors
    protected BaseTransaction()
    {
    }
    #endregion

    public void Delete()
    {
        DeletedAt = DateTimeOffset.UtcNow;
    }

    public virtual void Apply(JournalEntry entry)
    {
        if (!entry.IsValid())
        {
            throw new InvalidOperationException("Cannot apply invalid journal entry");
        }

        // An entry without an Id gets its 1-based position; with two entries already held, it
        // becomes 3.
        if (entry.Id == JournalEntryId.Empty)
        {
            entry.Id = JournalEntryId.From(_journalEntries.Count + 1);
        }

        entry.TransactionId = Id;
        _journalEntries.Add(entry);
    }

    public virtual void Apply<TRequest>(TRequest request)
        where TRequest : IUpdateTransactionRequest
    {
        // A null timestamp keeps the current one, but Note is overwritten even when the request's
        // note is null.
        Timestamp = request.Timestamp ?? Timestamp;
        Note = request.Note;
    }

    public static TTransaction From<TRequest, TTransaction>(TRequest request)
        where TRequest : IBaseTransactionRequest<TTransaction>
        where TTransaction : BaseTransaction, new()
    {
        var transaction = new TTransaction();
        transaction.Id = TransactionId.From(Ulid.NewUlid());
        transaction.BusinessId = request.BusinessId;

        // Apply assigns a new Id and sets BusinessId again, then runs the copy, validate and
        // append sequence.
        transaction.Apply<TTransaction, TRequest>(request);
        
        return transaction;
    }

    protected abstract void AppendJournalEntries<TTransaction, TRequest>(TRequest request)
        where TTransaction : BaseTransaction
        where TRequest : IBaseTransactionRequest<TTransaction>;

    public virtual bool IsBalanced()
    {
        // Each amount is multiplied by the numeric value of its Type and summed per currency; for
        // example, 100 with type value 1 and 100 with type value -1 give 0. With no entries, All
        // returns true, so IsValid separately requires at least one entry.
        return JournalEntries
            .GroupBy(x => x.Money.Currency)
            .Select(x => new
                {
                    Currency = x.Key,
                    Diff = x.Sum(y =>
                        y.Money.Amount.Value *
                        (decimal)y.Type)
                }
            ).All(x => x.Diff == 0);
    }

    public virtual bool IsValid()
    {
        if (JournalEntries.Count < 1)
            return false;

        if (JournalEntries.Any(x => !x.IsValid()))
            return false;

        if (BusinessId == Guid.Empty)
            return false;
        // Besides Empty, the minimum and maximum ULIDs also fail.
        if (Id.Value == Ulid.Empty || Id.Value == Ulid.MinValue || Id.Value == Ulid.MaxValue)
            return false;

        if (!IsBalanced())
            return false;

        return true;
    }

    public virtual void Apply<TTransaction, TRequest>(TRequest request)
        where TTransaction : BaseTransaction
        where TRequest : IBaseTransactionRequest<TTransaction>
    {
        Id = TransactionId.From(Ulid.NewUlid());
        BusinessId = request.BusinessId;

        // SetProps runs before Validate, because the types' rules read the copied properties; a
        // rejected request leaves those set but appends no journal entries.
        SetProps<TTransaction, TRequest>(request);
        Validate<TTransaction, TRequest>(request); // Throws exception if invalid
        AppendJournalEntries<TTransaction, TRequest>(request);
    }

    protected virtual void Validate<TTransaction, TRequest>(TRequest request)
        where TTransaction : BaseTransaction
        where TRequest : IBaseTransactionRequest<TTransaction>
    {
        // Common Validation 
        if (request.BusinessId == Guid.Empty)
            throw new InvalidDataException("BusinessId cannot be empty");
        // Only requests that implement ITransactionRequest pass. The two-entry minimum counts the
        // request's Entries, not the JournalEntries already on the transaction.
        if (request is not ITransactionRequest tReq)
            throw new ArgumentException("Request must be a TransactionRequest", nameof(request));
        if (tReq.Entries.Length < 2)
            throw new InvalidDataException("Transaction must have at least two journal entry");
    }

    protected virtual void SetProps<TTransaction, TRequest>(TRequest request)
        where TTransaction : BaseTransaction
        where TRequest : IBaseTransactionRequest<TTransaction>
    {
        BusinessId = request.BusinessId;
        // With no timestamp, the time encoded in the Id's ULID is used, so Id must be assigned
        // before this runs.
        Timestamp = request.Timestamp ?? Id.Value.Time;
        Note = request.Note;
        Number = request.Number ?? string.Empty;
    }
}
