/*
 * Records a sale on account as balanced journal entries on a Transaction. SetProps copies ids and
 * amounts from an ISaleTransactionRequest, IsValid reports the first broken rule as a reason code,
 * Validate throws it, and AppendJournalEntries rebuilds the entry list from scratch. Every entry
 * comes in a debit and credit pair of equal size. The sale amount moves between customer and
 * revenue, followed by optional pairs for a discount, for the cost between inventory and the COGS
 * account, and for a payment between cash and customer; each method casts the generic request
 * itself and rejects other request types.
 */
using System;
using Morabaa.X.Common.Core.Entities;
using ProjectLegolas.Accounts.Entities;
using ProjectLegolas.Journal.Dtos;
using ProjectLegolas.Monetary;

namespace ProjectLegolas.Journal.Entities;
public class SaleTransaction : Transaction, IEntity<TransactionId>
{
	public SaleTransaction() 
    {}

    /// <summary>
    /// Starts as zero US dollars and is replaced by SetProps; the final check in IsValid reads this
    /// property rather than the request.
    /// </summary>
    public Money Amount { get; set; } = new Money("USD", 0m);
    public AccountId CustomerAccountId { get; set; }
    public Account CustomerAccount { get; set; } = null!;
    public AccountId? CashAccountId { get; set; }
    public Account? CashAccount { get; set; }
    public AccountId? GivenDiscountAccountId { get; set; }
    public Account? GivenDiscountAccount { get; set; }
    public AccountId RevenueAccountId { get; set; }
    public Account RevenueAccount { get; set; } = null!;
    public AccountId? InventoryAccountId { get; set; }
    public Account? InventoryAccount { get; set; }
    /// <summary>
    /// Needed only when a cost is given; IsValid does not check it, so a missing id surfaces as an
    /// ArgumentException in AppendJournalEntries.
    /// </summary>
    public AccountId? COGSAccountId { get; set; }
    public Account? COGSAccount { get; set; } = null!;
    public Money? Discount { get; set; } = null!;
    public Money? Paid { get; set; } = null!;
    public Money? Cost { get; set; } = null!;

