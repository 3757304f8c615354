/*
 * Builds each transaction type from its request without any storage and checks either the exact
 * journal lines it produces or the message of the exception its rules throw. Make also asserts
 * that the built transaction reports itself valid, Reason captures the message thrown while
 * building, and Lines flattens entries into account, side, amount and currency tuples in their
 * written order. No chart is involved, so only amounts, sides and which account ids match matter
 * here.
 */
using ProjectLegolas.Accounts.Entities;
using ProjectLegolas.Journal.Dtos;
using ProjectLegolas.Journal.Entities;
using ProjectLegolas.Monetary;

namespace ProjectLegolas.Tests;

public class TransactionTests
{
    private const JournalEntryType D = JournalEntryType.Debit;
    private const JournalEntryType C = JournalEntryType.Credit;
    private static readonly Guid Business = Guid.NewGuid();
    /// <summary>
    /// Fresh ids created once and shared by every test; Buy passes Customer as the vendor.
    /// </summary>
    private static readonly AccountId Customer = AccountId.New(), Revenue = AccountId.New(), Discount = AccountId.New(),
        Cash = AccountId.New(), Inventory = AccountId.New(), Cogs = AccountId.New(), Exchange = AccountId.New();

    /// <summary>
    /// A test fails here if building throws or if the built transaction reports itself invalid.
    /// </summary>
    private static TTransaction Make<TRequest, TTransaction>(TRequest request)
        where TRequest : IBaseTransactionRequest<TTransaction>
        where TTransaction : BaseTransaction, new()
    {
        var transaction = BaseTransaction.From<TRequest, TTransaction>(request);
        Assert.True(transaction.IsValid());
        return transaction;
    }

    /// <summary>
    /// Returns the message of whatever exception From throws; the rule tests compare it against a
    /// code or a sentence.
    /// </summary>
    private static string Reason<TRequest, TTransaction>(TRequest request)
        where TRequest : IBaseTransactionRequest<TTransaction>
        where TTransaction : BaseTransaction, new()
        => Assert.ThrowsAny<Exception>(() => BaseTransaction.From<TRequest, TTransaction>(request)).Message;

    /// <summary>
    /// Order matters: the expected arrays list entries in the order the transaction writes them.
    /// </summary>
    private static (AccountId, JournalEntryType, decimal, string)[] Lines(BaseTransaction transaction)
        => transaction.JournalEntries.Select(x => (x.AccountId, x.Type, x.Money.Amount.Value, x.Money.Currency.Value)).ToArray();

    private static MoneyDto Usd(decimal amount) => new("USD", amount);

    /// <summary>
    /// Starts from a valid 100 USD sale with only customer and revenue set and lets each case
    /// change it.
    /// </summary>
    private static SaleTransactionRequest Sale(Action<SaleTransactionRequest> change)
    {
        var request = new SaleTransactionRequest
        {
            BusinessId = Business, CustomerAccountId = Customer, RevenueAccountId = Revenue, Amount = Usd(100m)
        };
        change(request);
        return request;
    }

    [Fact]
    public void Sale_WithDiscountCostAndPaid_WritesBalancedEntries()
    {
        var sale = Make<SaleTransactionRequest, SaleTransaction>(Sale(x =>
        {
            (x.Discount, x.GivenDiscountAccountId) = (Usd(10m), Discount);
            (x.Cost, x.InventoryAccountId, x.COGSAccountId) = (Usd(60m), Inventory, Cogs);
            (x.Paid, x.CashAccountId) = (Usd(50m), Cash);
        }));

        // Each part writes its own pair: 100 for the sale, 10 discount off the customer, 60 cost
        // from inventory to COGS, and 50 paid into cash off the customer, so customer ends at 100
        // - 10 - 50 = 40 debit.
        Assert.Equal(new[]
        {
            (Customer, D, 100m, "USD"), (Revenue, C, 100m, "USD"), (Customer, C, 10m, "USD"), (Discount, D, 10m, "USD"),
            (Inventory, C, 60m, "USD"), (Cogs, D, 60m, "USD"), (Cash, D, 50m, "USD"), (Customer, C, 50m, "USD")
        }, Lines(sale));
    }

