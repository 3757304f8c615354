/*
 * Records a customer's return of sold goods as balanced journal entries on a Transaction. SetProps
 * copies account ids and money values from an IReturnSaleTransactionRequest onto the entity.
 * IsValid checks the request and reports the first failing rule by name, and Validate turns that
 * result into an exception. AppendJournalEntries rebuilds the entry list: the customer is credited
 * the full amount, which is split into a revenue debit and, when a cost is given, an inventory
 * debit. An optional discount and an optional payment each add a matching debit and credit pair,
 * and each method casts the generic request itself and rejects other request types.
 */
using Morabaa.X.Common.Core.Entities;
using ProjectLegolas.Accounts.Entities;
using ProjectLegolas.Journal.Dtos;
using ProjectLegolas.Monetary;
using System;

namespace ProjectLegolas.Journal.Entities;
public class ReturnSaleTransaction : Transaction, IEntity<TransactionId>
{
    public ReturnSaleTransaction() 
    {}

    /// <summary>
    /// Starts as zero US dollars until SetProps replaces it with the request's amount; the final
    /// total check in IsValid reads this property.
    /// </summary>
    public Money Amount { get; set; } = new Money("USD", 0m);
    /// <summary>
    /// Each ...Id property has a matching Account reference; SetProps fills only the Id side, and
    /// the journal entries are built from the ids.
    /// </summary>
    public AccountId CustomerAccountId { get; set; }
    public Account CustomerAccount { get; set; } = null!;
    public AccountId? CashAccountId { get; set; }
    public Account? CashAccount { get; set; }
    public AccountId RevenueAccountId { get; set; }
    public Account RevenueAccount { get; set; } = null!;
    public AccountId? InventoryAccountId { get; set; }
    public Account? InventoryAccount { get; set; }
    public AccountId? ReceivedDiscountAccountId { get; set; }
    public Account? ReceivedDiscountAccount { get; set; }
    /// <summary>
    /// Null when the request carried no discount, payment or cost; SetProps stores each one through
    /// ToMoney.
    /// </summary>
    public Money? Discount { get; set; } = null!;
    public Money? Paid { get; set; } = null!;
    public Money? Cost { get; set; } = null!;
    /// <summary>
    /// Money values come from the request, but the customer, revenue, inventory and cash account
    /// ids come from this entity, so SetProps must have filled them; only the discount account is
    /// read from the request. Example: Amount 100, Discount 5, Cost 60, Paid 30 gives credit
    /// customer 100, debit customer 5, credit discount 5, debit revenue 40, debit inventory 60,
    /// credit cash 30, debit customer 30, so debits and credits both total 135.
    /// </summary>
    protected override void AppendJournalEntries<TTransaction, TRequest>(TRequest request)
    {
        if(request is not IReturnSaleTransactionRequest returnSaleTransactionRequest)
        {
            throw new ArgumentException("Request must be a ReturnSaleTransactionRequest", nameof(request));
        }

        // Clearing first lets a repeat call rebuild the entries instead of adding to those already
        // held, and restarts the numbering at 1.
        _journalEntries.Clear();

        // Each Id is taken from _journalEntries.Count + 1 when the entry is built, so the
        // numbering depends on the order of the Apply calls below.
        Apply(new JournalEntry()
            {
                AccountId = CustomerAccountId,
                Money = returnSaleTransactionRequest.Amount,
                Type = JournalEntryType.Credit,
                TransactionId = Id,
                TransactionType = nameof(ReturnSaleTransaction),
                Id = JournalEntryId.From(_journalEntries.Count + 1),
                Timestamp = Timestamp,
                Note = request.Note
            });

        if(returnSaleTransactionRequest.Discount is not null)
        {
            Apply(new JournalEntry()
            {
                AccountId = CustomerAccountId,
                Money = returnSaleTransactionRequest.Discount,
                Type = JournalEntryType.Debit,
                TransactionId = Id,
                TransactionType = nameof(ReturnSaleTransaction),
                Id = JournalEntryId.From(_journalEntries.Count + 1),
                Timestamp = Timestamp,
                Note = request.Note
            });

            // A null discount account id throws ArgumentException here, though IsValid already
            // rejects a discount without one.
            Apply(new JournalEntry()
            {
                AccountId = returnSaleTransactionRequest.ReceivedDiscountAccountId ?? 
                    throw new ArgumentException("Discount account must be set", nameof(returnSaleTransactionRequest)),
                Money = returnSaleTransactionRequest.Discount,
                Type = JournalEntryType.Credit,
                TransactionId = Id,
                TransactionType = nameof(ReturnSaleTransaction),
                Id = JournalEntryId.From(_journalEntries.Count + 1),
                Timestamp = Timestamp,
                Note = request.Note
            });
        }

        // The revenue debit is the amount less the cost, with a missing cost counted as zero in
        // the amount's currency, so this entry and the inventory debit together equal the customer
        // credit: Amount 100 and Cost 60 put 40 here and 60 on inventory; with no cost the whole
        // 100 lands here.
        Apply(new JournalEntry()
        {
            AccountId = RevenueAccountId,
            Money = returnSaleTransactionRequest.Amount.ToMoney() - (returnSaleTransactionRequest.Cost ?? new Money(returnSaleTransactionRequest.Amount.Currency, 0m)),
            Type = JournalEntryType.Debit,
            TransactionId = Id,
            TransactionType = nameof(ReturnSaleTransaction),
            Id = JournalEntryId.From(_journalEntries.Count + 1),
            Timestamp = Timestamp,
            Note = request.Note
        });

        if(returnSaleTransactionRequest.Cost is not null)
        {
            Apply(new JournalEntry()
            {
                AccountId = InventoryAccountId ?? throw new ArgumentException("Inventory account must be set", nameof(returnSaleTransactionRequest)),
                Money = returnSaleTransactionRequest.Cost,
                Type = JournalEntryType.Debit,
                TransactionId = Id,
                TransactionType = nameof(ReturnSaleTransaction),
                Id = JournalEntryId.From(_journalEntries.Count + 1),
                Timestamp = Timestamp,
                Note = request.Note
            });
        }

        // Without a payment the return stays owed to the customer as the credit above, and both
        // cash entries are skipped.
        if (returnSaleTransactionRequest.Paid is null)
        {
            return;
        }
        
        // A payment credits cash and debits the customer by the same amount; Paid 30 against
        // Amount 100 leaves the customer a net credit of 70 before any discount.
        Apply(new JournalEntry()
        {
            AccountId = CashAccountId ?? throw new ArgumentException("Cash account must be set", nameof(returnSaleTransactionRequest)),
            Money = returnSaleTransactionRequest.Paid,
            Type = JournalEntryType.Credit,
            TransactionId = Id,
            TransactionType = nameof(ReturnSaleTransaction),
            Id = JournalEntryId.From(_journalEntries.Count + 1),
            Timestamp = Timestamp,
            Note = request.Note
        });

        Apply(new JournalEntry()
        {
            AccountId = CustomerAccountId,
            Money = returnSaleTransactionRequest.Paid,
            Type = JournalEntryType.Debit,
            TransactionId = Id,
            TransactionType = nameof(ReturnSaleTransaction),
            Id = JournalEntryId.From(_journalEntries.Count + 1),
            Timestamp = Timestamp,
            Note = request.Note
        });
    }

