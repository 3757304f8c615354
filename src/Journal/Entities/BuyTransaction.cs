/*
 * Records a purchase from a vendor as double-entry journal entries, with an optional discount and
 * an optional payment. SetProps copies the accounts and amounts from an IBuyTransactionRequest
 * onto the entity. IsValid checks the request's amounts and accounts and returns a reason code,
 * and Validate turns a failure into an exception. AppendJournalEntries then reads the stored
 * fields and passes each entry to Apply in debit/credit pairs that share one amount.
 */
using ProjectLegolas.Accounts.Entities;
using ProjectLegolas.Monetary;
using System.ComponentModel.DataAnnotations.Schema;
using ProjectLegolas.Journal.Dtos;

namespace ProjectLegolas.Journal.Entities;

public class BuyTransaction : Transaction
{
    
    /// <summary>
    /// Holds zero USD until SetProps replaces it with the request's amount. This full purchase
    /// value is credited to the vendor and debited to inventory.
    /// </summary>
    public Money Amount { get; set; } = new("USD", decimal.Zero);


    public AccountId VendorAccountId { get; set; }
    public Account VendorAccount { get; set; }


    public AccountId InventoryAccountId { get; set; }
    public Account InventoryAccount { get; set; }

    /// <summary>
    /// The cash and received-discount accounts are optional. They are read only when Paid or
    /// Discount is present, and are then required.
    /// </summary>
    public AccountId? CashAccountId { get; set; }
    public Account? CashAccount { get; set; }

    public AccountId? ReceivedDiscountAccountId { get; set; }
    public Account? ReceivedDiscountAccount { get; set; }
    
    public Money? Discount { get; set; }
    public Money? Paid { get; set; }
    
    /// <summary>
    /// Posts up to three pairs from the stored fields, so SetProps must have run first. Example:
    /// Amount 100, Discount 10 and Paid 90 credit the vendor 100 and debit it 10 and 90. Inventory
    /// is debited 100, the discount account is credited 10 and cash is credited 90.
    /// </summary>
    protected override void AppendJournalEntries<TTransaction, TRequest>(TRequest request)
    {
        Apply(new JournalEntry
        {
            AccountId = VendorAccountId,
            Money = Amount,
            TransactionId = Id,
            TransactionType = nameof(BuyTransaction),
            Type = JournalEntryType.Credit,
            Timestamp = Timestamp,
            Note = request.Note,
        });
        Apply(new JournalEntry
        {
            AccountId = InventoryAccountId,
            Money = Amount,
            TransactionId = Id,
            TransactionType = nameof(BuyTransaction),
            Type = JournalEntryType.Debit,
            Timestamp = Timestamp,
            Note = request.Note
        });

        // A discount lowers what is owed to the vendor and is credited to the received-discount
        // account. The throw covers a discount whose account field was left null.
        if (Discount is not null)
        {
            Apply(new JournalEntry
            {
                AccountId = VendorAccountId,
                Money = Discount,
                TransactionId = Id,
                TransactionType = nameof(BuyTransaction),
                Type = JournalEntryType.Debit,
                Timestamp = Timestamp,
                Note = request.Note
            });

            Apply(new JournalEntry
            {
                AccountId = ReceivedDiscountAccountId ?? throw new ArgumentException("Discount account must be set", nameof(request)),
                Money = Discount,
                TransactionId = Id,
                TransactionType = nameof(BuyTransaction),
                Type = JournalEntryType.Credit,
                Timestamp = Timestamp,
                Note = request.Note
            });
        }

        // A payment settles part of the vendor balance out of the cash account, which must then be
        // set.
        if (Paid is not null)
        {
            Apply(new JournalEntry
            {
                AccountId = VendorAccountId,
                Money = Paid,
                TransactionId = Id,
                TransactionType = nameof(BuyTransaction),
                Type = JournalEntryType.Debit,
                Timestamp = Timestamp,
                Note = request.Note
            });
            
            Apply(new JournalEntry
            {
                AccountId = CashAccountId ?? throw new ArgumentException("Cash account must be set", nameof(request)),
                Money = Paid,
                TransactionId = Id,
                TransactionType = nameof(BuyTransaction),
                Type = JournalEntryType.Credit,
                Timestamp = Timestamp,
                Note = request.Note
            });
        }
    }