    [Fact]
    public void Sale_Rules()
    {
        // A zero amount counts as non-positive.
        Assert.Equal("NonPositiveAmount", Reason<SaleTransactionRequest, SaleTransaction>(Sale(x => x.Amount = Usd(0m))));
        // Paid 101 is more than the 100 amount.
        Assert.Equal("PaidGreaterThanMoney", Reason<SaleTransactionRequest, SaleTransaction>(Sale(x => (x.Paid, x.CashAccountId) = (Usd(101m), Cash))));
        // Paid 60 plus discount 50 makes 110, over 100, though each alone fits.
        Assert.Equal("PaidPlusDiscountGreaterThanMoney", Reason<SaleTransactionRequest, SaleTransaction>(Sale(x =>
            (x.Paid, x.CashAccountId, x.Discount, x.GivenDiscountAccountId) = (Usd(60m), Cash, Usd(50m), Discount))));
        // A discount amount needs its discount account.
        Assert.Equal("DiscountAmountWithoutAccount", Reason<SaleTransactionRequest, SaleTransaction>(Sale(x => x.Discount = Usd(5m))));
        // The given discount account can't be the revenue account.
        Assert.Equal("DiscountAccountSameAsRevenueAccount", Reason<SaleTransactionRequest, SaleTransaction>(Sale(x =>
            (x.Discount, x.GivenDiscountAccountId) = (Usd(5m), Revenue))));
    }

    private static ReturnSaleTransactionRequest ReturnSale(Action<ReturnSaleTransactionRequest> change)
    {
        var request = new ReturnSaleTransactionRequest
        {
            BusinessId = Business, CustomerAccountId = Customer, RevenueAccountId = Revenue, Amount = Usd(100m)
        };
        change(request);
        return request;
    }

    [Fact]
    public void ReturnSale_WithDiscountCostAndPaid_WritesBalancedEntries()
    {
        var returnSale = Make<ReturnSaleTransactionRequest, ReturnSaleTransaction>(ReturnSale(x =>
        {
            (x.Discount, x.ReceivedDiscountAccountId) = (Usd(5m), Discount);
            (x.Cost, x.InventoryAccountId) = (Usd(60m), Inventory);
            (x.Paid, x.CashAccountId) = (Usd(50m), Cash);
        }));

        // Revenue is debited amount minus cost, 100 - 60 = 40, with no COGS line; debits 5 + 40 +
        // 60 + 50 = 155 match credits 100 + 5 + 50 = 155.
        Assert.Equal(new[]
        {
            (Customer, C, 100m, "USD"), (Customer, D, 5m, "USD"), (Discount, C, 5m, "USD"), (Revenue, D, 40m, "USD"),
            (Inventory, D, 60m, "USD"), (Cash, C, 50m, "USD"), (Customer, D, 50m, "USD")
        }, Lines(returnSale));
    }

    [Fact]
    public void ReturnSale_Rules()
    {
        // A discount of 101 is more than the 100 amount.
        Assert.Equal("DiscountGreaterThanMoney", Reason<ReturnSaleTransactionRequest, ReturnSaleTransaction>(ReturnSale(x =>
            (x.Discount, x.ReceivedDiscountAccountId) = (Usd(101m), Discount))));
        // The inventory account can't be the customer account.
        Assert.Equal("InventoryAccountSameAsCustomerAccount", Reason<ReturnSaleTransactionRequest, ReturnSaleTransaction>(ReturnSale(x =>
            (x.Cost, x.InventoryAccountId) = (Usd(5m), Customer))));
        // A paid amount needs a cash account.
        Assert.Equal("PaidWithoutCashAccount", Reason<ReturnSaleTransactionRequest, ReturnSaleTransaction>(ReturnSale(x => x.Paid = Usd(5m))));
    }

