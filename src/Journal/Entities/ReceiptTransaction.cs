/*
 * Records a receipt of money from a payer into a cash account as journal entries. A discount
 * granted to the payer is optional, and so is a conversion through an exchange account into
 * another currency. SetProps copies the request's accounts, amount, discount and rate onto the
 * entity after the base fields. IsValid checks the request and the entity's exchange settings, and
 * Validate turns a failed check into an InvalidDataException. AppendJournalEntries clears earlier
 * entries and picks the single-currency or exchange path by whether the request carries a rate;
 * each entry's Id is one more than the number of entries already held.
 */
using System;
using System.IO;
using Morabaa.X.Common.Core.Entities;
using ProjectLegolas.Accounts.Entities;
using ProjectLegolas.Journal.Dtos;
using ProjectLegolas.Monetary;

namespace ProjectLegolas.Journal.Entities;

public class ReceiptTransaction : Transaction
{
    public AccountId CashAccountId { get; set; }

    public Account CashAccount { get; set; }

    /// <summary>
    /// Starts as zero USD so the property is non-null before SetProps replaces it with the
    /// request's amount.
    /// </summary>
    public Monetary.Money Money { get; set; } = new("USD", 0);

    public AccountId PayerAccountId { get; set; }

    public Account PayerAccount { get; set; }

    /// <summary>
    /// IsValid requires a request carrying a Discount to also name this account.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.NotNullIfNotNull(nameof(Discount))]
    public AccountId? GivenDiscountAccountId { get; set; }

    public Account GivenDiscountAccount { get; set; }

    /// <summary>
    /// A bare decimal amount with no currency of its own; the entry paths pair it with the currency
    /// of Money.
    /// </summary>
    public Decimal? Discount { get; set; }

    public AccountId? ExchangeAccountId { get; set; }

    public Account ExchangeAccount { get; set; }

    /// <summary>
    /// Null when the receipt stays in one currency; once SetProps fills it from the request's rate,
    /// IsValid demands ExchangeAccountId.
    /// </summary>
    public Monetary.Money ExchangeRate { get; set; }

    protected override void Validate<TTransaction, TRequest>(TRequest request)
    {
        // The first failed rule's reason code becomes the exception message, e.g. "ZeroMoney" for
        // a zero amount with no discount.
        var (isValid, errorMessage) = IsValid<TTransaction, TRequest>(request);
        if (!isValid)
        {
            throw new InvalidDataException(errorMessage);
        }
    }

    protected override (bool IsValid, string Reason) IsValid<TTransaction, TRequest>(TRequest request)
    {
        if (request is not IReceiptRequest receiptTransactionRequest)
        {
            return (false, "NotReceiptRequest");
        }

        if (receiptTransactionRequest.BusinessId == Guid.Empty)
        {
            return (false, "EmptyBusinessId");
        }

        // Negative amounts are rejected outright; zero passes only together with a discount, so
        // Money 0 with Discount 5 is a receipt that books only the discount.
        if (receiptTransactionRequest.Money.Amount < 0m)
        {
            return (false, "NonPositiveMoney");
        }

        if (receiptTransactionRequest.Money.Amount == 0m)
        {
            if (receiptTransactionRequest.Discount == null)
            {
                return (false, "ZeroMoney");
            }
        }

        // A discount of exactly 0 passes here; the entry paths then write no discount entry for
        // it.
        if (receiptTransactionRequest.Discount != null)
        {
            if (receiptTransactionRequest.GivenDiscountAccountId == null)
            {
                return (false, "GivenDiscountWithoutDiscount");
            }

            if (receiptTransactionRequest.Discount < 0m)
            {
                return (false, "NegativeDiscount");
            }
        }

        // These two checks read the entity's own ExchangeRate and ExchangeAccountId, which
        // SetProps copies from the request, not the request itself.
        if (ExchangeRate is not null)
        {
            if (ExchangeAccountId == null)
            {
                return (false, "TargetCurrencyWithoutExchangeAccountId");
            }
        }

        return (true, string.Empty);
    }