    /// <summary>
    /// Money values come from the request, while the customer, revenue, inventory, COGS and cash
    /// ids come from this entity, so SetProps must run first; only the discount account id is read
    /// from the request. Example: Amount 100, Discount 10, Cost 70, Paid 40 gives debit customer
    /// 100, credit revenue 100, credit customer 10, debit discount 10, credit inventory 70, debit
    /// COGS 70, debit cash 40, credit customer 40, leaving the customer a net debit of 50.
    /// </summary>
    protected override void AppendJournalEntries<TTransaction, TRequest>(TRequest request)
    {
        if(request is not ISaleTransactionRequest saleTransactionRequest)
        {
            throw new ArgumentException("Request must be a SaleTransactionRequest", nameof(request));
        }
        
        // Clearing makes a repeat call replace the entries rather than add to them, and restarts
        // the Count-based Ids at 1.
        _journalEntries.Clear();

        // Ids are taken from _journalEntries.Count + 1 as each entry is built, so they depend on
        // the order of these Apply calls.
        Apply(new JournalEntry()
        {
            AccountId = CustomerAccountId,
            Money = saleTransactionRequest.Amount,
            Type = JournalEntryType.Debit,
            TransactionId = Id,
            TransactionType = nameof(SaleTransaction),
            Id = JournalEntryId.From(_journalEntries.Count + 1),
            Timestamp = Timestamp,
            Note = request.Note
        });

        // Revenue is credited the full amount; the cost does not reduce it here but is booked as
        // its own pair below.
        Apply(new JournalEntry()
        {
            AccountId = RevenueAccountId,
            Money = saleTransactionRequest.Amount,
            Type = JournalEntryType.Credit,
            TransactionId = Id,
            TransactionType = nameof(SaleTransaction),
            Id = JournalEntryId.From(_journalEntries.Count + 1),
            Timestamp = Timestamp,
            Note = request.Note
        });

        if(saleTransactionRequest.Discount is not null)
        {
            Apply(new JournalEntry()
            {
                AccountId = CustomerAccountId,
                Money = saleTransactionRequest.Discount,
                Type = JournalEntryType.Credit,
                TransactionId = Id,
                TransactionType = nameof(SaleTransaction),
                Id = JournalEntryId.From(_journalEntries.Count + 1),
                Timestamp = Timestamp,
                Note = request.Note
            });

            // A null discount account id throws ArgumentException here, though IsValid rejects a
            // discount without this account first.
            Apply(new JournalEntry()
            {
                AccountId = saleTransactionRequest.GivenDiscountAccountId ?? 
                    throw new ArgumentException("Discount account must be set", nameof(saleTransactionRequest)),
                Money = saleTransactionRequest.Discount,
                Type = JournalEntryType.Debit,
                TransactionId = Id,
                TransactionType = nameof(SaleTransaction),
                Id = JournalEntryId.From(_journalEntries.Count + 1),
                Timestamp = Timestamp,
                Note = request.Note
            });
        }

        // The cost moves value out of inventory into COGS and leaves the customer and revenue
        // untouched; a missing id for either account throws ArgumentException.
        if(saleTransactionRequest.Cost is not null)
        {
            Apply(new JournalEntry()
            {
                AccountId = InventoryAccountId ?? throw new ArgumentException("Inventory account must be set", nameof(saleTransactionRequest)),
                Money = saleTransactionRequest.Cost,
                Type = JournalEntryType.Credit,
                TransactionId = Id,
                TransactionType = nameof(SaleTransaction),
                Id = JournalEntryId.From(_journalEntries.Count + 1),
                Timestamp = Timestamp,
                Note = request.Note
            });

            Apply(new JournalEntry()
            {
                AccountId = COGSAccountId ?? throw new ArgumentException("COGS account must be set", nameof(saleTransactionRequest)),
                Money = saleTransactionRequest.Cost,
                Type = JournalEntryType.Debit,
                TransactionId = Id,
                TransactionType = nameof(SaleTransaction),
                Id = JournalEntryId.From(_journalEntries.Count + 1),
                Timestamp = Timestamp,
                Note = request.Note
            });
        }

        // A payment debits cash and credits the customer by the same amount; with no payment the
        // customer keeps the full debit less any discount.
        if(saleTransactionRequest.Paid is not null)
        {
            Apply(new JournalEntry()
            {
                AccountId = CashAccountId ?? throw new ArgumentException("Cash account must be set", nameof(saleTransactionRequest)),
                Money = saleTransactionRequest.Paid,
                Type = JournalEntryType.Debit,
                TransactionId = Id,
                TransactionType = nameof(SaleTransaction),
                Id = JournalEntryId.From(_journalEntries.Count + 1),
                Timestamp = Timestamp,
                Note = request.Note
            });

            Apply(new JournalEntry()
            {
                AccountId = CustomerAccountId,
                Money = saleTransactionRequest.Paid,
                Type = JournalEntryType.Credit,
                TransactionId = Id,
                TransactionType = nameof(SaleTransaction),
                Id = JournalEntryId.From(_journalEntries.Count + 1),
                Timestamp = Timestamp,
                Note = request.Note
            });
        }
    }