    private static BuyTransactionRequest Buy(Action<BuyTransactionRequest> change)
    {
        var request = new BuyTransactionRequest
        {
            BusinessId = Business, VendorAccountId = Customer, InventoryAccountId = Inventory, Amount = Usd(100m)
        };
        change(request);
        return request;
    }

    [Fact]
    public void Buy_WithDiscountAndPaid_WritesBalancedEntries()
    {
        var buy = Make<BuyTransactionRequest, BuyTransaction>(Buy(x =>
        {
            (x.Discount, x.ReceivedDiscountAccountId) = (Usd(10m), Discount);
            (x.Paid, x.CashAccountId) = (Usd(30m), Cash);
        }));

        // Vendor is credited 100 and debited 10 + 30, leaving 60 credit; debits 100 + 10 + 30 =
        // 140 match credits 100 + 10 + 30 = 140.
        Assert.Equal(new[]
        {
            (Customer, C, 100m, "USD"), (Inventory, D, 100m, "USD"), (Customer, D, 10m, "USD"), (Discount, C, 10m, "USD"),
            (Customer, D, 30m, "USD"), (Cash, C, 30m, "USD")
        }, Lines(buy));
    }

    [Fact]
    public void Buy_Rules()
    {
        // Paid 70 plus discount 40 makes 110, over the 100 amount.
        Assert.Equal("PaidPlusDiscountGreaterThanMoney", Reason<BuyTransactionRequest, BuyTransaction>(Buy(x =>
            (x.Paid, x.CashAccountId, x.Discount, x.ReceivedDiscountAccountId) = (Usd(70m), Cash, Usd(40m), Discount))));
        // The received discount account can't be the vendor account.
        Assert.Equal("DiscountAccountSameAsVendorAccount", Reason<BuyTransactionRequest, BuyTransaction>(Buy(x =>
            (x.Discount, x.ReceivedDiscountAccountId) = (Usd(5m), Customer))));
        // A zero payment with a cash account set is refused rather than skipped.
        Assert.Equal("NonPositivePaid", Reason<BuyTransactionRequest, BuyTransaction>(Buy(x => (x.Paid, x.CashAccountId) = (Usd(0m), Cash))));
    }

    [Fact]
    public void ReturnBuy_SummaryExample_WritesItsSevenEntries()
    {
        var returnBuy = Make<ReturnBuyTransactionRequest, ReturnBuyTransaction>(new ReturnBuyTransactionRequest
        {
            BusinessId = Business, CustomerAccountId = Customer, RevenueAccountId = Revenue, Amount = Usd(100m),
            Cost = Usd(60m), InventoryAccountId = Inventory, Discount = Usd(5m), GivenDiscountAccountId = Discount,
            Paid = Usd(50m), CashAccountId = Cash
        });

        // Same shape as the sale return with sides flipped: revenue is credited 100 - 60 = 40,
        // seven lines in all.
        Assert.Equal(new[]
        {
            (Customer, D, 100m, "USD"), (Customer, C, 5m, "USD"), (Discount, D, 5m, "USD"), (Revenue, C, 40m, "USD"),
            (Inventory, C, 60m, "USD"), (Cash, D, 50m, "USD"), (Customer, C, 50m, "USD")
        }, Lines(returnBuy));
    }

    [Fact]
    public void ReturnBuy_Rules()
    {
        // The given discount account here is the customer account.
        var request = new ReturnBuyTransactionRequest
        {
            BusinessId = Business, CustomerAccountId = Customer, RevenueAccountId = Revenue, Amount = Usd(100m),
            Discount = Usd(5m), GivenDiscountAccountId = Customer
        };
        Assert.Equal("DiscountAccountSameAsCustomerAccount", Reason<ReturnBuyTransactionRequest, ReturnBuyTransaction>(request));
    }