    protected override void SetProps<TTransaction, TRequest>(TRequest request)
    {
        // Base fields are set first, then the receipt-specific ones.
        base.SetProps<TTransaction, TRequest>(request);

        if (request is not IReceiptRequest receiptTransactionRequest)
        {
            throw new ArgumentException("Request must be a ReceiptRequest", nameof(request));
        }

        CashAccountId = receiptTransactionRequest.CashAccountId;
        PayerAccountId = receiptTransactionRequest.PayerAccountId;
        GivenDiscountAccountId = receiptTransactionRequest.GivenDiscountAccountId;
        Discount = receiptTransactionRequest.Discount;
        Money = receiptTransactionRequest.Money;
        ExchangeAccountId = receiptTransactionRequest.ExchangeAccountId;
        // A request without a rate leaves ExchangeRate null, which is how the single-currency case
        // is represented.
        ExchangeRate = receiptTransactionRequest.ExchangeRate?.ToMoney();
    }

    protected override void AppendJournalEntries<TTransaction, TRequest>(TRequest request)
    {
        if (request is not IReceiptRequest receiptTransactionRequest)
        {
            throw new ArgumentException("Request must be a ReceiptRequest", nameof(request));
        }

        // Clearing lets a repeated call replace the entries instead of appending a second set, and
        // restarts the Id count at 1.
        _journalEntries.Clear();

        // The branch reads the request's rate, not the entity's ExchangeRate property.
        if (receiptTransactionRequest.ExchangeRate is null)
        {
            AppendJournalEntriesWithoutExchange(receiptTransactionRequest);
            return;
        }

        AppendJournalEntriesWithExchange(receiptTransactionRequest);
    }

    protected virtual void AppendJournalEntriesWithoutExchange<TRequest>(TRequest request)
        where TRequest : IReceiptRequest
    {
        // A blank or whitespace Type falls back to "ReceiptTransaction"; otherwise the trimmed
        // value labels every entry.
        var transactionType = string.IsNullOrWhiteSpace(request.Type)
            ? nameof(ReceiptTransaction)
            : request.Type.Trim();

        // A zero-amount receipt is allowed only with a discount, and it writes no cash debit, so
        // it produces just the payer credit and the discount debit.
        if (request.Money.Amount > 0)
        {
            Apply(new JournalEntry
            {
                AccountId = CashAccountId,
                Id = JournalEntryId.From(_journalEntries.Count + 1),
                Money = request.Money,
                TransactionId = Id,
                TransactionType = transactionType,
                Type = JournalEntryType.Debit,
                Note = request.Note,
                Timestamp = Timestamp
            });
        }

        // The payer is credited for the cash plus the discount in Money's currency, which balances
        // the cash and discount debits. Example: Money 100 USD with Discount 5 gives debit cash
        // 100, credit payer 105 and debit discount 5, with Ids 1, 2, 3. With Money 0, the same
        // discount gives credit payer 5 (Id 1) and debit discount 5 (Id 2).
        Apply(new JournalEntry
        {
            AccountId = PayerAccountId,
            Id = JournalEntryId.From(_journalEntries.Count + 1),
            Money = Money + (Discount.HasValue
                ? new Monetary.Money(Money.Currency.Value, Discount.Value)
                : new Monetary.Money(Money.Currency.Value, 0)),
            TransactionId = Id,
            TransactionType = transactionType,
            Type = JournalEntryType.Credit,
            Note = request.Note,
            Timestamp = Timestamp
        });

        // A zero discount writes no discount entry; a negative one is rejected by IsValid.
        if (Discount is null or <= 0)
        {
            return;
        }

        // Repeats IsValid's rule against the entity's copied value, throwing rather than writing
        // an entry with no account.
        if (GivenDiscountAccountId == null)
        {
            throw new InvalidDataException("GivenDiscountId cannot be null if Discount is set");
        }

        // The discount is booked in the request's currency, the same currency the payer credit
        // uses.
        Apply(new JournalEntry
        {
            AccountId = GivenDiscountAccountId.Value,
            Id = JournalEntryId.From(_journalEntries.Count + 1),
            Money = new Monetary.Money(request.Money.Currency, Discount.Value),
            TransactionId = Id,
            TransactionType = transactionType,
            Type = JournalEntryType.Debit,
            Note = request.Note,
            Timestamp = Timestamp
        });
    }

