/*
 * Records goods returned by a customer as journal entries. The customer is debited the returned
 * amount and the revenue and inventory accounts are credited, while an optional discount and an
 * optional cash payment are booked against the customer. SetProps copies the request's accounts
 * and amounts onto the entity after the base fields. IsValid checks the amounts, the required
 * accounts and that the accounts are distinct, and Validate throws a plain Exception carrying the
 * first failure's reason code. AppendJournalEntries clears earlier entries and applies new ones in
 * a fixed order, skipping the discount, inventory and payment entries when those amounts are null.
 */
using System;
using Morabaa.X.Common.Core.Entities;
using ProjectLegolas.Accounts.Entities;
using ProjectLegolas.Journal.Dtos;
using ProjectLegolas.Monetary;

namespace ProjectLegolas.Journal.Entities;

public class ReturnBuyTransaction : Transaction
{
    public AccountId CustomerAccountId { get; set; }

    public Account CustomerAccount { get; set; }

    /// <summary>
    /// Optional; IsValid requires it only when Paid is set.
    /// </summary>
    public AccountId? CashAccountId { get; set; }

    public Account CashAccount { get; set; }

    public AccountId RevenueAccountId { get; set; }

    public Account RevenueAccount { get; set; }

    /// <summary>
    /// Optional; IsValid requires it only when Cost is set, and it must then differ from the
    /// revenue, customer and discount accounts.
    /// </summary>
    public AccountId? InventoryAccountId { get; set; }

    public Account InventoryAccount { get; set; }

    public AccountId? GivenDiscountAccountId { get; set; }

    public Account GivenDiscountAccount { get; set; }

    /// <summary>
    /// Starts as zero USD so the property is non-null before SetProps copies the request amount.
    /// </summary>
    public Monetary.Money Amount { get; set; } = new("USD", 0);

    /// <summary>
    /// Discount, Paid and Cost stay null when the request omits them; null, not zero, is what skips
    /// their entries.
    /// </summary>
    public Monetary.Money Discount { get; set; }

    public Monetary.Money Paid { get; set; }

    public Monetary.Money Cost { get; set; }