    [Fact]
    public void Payment_WithAndWithoutExchange()
    {
        var payment = Make<PaymentRequest, PaymentTransaction>(new PaymentRequest
        {
            BusinessId = Business, CashAccountId = Cash, PayeeAccountId = Customer, Money = Usd(90m),
            Discount = 10m, ReceivedDiscountAccountId = Discount
        });
        // The payee is debited Money plus Discount, 90 + 10 = 100, while cash is credited 90 and
        // the received discount 10.
        Assert.Equal(new[] { (Cash, C, 90m, "USD"), (Customer, D, 100m, "USD"), (Discount, C, 10m, "USD") }, Lines(payment));

        // A zero discount writes no discount line even though its account is set, leaving only the
        // two exchange legs.
        var exchanged = Make<PaymentRequest, PaymentTransaction>(new PaymentRequest
        {
            BusinessId = Business, CashAccountId = Cash, PayeeAccountId = Customer, Money = Usd(100m),
            ExchangeRate = new("IQD", 1300m), ExchangeAccountId = Exchange, Discount = 0m, ReceivedDiscountAccountId = Discount
        });
        // The USD leg runs from payee to the exchange account and the IQD leg from the exchange
        // account to cash, at 100 × 1300 = 130000.
        Assert.Equal(new[]
        {
            (Customer, D, 100m, "USD"), (Exchange, C, 100m, "USD"), (Exchange, D, 130000m, "IQD"), (Cash, C, 130000m, "IQD")
        }, Lines(exchanged));
    }

    [Fact]
    public void Payment_Rules()
    {
        // An empty request is refused first for its zero money.
        Assert.Equal("ZeroMoney", Reason<PaymentRequest, PaymentTransaction>(new PaymentRequest { BusinessId = Business }));
        // A discount with no received discount account is refused.
        Assert.Equal("DiscountWithoutGivenDiscountId", Reason<PaymentRequest, PaymentTransaction>(new PaymentRequest
        {
            BusinessId = Business, Money = Usd(5m), Discount = 1m
        }));
        // A negative discount is refused even with its account set.
        Assert.Equal("NegativeDiscount", Reason<PaymentRequest, PaymentTransaction>(new PaymentRequest
        {
            BusinessId = Business, Money = Usd(5m), Discount = -1m, ReceivedDiscountAccountId = Discount
        }));
        // A rate with no exchange account is refused.
        Assert.Equal("TargetCurrencyWithoutExchangeAccountId", Reason<PaymentRequest, PaymentTransaction>(new PaymentRequest
        {
            BusinessId = Business, Money = Usd(5m), ExchangeRate = new("IQD", 1300m)
        }));
    }

    [Fact]
    public void Receipt_WithAndWithoutExchange()
    {
        var receipt = Make<ReceiptRequest, ReceiptTransaction>(new ReceiptRequest
        {
            BusinessId = Business, CashAccountId = Cash, PayerAccountId = Customer, Money = Usd(90m),
            Discount = 10m, GivenDiscountAccountId = Discount
        });
        // Mirror of the payment: cash is debited 90, the payer credited 90 + 10 = 100, and the
        // given discount debited 10.
        Assert.Equal(new[] { (Cash, D, 90m, "USD"), (Customer, C, 100m, "USD"), (Discount, D, 10m, "USD") }, Lines(receipt));

        var exchanged = Make<ReceiptRequest, ReceiptTransaction>(new ReceiptRequest
        {
            BusinessId = Business, CashAccountId = Cash, PayerAccountId = Customer, Money = Usd(100m),
            ExchangeRate = new("IQD", 1300m), ExchangeAccountId = Exchange, Discount = 0m, GivenDiscountAccountId = Discount
        });
        // The payer's 100 USD goes to the exchange account, which passes 130000 IQD into cash.
        Assert.Equal(new[]
        {
            (Customer, C, 100m, "USD"), (Exchange, D, 100m, "USD"), (Exchange, C, 130000m, "IQD"), (Cash, D, 130000m, "IQD")
        }, Lines(exchanged));
    }

