/*
 * Converts money held in a source account into another currency through a currency-exchange
 * account, posting four journal entries. SetProps copies the two account ids, the amount and the
 * exchange rate from an ICurrencyExchangeRequest. Validate and IsValid apply the same four rules:
 * Validate throws InvalidDataException, and IsValid returns a reason code. AppendJournalEntries
 * computes the converted amount and rebuilds the entry list, adding entries directly rather than
 * through Apply.
 */
using ProjectLegolas.Accounts.Entities;
using ProjectLegolas.Journal.Dtos;
using ProjectLegolas.Monetary;

namespace ProjectLegolas.Journal.Entities;

public class CurrencyExchangeTransaction : Transaction
{
    public AccountId SourceAccountId { get; set; }
    public Account SourceAccount { get; set; }


    public AccountId CurrencyExchangeAccountId { get; set; }
    public Account CurrencyExchangeAccount { get; set; }


    /// <summary>
    /// Base properties are set first. The amount and rate are copied as given, with no checks here.
    /// </summary>
    protected override void SetProps<TTransaction, TRequest>(TRequest request)
    {
        base.SetProps<TTransaction, TRequest>(request);

        if (request is not ICurrencyExchangeRequest exchange)
            throw new ArgumentException("Request must be a CurrencyExchangeRequest", nameof(request));

        SourceAccountId = exchange.SourceAccountId;
        CurrencyExchangeAccountId = exchange.CurrencyExchangeAccountId;
        Money = exchange.Money;
        ExchangeRate = exchange.ExchangeRate;
    }

    protected override void Validate<TTransaction, TRequest>(TRequest request)
    {
        if (request is not ICurrencyExchangeRequest exchange)
            throw new ArgumentException("Request must be a CurrencyExchangeRequest", nameof(request));

        if (exchange.BusinessId == Guid.Empty) throw new InvalidDataException("BusinessId cannot be empty");
        if (exchange.Money.Amount <= decimal.Zero) throw new InvalidDataException("Money must be positive");
        if (exchange.ExchangeRate.Amount <= decimal.Zero) throw new InvalidDataException("ExchangeRate must be positive");
        // The rate's currency must differ from the Money currency, so a conversion into the same
        // currency is refused.
        if (exchange.ExchangeRate.Currency == exchange.Money.Currency) throw new InvalidDataException("ExchangeRate currency must not match Money currency");
    }

    /// <summary>
    /// Applies the same rules in the same order as Validate, but reports the first failure as a
    /// code such as SameCurrency instead of throwing.
    /// </summary>
    protected override (bool IsValid, string Reason) IsValid<TTransaction, TRequest>(TRequest request)
    {
        if (request is not ICurrencyExchangeRequest exchange)
            return (false, "NotCurrencyExchangeRequest");

        if (exchange.BusinessId == Guid.Empty)
            return (false, "EmptyBusinessId");
        if (exchange.Money.Amount <= decimal.Zero)
            return (false, "NonPositiveMoney");
        if (exchange.ExchangeRate.Amount <= decimal.Zero)
            return (false, "NonPositiveExchangeRate");
        if (exchange.ExchangeRate.Currency == exchange.Money.Currency)
            return (false, "SameCurrency");
        return (true, string.Empty);
    }

    protected override void AppendJournalEntries<TTransaction, TRequest>(TRequest request)
    {
        if (request is not ICurrencyExchangeRequest exchange)
            throw new ArgumentException("Request must be a CurrencyExchangeRequest", nameof(request));

        // The converted amount is derived from Money and the rate's currency and amount by
        // Exchange; the exchange account gives it up and the source account takes it.
        var exchanged = ((Money)exchange.Money).Exchange((Money)exchange.ExchangeRate);
        // A non-blank Type on the request, trimmed, labels the entries. Otherwise the class name
        // is used.
        var transactionType = string.IsNullOrWhiteSpace(request.Type) ? nameof(CurrencyExchangeTransaction) : request.Type.Trim();
        // Clearing before adding leaves only these four entries after a repeated call, and their
        // ids run from 1 to 4 by the list's count.
        _journalEntries.Clear();
        // Crediting Money and debiting exchanged on the source account, then the reverse on the
        // exchange account, keeps each currency balanced: Money has one debit and one credit, and
        // so does exchanged.
        _journalEntries.Add(new JournalEntry
        {
            AccountId = SourceAccountId,
            Id = JournalEntryId.From(_journalEntries.Count + 1),
            Money = Money,
            TransactionId =  Id,
            TransactionType = transactionType,
            Type = JournalEntryType.Credit,
            Note = request.Note,
            Timestamp = Timestamp,
        });
        
        // The first two entries leave the source account with less of the original currency and
        // more of the converted one. The original-currency legs use the stored Money set by
        // SetProps.
        _journalEntries.Add(new JournalEntry
        {
            AccountId = SourceAccountId,
            Id = JournalEntryId.From(_journalEntries.Count + 1),
            Money = exchanged,
            TransactionId =  Id,
            TransactionType = transactionType,
            Type = JournalEntryType.Debit,
            Note = request.Note,
            Timestamp = Timestamp,
        });
        
        // The exchange account takes the opposite side: it gives up the converted amount here and
        // receives the original Money in the next entry.
        _journalEntries.Add(new JournalEntry
        {
            AccountId = CurrencyExchangeAccountId,
            Id = JournalEntryId.From(_journalEntries.Count + 1),
            Money = exchanged,
            TransactionId =  Id,
            TransactionType = transactionType,
            Type = JournalEntryType.Credit,
            Note = request.Note,
            Timestamp = Timestamp,
        });
        
        _journalEntries.Add(new JournalEntry
        {
            AccountId = CurrencyExchangeAccountId,
            Id = JournalEntryId.From(_journalEntries.Count + 1),
            Money = Money,
            TransactionId =  Id,
            TransactionType = transactionType,
            Type = JournalEntryType.Debit,
            Note = request.Note,
            Timestamp = Timestamp,
        });
    }

  
    /// <summary>
    /// Both default to zero USD until SetProps copies the request's values. ExchangeRate is a Money
    /// whose currency is checked against Money's and whose amount must be positive.
    /// </summary>
    public Monetary.Money Money { get; set; } = new("USD", decimal.Zero);

    public Monetary.Money ExchangeRate { get; set; } = new("USD", decimal.Zero);
}