    /// <summary>
    /// Checks run in a fixed order and the first failure is returned as a reason code, with (true,
    /// string.Empty) only when all pass. Paid, discount and cost are each optional, but when
    /// present each must be positive and have its account set; the discount and inventory accounts
    /// must also differ from the revenue and customer accounts, and inventory must differ from the
    /// discount account.
    /// </summary>
    protected override (bool IsValid, string Reason) IsValid<TTransaction, TRequest>(TRequest request)
    {
        if (request is not IReturnSaleTransactionRequest returnSaleTransactionRequest)
        {
            return (false, "NotReturnSaleTransactionRequest");
        }

        if (returnSaleTransactionRequest.Amount.Amount <= 0)
        {
            return (false, "NonPositiveAmount");
        }

        if (returnSaleTransactionRequest.Paid is not null)
        {
            if (returnSaleTransactionRequest.Paid.Amount <= 0)
            {
                return (false, "NonPositivePaid");
            }

            // Paid and Discount are each bounded by the amount on their own here; their sum is
            // checked at the end.
            if (returnSaleTransactionRequest.Paid.Amount > returnSaleTransactionRequest.Amount.Amount)
            {
                return (false, "PaidGreaterThanMoney");
            }

            if (returnSaleTransactionRequest.CashAccountId is null)
            {
                return (false, "PaidWithoutCashAccount");
            }
        }

        if (returnSaleTransactionRequest.Discount is not null)
        {
            if (returnSaleTransactionRequest.Discount.Amount <= 0)
            {
                return (false, "NonPositiveDiscount");
            }

            if (returnSaleTransactionRequest.ReceivedDiscountAccountId is null)
            {
                return (false, "DiscountAmountWithoutAccount");
            }

            if (returnSaleTransactionRequest.ReceivedDiscountAccountId == returnSaleTransactionRequest.RevenueAccountId)
            {
                return (false, "DiscountAccountSameAsRevenueAccount");
            }

            if (returnSaleTransactionRequest.ReceivedDiscountAccountId == returnSaleTransactionRequest.CustomerAccountId)
            {
                return (false, "DiscountAccountSameAsCustomerAccount");
            }

            if (returnSaleTransactionRequest.Discount.Amount > returnSaleTransactionRequest.Amount.Amount)
            {
                return (false, "DiscountGreaterThanMoney");
            }
        }

        if (returnSaleTransactionRequest.Cost is not null)
        {
            if (returnSaleTransactionRequest.Cost.Amount <= 0)
            {
                return (false, "NonPositiveCost");
            }

            if (returnSaleTransactionRequest.InventoryAccountId is null)
            {
                return (false, "CostWithoutInventoryAccount");
            }

            if (returnSaleTransactionRequest.InventoryAccountId == returnSaleTransactionRequest.RevenueAccountId)
            {
                return (false, "InventoryAccountSameAsRevenueAccount");
            }

            if (returnSaleTransactionRequest.InventoryAccountId == returnSaleTransactionRequest.CustomerAccountId)
            {
                return (false, "InventoryAccountSameAsCustomerAccount");
            }

            // A cost with no discount still passes, since the inventory id is non-null at this
            // point and a null discount id never equals it.
            if (returnSaleTransactionRequest.InventoryAccountId == returnSaleTransactionRequest.ReceivedDiscountAccountId)
            {
                return (false, "InventoryAccountSameAsDiscountAccount");
            }
        }

        // A missing paid or discount value counts as zero in the request amount's currency.
        var paid = returnSaleTransactionRequest.Paid?.ToMoney() ?? new Money(returnSaleTransactionRequest.Amount.Currency, 0m);
        var discount = returnSaleTransactionRequest.Discount?.ToMoney() ?? new Money(returnSaleTransactionRequest.Amount.Currency, 0m);

        // Compares against the entity's own Amount, which SetProps copies from the request, and
        // only the numeric parts: with Amount 100, Paid 60 plus Discount 50 fails with
        // PaidPlusDiscountGreaterThanMoney.
        if (Amount.Amount < paid.Amount + discount.Amount)
        {
            return (false, "PaidPlusDiscountGreaterThanMoney");
        }

        return (true, string.Empty);
    }