    /// <summary>
    /// Throws a plain Exception carrying the reason code from IsValid when the request breaks any
    /// rule.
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
    /// Returns the first failing rule in the order written; for example, a zero amount reports
    /// NonPositiveAmount before any paid, discount or cost problem is looked at. Only (true,
    /// string.Empty) means the request passed.
    /// </summary>
    protected override (bool IsValid, string Reason) IsValid<TTransaction, TRequest>(TRequest request)
    {
        if (request is not ISaleTransactionRequest saleTransactionRequest)
        {
            return (false, "NotSaleTransactionRequest");
        }

        if (saleTransactionRequest.Amount.Amount <= 0)
        {
            return (false, "NonPositiveAmount");
        }

        if (saleTransactionRequest.Paid is not null)
        {
            if (saleTransactionRequest.Paid.Amount <= 0)
            {
                return (false, "NonPositivePaid");
            }

            // Paid and Discount are each bounded by the amount separately; Paid 80 and Discount 30
            // on 100 both pass here and are caught only by the combined check at the end.
            if (saleTransactionRequest.Paid.Amount > saleTransactionRequest.Amount.Amount)
            {
                return (false, "PaidGreaterThanMoney");
            }

            if (saleTransactionRequest.CashAccountId is null)
            {
                return (false, "PaidWithoutCashAccount");
            }
        }

        if (saleTransactionRequest.Discount is not null)
        {
            if (saleTransactionRequest.Discount.Amount <= 0)
            {
                return (false, "NonPositiveDiscount");
            }

            if (saleTransactionRequest.GivenDiscountAccountId is null)
            {
                return (false, "DiscountAmountWithoutAccount");
            }

            if (saleTransactionRequest.GivenDiscountAccountId == saleTransactionRequest.RevenueAccountId)
            {
                return (false, "DiscountAccountSameAsRevenueAccount");
            }

            if (saleTransactionRequest.GivenDiscountAccountId == saleTransactionRequest.CustomerAccountId)
            {
                return (false, "DiscountAccountSameAsCustomerAccount");
            }

            if (saleTransactionRequest.Discount.Amount > saleTransactionRequest.Amount.Amount)
            {
                return (false, "DiscountGreaterThanMoney");
            }
        }

        if (saleTransactionRequest.Cost is not null)
        {
            if (saleTransactionRequest.Cost.Amount <= 0)
            {
                return (false, "NonPositiveCost");
            }

            if (saleTransactionRequest.InventoryAccountId is null)
            {
                return (false, "CostWithoutInventoryAccount");
            }

            if (saleTransactionRequest.InventoryAccountId == saleTransactionRequest.RevenueAccountId)
            {
                return (false, "InventoryAccountSameAsRevenueAccount");
            }

            if (saleTransactionRequest.InventoryAccountId == saleTransactionRequest.CustomerAccountId)
            {
                return (false, "InventoryAccountSameAsCustomerAccount");
            }

            // With no discount the discount id is null and never equals the non-null inventory id,
            // so a cost without a discount passes.
            if (saleTransactionRequest.InventoryAccountId == saleTransactionRequest.GivenDiscountAccountId)
            {
                return (false, "InventoryAccountSameAsDiscountAccount");
            }
        }

        // Absent values count as zero in the request amount's currency; only the numeric Amount
        // parts are summed below.
        var paid = saleTransactionRequest.Paid?.ToMoney() ?? new Money(saleTransactionRequest.Amount.Currency, 0m);
        var discount = saleTransactionRequest.Discount?.ToMoney() ?? new Money(saleTransactionRequest.Amount.Currency, 0m);

        // Compares with the entity's Amount as set by SetProps, not the request's amount; Paid 80
        // plus Discount 30 against 100 fails with PaidPlusDiscountGreaterThanMoney.
        if (Amount.Amount < paid.Amount + discount.Amount)
        {
            return (false, "PaidPlusDiscountGreaterThanMoney");
        }

        return (true, string.Empty);
    }
    
    /// <summary>
    /// Calls the base SetProps first, then copies every account id, including COGSAccountId;
    /// Discount, Paid and Cost go through ToMoney and stay null when absent.
    /// </summary>
    protected override void SetProps<TTransaction, TRequest>(TRequest request)
    {
        base.SetProps<TTransaction, TRequest>(request);

        if(request is not ISaleTransactionRequest saleTransactionRequest)
        {
            throw new ArgumentException("Request must be a SaleTransactionRequest", nameof(request));
        }

        CustomerAccountId = saleTransactionRequest.CustomerAccountId;
        CashAccountId = saleTransactionRequest.CashAccountId;
        GivenDiscountAccountId = saleTransactionRequest.GivenDiscountAccountId;
        RevenueAccountId = saleTransactionRequest.RevenueAccountId;

        Amount = saleTransactionRequest.Amount;
        Discount = saleTransactionRequest.Discount?.ToMoney();
        Paid = saleTransactionRequest.Paid?.ToMoney();
        Cost = saleTransactionRequest.Cost?.ToMoney();
        InventoryAccountId = saleTransactionRequest.InventoryAccountId;
        COGSAccountId = saleTransactionRequest.COGSAccountId;
    }
}