    protected override void AppendJournalEntries<TTransaction, TRequest>(TRequest request)
    {
        // Amounts are read from the request. The customer, revenue, inventory and cash account ids
        // come from the entity's copies set by SetProps, while the discount account is read from
        // the request.
        if (request is not IReturnBuyTransactionRequest returnBuyTransactionRequest)
        {
            throw new ArgumentException("Request must be a ReturnBuyTransactionRequest", nameof(request));
        }

        // Clearing lets a repeated call rebuild the entries rather than append duplicates, and
        // restarts the Id count at 1.
        _journalEntries.Clear();

        // The whole set balances. Example: Amount 100, Discount 10, Cost 60 and Paid 50 give debit
        // customer 100, credit customer 10, debit discount 10, credit revenue 40, credit inventory
        // 60, debit cash 50 and credit customer 50, with Ids 1 to 7. Debits and credits each total
        // 160.
        Apply(new JournalEntry
        {
            AccountId = CustomerAccountId,
            Money = returnBuyTransactionRequest.Amount,
            Type = JournalEntryType.Debit,
            TransactionId = Id,
            TransactionType = nameof(ReturnBuyTransaction),
            Id = JournalEntryId.From(_journalEntries.Count + 1),
            Timestamp = Timestamp,
            Note = request.Note
        });

        // The discount is credited back to the customer and debited to the given-discount account,
        // so the two entries offset each other.
        if (returnBuyTransactionRequest.Discount is not null)
        {
            Apply(new JournalEntry
            {
                AccountId = CustomerAccountId,
                Money = returnBuyTransactionRequest.Discount,
                Type = JournalEntryType.Credit,
                TransactionId = Id,
                TransactionType = nameof(ReturnBuyTransaction),
                Id = JournalEntryId.From(_journalEntries.Count + 1),
                Timestamp = Timestamp,
                Note = request.Note
            });

            Apply(new JournalEntry
            {
                AccountId = returnBuyTransactionRequest.GivenDiscountAccountId ??
                            throw new ArgumentException("Discount account must be set",
                                nameof(returnBuyTransactionRequest)),
                Money = returnBuyTransactionRequest.Discount,
                Type = JournalEntryType.Debit,
                TransactionId = Id,
                TransactionType = nameof(ReturnBuyTransaction),
                Id = JournalEntryId.From(_journalEntries.Count + 1),
                Timestamp = Timestamp,
                Note = request.Note
            });
        }

        // Revenue takes Amount minus Cost, with Cost counted as zero in Amount's currency when
        // null, and inventory takes Cost, so together they credit exactly Amount. Example: Amount
        // 100 with Cost 60 gives revenue 40 and inventory 60; without Cost, revenue gets the full
        // 100.
        Apply(new JournalEntry
        {
            AccountId = RevenueAccountId,
            Money = returnBuyTransactionRequest.Amount.ToMoney() -
                  (returnBuyTransactionRequest.Cost ??
                   new Monetary.Money(returnBuyTransactionRequest.Amount.Currency, 0)),
            Type = JournalEntryType.Credit,
            TransactionId = Id,
            TransactionType = nameof(ReturnBuyTransaction),
            Id = JournalEntryId.From(_journalEntries.Count + 1),
            Timestamp = Timestamp,
            Note = request.Note
        });

        if (returnBuyTransactionRequest.Cost is not null)
        {
            // Uses the entity's InventoryAccountId and throws if it is missing.
            Apply(new JournalEntry
            {
                AccountId = InventoryAccountId ??
                            throw new ArgumentException("Inventory account must be set",
                                nameof(returnBuyTransactionRequest)),
                Money = returnBuyTransactionRequest.Cost,
                Type = JournalEntryType.Credit,
                TransactionId = Id,
                TransactionType = nameof(ReturnBuyTransaction),
                Id = JournalEntryId.From(_journalEntries.Count + 1),
                Timestamp = Timestamp,
                Note = request.Note
            });
        }

        // Without a payment, no cash entries are written and the customer keeps the net balance.
        if (returnBuyTransactionRequest.Paid is null)
        {
            return;
        }

        // The debit to cash and the credit to the customer carry the same Paid amount, so they
        // balance each other.
        Apply(new JournalEntry
        {
            AccountId = CashAccountId ?? throw new ArgumentException("Cash account must be set",
                nameof(returnBuyTransactionRequest)),
            Money = returnBuyTransactionRequest.Paid,
            Type = JournalEntryType.Debit,
            TransactionId = Id,
            TransactionType = nameof(ReturnBuyTransaction),
            Id = JournalEntryId.From(_journalEntries.Count + 1),
            Timestamp = Timestamp,
            Note = request.Note
        });

        Apply(new JournalEntry
        {
            AccountId = CustomerAccountId,
            Money = returnBuyTransactionRequest.Paid,
            Type = JournalEntryType.Credit,
            TransactionId = Id,
            TransactionType = nameof(ReturnBuyTransaction),
            Id = JournalEntryId.From(_journalEntries.Count + 1),
            Timestamp = Timestamp,
            Note = request.Note
        });
    }