    [Fact]
    public void Receipt_Rules()
    {
        // A discount with no given discount account is refused.
        Assert.Equal("GivenDiscountWithoutDiscount", Reason<ReceiptRequest, ReceiptTransaction>(new ReceiptRequest
        {
            BusinessId = Business, Money = Usd(5m), Discount = 1m
        }));
        Assert.Equal("NegativeDiscount", Reason<ReceiptRequest, ReceiptTransaction>(new ReceiptRequest
        {
            BusinessId = Business, Money = Usd(5m), Discount = -1m, GivenDiscountAccountId = Discount
        }));
        // A rate with no exchange account is refused here as well.
        Assert.Equal("TargetCurrencyWithoutExchangeAccountId", Reason<ReceiptRequest, ReceiptTransaction>(new ReceiptRequest
        {
            BusinessId = Business, Money = Usd(5m), ExchangeRate = new("IQD", 1300m)
        }));
    }

    [Fact]
    public void Expense_CreditsCashAndDebitsExpense()
    {
        var expense = Make<ExpenseRequest, ExpenseTransaction>(new ExpenseRequest
        {
            BusinessId = Business, CashAccountId = Cash, ExpenseAccountId = Cogs, Money = Usd(25m)
        });

        Assert.Equal(new[] { (Cash, C, 25m, "USD"), (Cogs, D, 25m, "USD") }, Lines(expense));
        // An empty request has no positive money; this rule reports a sentence rather than a code.
        Assert.Equal("Money must be positive", Reason<ExpenseRequest, ExpenseTransaction>(new ExpenseRequest { BusinessId = Business }));
    }

    [Fact]
    public void CashTransfer_MovesMoneyBetweenTwoAccounts()
    {
        var transfer = Make<CashTransferRequest, CashTransferTransaction>(new CashTransferRequest
        {
            BusinessId = Business, FromAccountId = Cash, ToAccountId = Exchange, Money = Usd(40m)
        });

        Assert.Equal(new[] { (Cash, C, 40m, "USD"), (Exchange, D, 40m, "USD") }, Lines(transfer));
        // From and To must be different accounts.
        Assert.Equal("SameAccounts", Reason<CashTransferRequest, CashTransferTransaction>(new CashTransferRequest
        {
            BusinessId = Business, FromAccountId = Cash, ToAccountId = Cash, Money = Usd(40m)
        }));
        // A request with no Money set is refused as non-positive.
        Assert.Equal("NonPositiveMoney", Reason<CashTransferRequest, CashTransferTransaction>(new CashTransferRequest
        {
            BusinessId = Business, FromAccountId = Cash, ToAccountId = Exchange
        }));
    }

    [Fact]
    public void CurrencyExchange_KeepsEachCurrencyBalanced()
    {
        var exchange = Make<CurrencyExchangeRequest, CurrencyExchangeTransaction>(new CurrencyExchangeRequest
        {
            BusinessId = Business, SourceAccountId = Cash, CurrencyExchangeAccountId = Exchange, Money = Usd(100m),
            ExchangeRate = new("IQD", 1300m)
        });

        // Cash gives 100 USD and takes 130000 IQD while the exchange account does the opposite, so
        // each currency balances on its own.
        Assert.Equal(new[]
        {
            (Cash, C, 100m, "USD"), (Cash, D, 130000m, "IQD"), (Exchange, C, 130000m, "IQD"), (Exchange, D, 100m, "USD")
        }, Lines(exchange));
        // A rate in the same currency as Money is refused.
        Assert.Equal("ExchangeRate currency must not match Money currency", Reason<CurrencyExchangeRequest, CurrencyExchangeTransaction>(
            new CurrencyExchangeRequest { BusinessId = Business, Money = Usd(100m), ExchangeRate = Usd(2m) }));
    }