    protected override void Validate<TTransaction, TRequest>(TRequest request)
    {
        var (isValid, reason) = IsValid<TTransaction, TRequest>(request);
        // Throws a plain Exception whose message is the reason code from IsValid, such as
        // NonPositiveAmount.
        if (!isValid) throw new Exception(reason);
    }

    /// <summary>
    /// Returns the first failing rule as a short code, or true with an empty string when every
    /// check passes.
    /// </summary>
    protected override (bool IsValid, string Reason) IsValid<TTransaction, TRequest>(TRequest request)
    {
        if (request is not IBuyTransactionRequest buyTransactionRequest)
            return (false, "NotBuyTransactionRequest");

        if (buyTransactionRequest.Amount.Amount <= decimal.Zero)
            return (false, "NonPositiveAmount");
        if (buyTransactionRequest.Paid is not null)
        {
            if (buyTransactionRequest.Paid.Amount <= decimal.Zero)
                return (false, "NonPositivePaid");
            
            if (buyTransactionRequest.Paid.Amount > buyTransactionRequest.Amount.Amount)
                return (false, "PaidGreaterThanMoney");
            
            if (buyTransactionRequest.CashAccountId is null)
                return (false, "PaidWithoutCashAccount");
        }

        if (buyTransactionRequest.Discount is not null)
        {
            if (buyTransactionRequest.Discount.Amount <= decimal.Zero)
                return (false, "NonPositiveDiscount");

            if (buyTransactionRequest.ReceivedDiscountAccountId is null)
                return (false, "DiscountAmountWithoutAccount");
            // The discount account must differ from both the inventory and vendor accounts. If it
            // were the vendor account, the debit and credit of the discount pair would land on one
            // account and cancel.
            if (buyTransactionRequest.ReceivedDiscountAccountId == buyTransactionRequest.InventoryAccountId)
                return (false, "DiscountAccountSameAsInventoryAccount");
            if (buyTransactionRequest.ReceivedDiscountAccountId == buyTransactionRequest.VendorAccountId)
                return (false, "DiscountAccountSameAsVendorAccount");
            
            if (buyTransactionRequest.Discount.Amount > buyTransactionRequest.Amount.Amount)
                return (false, "DiscountGreaterThanMoney");
        }

        

        // A missing payment or discount counts as zero in the request's currency, so the sum below
        // works with either, both or neither present.
        var paid = buyTransactionRequest.Paid?.ToMoney() ?? new Monetary.Money(buyTransactionRequest.Amount.Currency, decimal.Zero);
        var discount = buyTransactionRequest.Discount?.ToMoney() ?? new Monetary.Money(buyTransactionRequest.Amount.Currency, decimal.Zero);

        // Compares against the stored Amount set by SetProps and adds amounts without comparing
        // currencies. Example: Amount 100 with Paid 70 and Discount 40 gives 110 and is rejected,
        // while Paid 70 and Discount 30 gives exactly 100 and passes.
        if (Amount.Amount < paid.Amount + discount.Amount)
            return (false, "PaidPlusDiscountGreaterThanMoney");

        return (true, string.Empty);
    }

    protected override void SetProps<TTransaction, TRequest>(TRequest request)
    {
        // Base properties are set before the request is checked for the buy-specific interface.
        base.SetProps<TTransaction, TRequest>(request);
        
        if (request is not IBuyTransactionRequest buyTransactionRequest)
            throw new ArgumentException("Request must be a BuyTransactionRequest", nameof(request));

        VendorAccountId = buyTransactionRequest.VendorAccountId;
        
        CashAccountId = buyTransactionRequest.CashAccountId;

        ReceivedDiscountAccountId = buyTransactionRequest.ReceivedDiscountAccountId;
        InventoryAccountId = buyTransactionRequest.InventoryAccountId;
        Amount = buyTransactionRequest.Amount.ToMoney();
        Discount = buyTransactionRequest.Discount?.ToMoney();
        Paid = buyTransactionRequest.Paid?.ToMoney();
    }
}