    /// <summary>
    /// Order of entries: Credit payer in the source currency, Debit the exchange account in the
    /// source currency, Credit the exchange account in the target currency, Debit cash in the
    /// target currency, then Debit the discount account if a positive discount is set.
    /// </summary>
    protected virtual void AppendJournalEntriesWithExchange<TRequest>(TRequest request)
        where TRequest : IReceiptRequest
    {
        // Converts the request's amount and rate to Money values so Exchange can compute the
        // target amount.
        var money = request.Money.ToMoney();
        var exchangeRate = request.ExchangeRate?.ToMoney();

        // Reaching this path already implies a non-null request rate, so this throw only backs up
        // the caller's branch.
        if (exchangeRate is null)
        {
            throw new InvalidDataException("ExchangeRate cannot be null");
        }

        // The converted amount is used for both the exchange credit and the cash debit, so the
        // target-currency pair balances; the payer credit and the discount stay in the source
        // currency.
        var targetMoney = money.Exchange(exchangeRate);
        var transactionType = string.IsNullOrWhiteSpace(request.Type)
            ? nameof(ReceiptTransaction)
            : request.Type.Trim();

        // Each currency balances on its own. In the source currency, the payer credit (Money +
        // Discount) equals the exchange debit (Money) plus the discount debit, and in the target
        // currency the exchange credit equals the cash debit. Example: Money 100 USD with Discount
        // 5 gives credit payer 105 USD, debit exchange 100 USD, credit exchange and debit cash for
        // the exchanged amount, then debit discount 5 USD, with Ids 1 to 5.
        Apply(new JournalEntry
        {
            AccountId = PayerAccountId,
            Id = JournalEntryId.From(_journalEntries.Count + 1),
            Money = Money + (Discount.HasValue
                ? new Money(Money.Currency!.Value, Discount.Value)
                : new Money(Money.Currency!.Value, 0)),
            TransactionId = Id,
            TransactionType = transactionType,
            Type = JournalEntryType.Credit,
            Note = request.Note,
            Timestamp = Timestamp
        });

        // The ?? throw stops the entry at the point of use when no exchange account was copied;
        // IsValid checks the same entity property when ExchangeRate is set.
        Apply(new JournalEntry
        {
            AccountId = ExchangeAccountId ?? throw new InvalidDataException("ExchangeAccountId cannot be null"),
            Id = JournalEntryId.From(_journalEntries.Count + 1),
            Money = request.Money,
            TransactionId = Id,
            TransactionType = transactionType,
            Type = JournalEntryType.Debit,
            Note = request.Note,
            Timestamp = Timestamp
        });

        Apply(new JournalEntry
        {
            AccountId = ExchangeAccountId ?? throw new InvalidDataException("ExchangeAccountId cannot be null"),
            Id = JournalEntryId.From(_journalEntries.Count + 1),
            Money = targetMoney,
            TransactionId = Id,
            TransactionType = transactionType,
            Type = JournalEntryType.Credit,
            Note = request.Note,
            Timestamp = Timestamp
        });

        // Unlike the single-currency path, this cash debit is written even when the amount is
        // zero.
        Apply(new JournalEntry
        {
            AccountId = CashAccountId,
            Id = JournalEntryId.From(_journalEntries.Count + 1),
            Money = targetMoney,
            TransactionId = Id,
            TransactionType = transactionType,
            Type = JournalEntryType.Debit,
            Note = request.Note,
            Timestamp = Timestamp
        });

        // As in the single-currency path, a zero discount is not booked.
        if (Discount is null or <= 0)
        {
            return;
        }

        if (GivenDiscountAccountId == null)
        {
            throw new InvalidDataException("GivenDiscountId cannot be null if Discount is set");
        }

        // Booked in the source currency, matching the payer credit it offsets.
        Apply(new JournalEntry
        {
            AccountId = GivenDiscountAccountId.Value,
            Id = JournalEntryId.From(_journalEntries.Count + 1),
            Money = new Monetary.Money(request.Money.Currency, Discount.Value),
            TransactionId = Id,
            TransactionType = transactionType,
            Type = JournalEntryType.Debit,
            Note = request.Note,
            Timestamp = Timestamp
        });
    }
}