    [Fact]
    public void OpeningBalance_PutsTheNewAccountOnTheRequestedSide()
    {
        var opening = Make<OpeningBalanceRequest, OpeningBalanceTransaction>(new OpeningBalanceRequest
        {
            BusinessId = Business, CaptialAccountId = Revenue, NewAccountId = Cash, Money = Usd(500m), BalanceState = D
        });

        // Capital takes the side opposite the requested debit, with the same 500.
        Assert.Equal(new[] { (Revenue, C, 500m, "USD"), (Cash, D, 500m, "USD") }, Lines(opening));
        // Capital and the new account must differ.
        Assert.Equal("SameCapitalAndNewAccount", Reason<OpeningBalanceRequest, OpeningBalanceTransaction>(new OpeningBalanceRequest
        {
            BusinessId = Business, CaptialAccountId = Cash, NewAccountId = Cash, Money = Usd(500m), BalanceState = D
        }));
        // A zero opening amount is refused.
        Assert.Equal("NonPositiveMoney", Reason<OpeningBalanceRequest, OpeningBalanceTransaction>(new OpeningBalanceRequest
        {
            BusinessId = Business, CaptialAccountId = Revenue, NewAccountId = Cash, Money = Usd(0m), BalanceState = D
        }));
    }

    [Fact]
    public void BalanceEdit_PostsTheDifferenceToTheRequestedBalance()
    {
        var capital = new Account { Id = Revenue, Nature = AccountNature.CreditNormal };
        var account = new Account { Id = Cash, Nature = AccountNature.DebitNormal };
        // The account starts with one 100 USD debit, which the edit reads as its current balance.
        account.Apply(new JournalEntry
        {
            AccountId = Cash, TransactionId = TransactionId.From(Ulid.NewUlid()), TransactionType = "Test",
            Money = new Money("USD", 100m), Type = D, Timestamp = DateTimeOffset.UtcNow
        });

        var edit = Make<BalanceEditRequest, BalanceEditTransaction>(new BalanceEditRequest
        {
            BusinessId = Business, CaptialAccount = capital, Account = account, Money = Usd(30m), BalanceState = C
        });

        // Reaching 30 credit from 100 debit needs 130 credited to the account, with capital
        // debited the same 130.
        Assert.Equal(new[] { (Revenue, D, 130m, "USD"), (Cash, C, 130m, "USD") }, Lines(edit));
        // Capital and the edited account are the same object here.
        Assert.Equal("SameCapitalAndNewAccount", Reason<BalanceEditRequest, BalanceEditTransaction>(new BalanceEditRequest
        {
            BusinessId = Business, CaptialAccount = account, Account = account, Money = Usd(30m)
        }));
        // A negative target balance is refused.
        Assert.Equal("NegativeMoney", Reason<BalanceEditRequest, BalanceEditTransaction>(new BalanceEditRequest
        {
            BusinessId = Business, CaptialAccount = capital, Account = account, Money = Usd(-1m)
        }));
    }

    /// <summary>
    /// A balanced 10 USD pair; slicing it to its first entry triggers the two-entry rule.
    /// </summary>
    private static JournalEntryRequest[] TwoEntries() =>
    [
        new() { AccountId = Cash, Type = D, Money = Usd(10m) },
        new() { AccountId = Revenue, Type = C, Money = Usd(10m) }
    ];

    [Fact]
    public void ManualTransaction_FallsBackToItsTypeName()
    {
        var manual = Make<ManualTransactionRequest, ManualTransaction>(new ManualTransactionRequest
        {
            BusinessId = Business, Entries = TwoEntries()
        });

        Assert.Equal(new[] { (Cash, D, 10m, "USD"), (Revenue, C, 10m, "USD") }, Lines(manual));
        // No transaction type is supplied, so each entry records the class name ManualTransaction.
        Assert.All(manual.JournalEntries, x => Assert.Equal("ManualTransaction", x.TransactionType));
    }

    [Fact]
    public void PlainTransaction_NeedsTwoEntries()
    {
        var transaction = Make<TransactionRequest, Transaction>(new TransactionRequest { BusinessId = Business, Entries = TwoEntries() });

        Assert.Equal(new[] { (Cash, D, 10m, "USD"), (Revenue, C, 10m, "USD") }, Lines(transaction));
        // Only the debit line is left after slicing, so building fails with the two-entry message.
        Assert.Equal("Transaction must have at least two journal entry", Reason<TransactionRequest, Transaction>(new TransactionRequest
        {
            BusinessId = Business, Entries = TwoEntries()[..1]
        }));
    }
}
