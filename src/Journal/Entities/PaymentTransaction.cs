/*
 * Turns a payment into journal lines. Cash is credited for the amount paid, the payee is debited
 * for the payment plus any discount, and a positive discount is credited to a received-discount
 * account. When the request carries an exchange rate, the payment passes through an exchange
 * account: that account is credited with the request money and debited with the converted amount,
 * and cash is credited with the converted amount. SetProps copies the request into properties,
 * IsValid returns a reason code that Validate throws as InvalidDataException, and
 * AppendJournalEntries picks a path by whether the request's ExchangeRate is null.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using ProjectLegolas.Accounts.Entities;
using ProjectLegolas.Journal.Dtos;
using Morabaa.X.Common.Core.Entities;
using Vogen;
using ProjectLegolas.Monetary;
using System.IO;
namespace ProjectLegolas.Journal.Entities;

public class PaymentTransaction : Transaction
{
    public AccountId CashAccountId { get; set; }
    public Account CashAccount { get; set; }
    public AccountId PayeeAccountId { get; set; }
    public Account PayeeAccount { get; set; }
    public AccountId? ReceivedDiscountAccountId { get; set; }
    public Account? ReceivedDiscountAccount { get; set; }
    public Decimal? Discount { get; set; }
    /// <summary>
    /// Stays zero USD until SetProps runs; the payee debit reads this property, not the request.
    /// </summary>
    public Money Money { get; set; } = new Money("USD", 0);
    public AccountId? ExchangeAccountId { get; set; }
    public Account? ExchangeAccount { get; set; }
    /// <summary>
    /// IsValid checks this property for a matching ExchangeAccountId, but the append path is chosen
    /// from the request's own ExchangeRate.
    /// </summary>
    public Money? ExchangeRate { get; set; }

    protected override void Validate<TTransaction, TRequest>(TRequest request)
    {
        var (isValid, message) = IsValid<TTransaction, TRequest>(request);
        if (!isValid)
        {
            throw new InvalidDataException(message);
        }
    }

    protected override (bool, String) IsValid<TTransaction, TRequest>(TRequest request)
    {
        if (request is not IPaymentRequest rRequest)
        {
            return (false, "NotPaymentRequest");
        }
        if (rRequest.BusinessId == Guid.Empty)
        {
            return (false, "EmptyBusinessId");
        }
        // Only negatives fail here; a zero amount is allowed when a discount is present, which the
        // next check decides.
        if (rRequest.Money.Amount < 0)
        {
            return (false, "NonPositiveMoney");
        }
        // For example, Money 0 with Discount 10 passes and later yields no cash line, only a payee
        // Debit 10 and a discount Credit 10.
        if (rRequest.Money.Amount == 0 && !rRequest.Discount.HasValue)
        {
            return (false, "ZeroMoney");
        }
        if (rRequest.Discount.HasValue && !rRequest.ReceivedDiscountAccountId.HasValue)
        {
            return (false, "DiscountWithoutGivenDiscountId");
        }
        // A null Discount compares false under lifted comparison, so only a present negative value
        // fails.
        if (rRequest.Discount < 0)
        {
            return (false, "NegativeDiscount");
        }
        // This reads the property copied by SetProps, so it sees the request's rate only after
        // SetProps.
        if (this.ExchangeRate is not null && !this.ExchangeAccountId.HasValue)
        {
            return (false, "TargetCurrencyWithoutExchangeAccountId");
        }
        return (true, String.Empty);
    }

    protected override void SetProps<TTransaction, TRequest>(TRequest request)
    {
        base.SetProps<TTransaction, TRequest>(request);
        if (request is not IPaymentRequest rRequest)
        {
            throw new ArgumentException("Request must be a PaymentRequest", nameof(request));
        }
        this.CashAccountId = rRequest.CashAccountId;
        this.PayeeAccountId = rRequest.PayeeAccountId;
        this.ReceivedDiscountAccountId = rRequest.ReceivedDiscountAccountId;
        this.Discount = rRequest.Discount;
        this.Money = (Money)rRequest.Money;
        this.ExchangeAccountId = rRequest.ExchangeAccountId;
        // With no rate, the ?. operator skips ToMoney and ExchangeRate stays null.
        this.ExchangeRate = rRequest.ExchangeRate?.ToMoney();
    }

    protected override void AppendJournalEntries<TTransaction, TRequest>(TRequest request)
    {
        if (request is not IPaymentRequest rRequest)
        {
            throw new ArgumentException("Request must be a ReceiptRequest", nameof(request));
        }
        _journalEntries.Clear();
        // Both paths build lines on the list cleared just above, so their ids start from an empty
        // count.
        if (rRequest.ExchangeRate is null)
        {
            // The return keeps the exchange path from adding a second set of lines.
            AppendJournalEntriesWithoutExchange(rRequest);
            return;
        }

        AppendJournalEntriesWithExchange(rRequest);
    }

    protected virtual void AppendJournalEntriesWithoutExchange<TRequest>(TRequest request)
    where TRequest : IPaymentRequest
    {
        // A blank type falls back to "PaymentTransaction", and every line of one call shares this
        // single trimmed string.
        var type = string.IsNullOrWhiteSpace(request.Type) ? "PaymentTransaction" : request.Type.Trim();
        // Cash Account is credited by the Money
        if (request.Money.Amount > 0)
        {
            // Each id is _journalEntries.Count + 1 when the line is built. After the Clear the
            // first id is 1, which stays clear of the zero that JournalEntryId.From rejects.
            Apply(new JournalEntry
            {
                AccountId = this.CashAccountId,
                Id = JournalEntryId.From(_journalEntries.Count + 1),
                Money = request.Money.ToMoney(),
                TransactionId = this.Id,
                TransactionType = type,
                Type = JournalEntryType.Credit,
                Note = request.Note,
                Timestamp = this.Timestamp
            });
        }

        // Payee Account is debited by the Money + Discount
        Apply(new JournalEntry
        {
            AccountId = this.PayeeAccountId,
            Id = JournalEntryId.From(_journalEntries.Count + 1),
            Money = Money + (Discount.HasValue ? new(Money.Currency.Value, Discount.Value) : new(Money.Currency.Value, 0)),
            TransactionId = this.Id,
            TransactionType = type,
            Type = JournalEntryType.Debit,
            Note = request.Note,
            Timestamp = this.Timestamp
        });
        // Received Discount Account is credited by the Discount
        if (this.Discount is null or <= 0)
        {
            // A null, zero or negative discount adds no discount line.
            return;
        }
        if (this.ReceivedDiscountAccountId is null)
        {
            // This repeats IsValid's pairing rule at the point where the discount account's Value
            // is read.
            throw new InvalidDataException("GivenDiscountId cannot be null if Discount is set");
        }
        // For example, Money 90 with Discount 10 gives cash Credit 90, payee Debit 100 and
        // discount Credit 10, so debits equal credits.
        Apply(new JournalEntry
        {
            AccountId = this.ReceivedDiscountAccountId.Value,
            Id = JournalEntryId.From(_journalEntries.Count + 1),
            Money = new(request.Money.Currency, this.Discount.Value),
            TransactionId = this.Id,
            TransactionType = type,
            Type = JournalEntryType.Credit,
            Note = request.Note,
            Timestamp = this.Timestamp
        });
    }
    protected virtual void AppendJournalEntriesWithExchange<TRequest>(TRequest request)
    where TRequest : IPaymentRequest
    {
        // exchangedMoney is the request money converted by Money.Exchange with the rate, and it is
        // used for both the exchange debit and the cash credit.
        var userMoney = request.Money.ToMoney();
        // AppendJournalEntries calls this only when the request rate is set, so the throw guards
        // other callers of this virtual method.
        var exchangeRate = request.ExchangeRate?.ToMoney() ?? throw new InvalidDataException("ExchangeRate cannot be null");
        var exchangedMoney = userMoney.Exchange(exchangeRate);
        var type = string.IsNullOrWhiteSpace(request.Type) ? "PaymentTransaction" : request.Type.Trim();
        // Payee Account is debited by the Money + Discount
        Apply(new JournalEntry
        {
            AccountId = this.PayeeAccountId,
            Id = JournalEntryId.From(_journalEntries.Count + 1),
            Money = Money + (Discount.HasValue ? new(Money.Currency.Value, Discount.Value) : new(Money.Currency.Value, 0)),
            TransactionId = this.Id,
            TransactionType = type,
            Type = JournalEntryType.Debit,
            Note = request.Note,
            Timestamp = this.Timestamp
        });
        // Exchange Account is credited by the Money
        Apply(new JournalEntry
        {
            AccountId = this.ExchangeAccountId ?? throw new InvalidDataException("ExchangeAccountId cannot be null"),
            Id = JournalEntryId.From(_journalEntries.Count + 1),
            Money = (Money)request.Money,
            TransactionId = this.Id,
            TransactionType = type,
            Type = JournalEntryType.Credit,
            Note = request.Note,
            Timestamp = this.Timestamp
        });
        // Exchange Account is debited by the ExchangedMoney
        Apply(new JournalEntry
        {
            AccountId = this.ExchangeAccountId ?? throw new InvalidDataException("ExchangeAccountId cannot be null"),
            Id = JournalEntryId.From(_journalEntries.Count + 1),
            Money = exchangedMoney,
            TransactionId = this.Id,
            TransactionType = type,
            Type = JournalEntryType.Debit,
            Note = request.Note,
            Timestamp = this.Timestamp
        });
        // Cash Account always is credited by the ExchangedMoney
        Apply(new JournalEntry
        {
            AccountId = this.CashAccountId,
            Id = JournalEntryId.From(_journalEntries.Count + 1),
            Money = exchangedMoney,
            TransactionId = this.Id,
            TransactionType = type,
            Type = JournalEntryType.Credit,
            Note = request.Note,
            Timestamp = this.Timestamp
        });
        // Received Discount Account is credited by the Discount
        if (this.Discount is null or <= 0)
        {
            // As in the path without exchange, a zero discount adds no discount line.
            return;
        }
        // The discount account is needed only once a positive discount is set.
        if (this.ReceivedDiscountAccountId is null)
        {
            throw new InvalidDataException("ReceivedDiscountAccountId cannot be null if Discount is set");
        }
        // Lines come in the order payee debit, exchange credit, exchange debit and cash credit,
        // then this discount credit, each taking its id from the count at that moment.
        Apply(new JournalEntry
        {
            AccountId = this.ReceivedDiscountAccountId.Value,
            Id = JournalEntryId.From(_journalEntries.Count + 1),
            Money = new(request.Money.Currency, this.Discount.Value),
            TransactionId = this.Id,
            TransactionType = type,
            Type = JournalEntryType.Credit,
            Note = request.Note,
            Timestamp = this.Timestamp
        });
    }
}