    /// <summary>
    /// Throws a plain Exception whose message is the reason code from IsValid, such as
    /// NonPositiveAmount.
    /// </summary>
    protected override void Validate<TTransaction, TRequest>(TRequest request)
    {
        var (isValid, reason) = IsValid<TTransaction, TRequest>(request);

        if (!isValid)
        {
            throw new Exception(reason);
        }
    }

    /// <summary>
    /// Runs the base SetProps first, then copies the account ids and money values; Amount is
    /// assigned as given, while Discount, Paid and Cost pass through ToMoney and stay null when
    /// absent.
    /// </summary>
    protected override void SetProps<TTransaction, TRequest>(TRequest request)
    {
        base.SetProps<TTransaction, TRequest>(request);

        if(request is not IReturnSaleTransactionRequest returnSaleTransactionRequest)
        {
            throw new ArgumentException("Request must be a ReturnSaleTransactionRequest", nameof(request));
        }

        CustomerAccountId = returnSaleTransactionRequest.CustomerAccountId;
        CashAccountId = returnSaleTransactionRequest.CashAccountId;
        ReceivedDiscountAccountId = returnSaleTransactionRequest.ReceivedDiscountAccountId;
        RevenueAccountId = returnSaleTransactionRequest.RevenueAccountId;

        Amount = returnSaleTransactionRequest.Amount;
        Discount = returnSaleTransactionRequest.Discount?.ToMoney();
        Paid = returnSaleTransactionRequest.Paid?.ToMoney();
        Cost = returnSaleTransactionRequest.Cost?.ToMoney();
        InventoryAccountId = returnSaleTransactionRequest.InventoryAccountId;
    }
}