    protected override (bool IsValid, string Reason) IsValid<TTransaction, TRequest>(TRequest request)
    {
        if (request is not IReturnBuyTransactionRequest returnBuyTransactionRequest)
        {
            return (false, "NotReturnBuyTransactionRequest");
        }

        // Rules are checked in order and only the first failure's reason code is returned; Amount
        // must be strictly positive.
        if (returnBuyTransactionRequest.Amount.Amount <= 0m)
        {
            return (false, "NonPositiveAmount");
        }

        // Paid must be positive and no larger than Amount, and it needs a cash account to be
        // booked against.
        if (returnBuyTransactionRequest.Paid is not null)
        {
            if (returnBuyTransactionRequest.Paid.Amount <= 0m)
            {
                return (false, "NonPositivePaid");
            }

            if (returnBuyTransactionRequest.Paid.Amount > returnBuyTransactionRequest.Amount.Amount)
            {
                return (false, "PaidGreaterThanMoney");
            }

            if (returnBuyTransactionRequest.CashAccountId is null)
            {
                return (false, "PaidWithoutCashAccount");
            }
        }

        // Discount must be positive and no larger than Amount, and it needs its own account,
        // distinct from the revenue and customer accounts.
        if (returnBuyTransactionRequest.Discount is not null)
        {
            if (returnBuyTransactionRequest.Discount.Amount <= 0m)
            {
                return (false, "NonPositiveDiscount");
            }

            if (returnBuyTransactionRequest.GivenDiscountAccountId is null)
            {
                return (false, "DiscountAmountWithoutAccount");
            }

            if (returnBuyTransactionRequest.GivenDiscountAccountId == returnBuyTransactionRequest.RevenueAccountId)
            {
                return (false, "DiscountAccountSameAsRevenueAccount");
            }

            if (returnBuyTransactionRequest.GivenDiscountAccountId == returnBuyTransactionRequest.CustomerAccountId)
            {
                return (false, "DiscountAccountSameAsCustomerAccount");
            }

            if (returnBuyTransactionRequest.Discount.Amount > returnBuyTransactionRequest.Amount.Amount)
            {
                return (false, "DiscountGreaterThanMoney");
            }
        }

        // Cost must be positive and needs an inventory account distinct from the revenue, customer
        // and discount accounts. Since a null inventory account was rejected just above, the last
        // comparison matches only when both accounts hold the same id.
        if (returnBuyTransactionRequest.Cost is not null)
        {
            if (returnBuyTransactionRequest.Cost.Amount <= 0m)
            {
                return (false, "NonPositiveCost");
            }

            if (returnBuyTransactionRequest.InventoryAccountId is null)
            {
                return (false, "CostWithoutInventoryAccount");
            }

            if (returnBuyTransactionRequest.InventoryAccountId == returnBuyTransactionRequest.RevenueAccountId)
            {
                return (false, "InventoryAccountSameAsRevenueAccount");
            }

            if (returnBuyTransactionRequest.InventoryAccountId == returnBuyTransactionRequest.CustomerAccountId)
            {
                return (false, "InventoryAccountSameAsCustomerAccount");
            }

            if (returnBuyTransactionRequest.InventoryAccountId == returnBuyTransactionRequest.GivenDiscountAccountId)
            {
                return (false, "InventoryAccountSameAsDiscountAccount");
            }
        }

        // A missing Paid or Discount counts as zero in Amount's currency so the sum can be
        // compared. Example: Amount 100 with Paid 60 and Discount 40 passes, since 100 is not
        // below 100, but Paid 70 with Discount 40 fails because 110 exceeds 100.
        var paid = returnBuyTransactionRequest.Paid?.ToMoney() ??
                   new Monetary.Money(returnBuyTransactionRequest.Amount.Currency, 0);

        var discount = returnBuyTransactionRequest.Discount?.ToMoney() ??
                       new Monetary.Money(returnBuyTransactionRequest.Amount.Currency, 0);

        // This check reads the entity's Amount, which SetProps copies from the request, rather
        // than the request's own Amount.
        if (Amount.Amount < paid.Amount + discount.Amount)
        {
            return (false, "PaidPlusDiscountGreaterThanMoney");
        }

        return (true, string.Empty);
    }

    protected override void Validate<TTransaction, TRequest>(TRequest request)
    {
        var (isValid, errorMessage) = IsValid<TTransaction, TRequest>(request);
        if (!isValid)
        {
            // Unlike ReceiptTransaction, a failure surfaces as a base Exception with the reason
            // code as its message.
            throw new Exception(errorMessage);
        }
    }

    protected override void SetProps<TTransaction, TRequest>(TRequest request)
    {
        // Base fields are set first, then the return-specific ones.
        base.SetProps<TTransaction, TRequest>(request);

        if (request is not IReturnBuyTransactionRequest returnBuyTransactionRequest)
        {
            throw new ArgumentException("Request must be a ReturnBuyTransactionRequest", nameof(request));
        }

        CustomerAccountId = returnBuyTransactionRequest.CustomerAccountId;
        CashAccountId = returnBuyTransactionRequest.CashAccountId;
        GivenDiscountAccountId = returnBuyTransactionRequest.GivenDiscountAccountId;
        RevenueAccountId = returnBuyTransactionRequest.RevenueAccountId;
        Amount = returnBuyTransactionRequest.Amount;
        // The null-conditional conversion keeps an absent Discount, Paid or Cost null.
        Discount = returnBuyTransactionRequest.Discount?.ToMoney();
        Paid = returnBuyTransactionRequest.Paid?.ToMoney();
        Cost = returnBuyTransactionRequest.Cost?.ToMoney();
        InventoryAccountId = returnBuyTransactionRequest.InventoryAccountId;
    }
}
