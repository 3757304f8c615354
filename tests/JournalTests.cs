/*
 * Posts each kind of transaction through the journal against a seeded chart and checks the
 * resulting balances, then covers refusal with a reason, number generation, revert versus delete,
 * updates, querying and the single-type generic journal. xUnit makes a new instance and calls
 * InitializeAsync before each test, so every test starts with a new business and new accounts.
 * Post fills in the business id, builds the transaction from its request and appends it; Balance
 * reads the stored account back from the chart and formats its balance and side for one currency.
 */
using Microsoft.Extensions.DependencyInjection;
using ProjectLegolas.Accounts.Dtos;
using ProjectLegolas.Accounts.Entities;
using ProjectLegolas.Journal.Data;
using ProjectLegolas.Journal.Dtos;
using ProjectLegolas.Journal.Entities;
using ProjectLegolas.Monetary;
using ProjectLegolas.ProfitCenters.Entities;

namespace ProjectLegolas.Tests;

public class JournalTests : IAsyncLifetime
{
    private const JournalEntryType D = JournalEntryType.Debit;
    private const JournalEntryType C = JournalEntryType.Credit;
    private Caller caller = null!;
    private IJournal journal = null!;
    private Account cash = null!, cash2 = null!, customer = null!, vendor = null!, cogs = null!, exchange = null!,
        inventory = null!, revenue = null!, capital = null!, given = null!, received = null!;

    /// <summary>
    /// Cash, cash2, customer, vendor, cogs and exchange are added as new children of seeded
    /// accounts, so their numbers are generated; the rest are frequently used accounts found or
    /// created by option name.
    /// </summary>
    public async Task InitializeAsync()
    {
        caller = await Caller.SeededAsync();
        journal = caller.Provider.GetRequiredService<IJournal>();
        (cash, cash2, customer) = (await caller.AddAsync("181"), await caller.AddAsync("181"), await caller.AddAsync("1631"));
        (vendor, cogs, exchange) = (await caller.AddAsync("2614"), await caller.AddAsync("3511"), await caller.AddAsync("16651"));
        // Tuple parts are awaited left to right, so cash is added under 181 before cash2.
        var find = (string option) => caller.Chart.FindFrequentlyUsedAccountAsync(caller.Business, option);
        (inventory, revenue, capital) = (await find("Inventory"), await find("Revenue"), await find("Capital"));
        (given, received) = (await find("GivenDiscount"), await find("ReceivedDiscount"));
    }

    public Task DisposeAsync() => Task.CompletedTask;

    /// <summary>
    /// Amounts in these tests are USD unless a rate moves them into IQD.
    /// </summary>
    private static MoneyDto Usd(decimal amount) => new("USD", amount);
    /// <summary>
    /// A rate of 1300 IQD per unit, so the tests expect 100 USD to become 130000 IQD.
    /// </summary>
    private static readonly MoneyDto Rate = new("IQD", 1300m);

    private async Task<TTransaction> Post<TRequest, TTransaction>(TRequest request)
        where TRequest : IBaseTransactionRequest<TTransaction>
        where TTransaction : Transaction, new()
    {
        // The business id is set here before building, so callers can leave it out of their
        // requests.
        request.BusinessId = caller.Business;
        var transaction = BaseTransaction.From<TRequest, TTransaction>(request);
        await journal.AppendAsync(transaction);
        // The built transaction is returned so tests can read its number, ids and entries
        // afterwards.
        return transaction;
    }

    private async Task<string> Balance(Account account, string currency = "USD")
    {
        // The account is read again by id, so the balance includes everything posted so far.
        var (balance, side) = (await caller.Chart.FindAsync(account.Id))!.GetBalanceAndState(Currency.From(currency));
        // A currency with nothing posted shows as 0 Credit, as the refusal test expects.
        return $"{balance.Value} {side}";
    }

    /// <summary>
    /// Task.WhenAll keeps results in the order the accounts are passed, which the expected arrays
    /// rely on.
    /// </summary>
    private async Task<string[]> Balances(params Account[] accounts)
        => await Task.WhenAll(accounts.Select(x => Balance(x)));

    [Fact]
    public async Task Sale_WithCostDiscountAndPartPayment()
    {
        await Post<SaleTransactionRequest, SaleTransaction>(new SaleTransactionRequest
        {
            CustomerAccountId = customer.Id, RevenueAccountId = revenue.Id, Amount = Usd(300m),
            Discount = Usd(20m), GivenDiscountAccountId = given.Id, Cost = Usd(200m), InventoryAccountId = inventory.Id,
            COGSAccountId = cogs.Id, Paid = Usd(100m), CashAccountId = cash.Id
        });

        // Customer is debited 300, less the 20 discount and the 100 paid, leaving 180 debit;
        // revenue takes the full 300; the 200 cost moves from inventory to cogs; cash gets the
        // 100.
        Assert.Equal(["180 Debit", "300 Credit", "20 Debit", "200 Credit", "200 Debit", "100 Debit"],
            await Balances(customer, revenue, given, inventory, cogs, cash));
    }

    [Fact]
    public async Task ReturnSale()
    {
        await Post<ReturnSaleTransactionRequest, ReturnSaleTransaction>(new ReturnSaleTransactionRequest
        {
            CustomerAccountId = customer.Id, RevenueAccountId = revenue.Id, Amount = Usd(100m),
            Discount = Usd(10m), ReceivedDiscountAccountId = received.Id, Cost = Usd(60m), InventoryAccountId = inventory.Id,
            Paid = Usd(50m), CashAccountId = cash.Id
        });

        // Customer is credited 100, then debited 10 discount and 50 refund, leaving 40 credit;
        // revenue is debited amount minus cost, 100 - 60 = 40, and inventory takes back the 60.
        Assert.Equal(["40 Credit", "10 Credit", "40 Debit", "60 Debit", "50 Credit"],
            await Balances(customer, received, revenue, inventory, cash));
    }

    [Fact]
    public async Task Buy_WithDiscountAndPartPayment()
    {
        // Inventory takes the full 100 while the vendor is credited and then reduced by discount
        // and payment.
        await Post<BuyTransactionRequest, BuyTransaction>(new BuyTransactionRequest
        {
            VendorAccountId = vendor.Id, InventoryAccountId = inventory.Id, Amount = Usd(100m),
            Discount = Usd(10m), ReceivedDiscountAccountId = received.Id, Paid = Usd(30m), CashAccountId = cash.Id
        });

        // Vendor is credited 100, less 10 discount and 30 paid, leaving 60 credit.
        Assert.Equal(["60 Credit", "100 Debit", "10 Credit", "30 Credit"], await Balances(vendor, inventory, received, cash));
    }

    [Fact]
    public async Task ReturnBuy()
    {
        // The return request uses customer-named fields, so the vendor goes in as
        // CustomerAccountId.
        await Post<ReturnBuyTransactionRequest, ReturnBuyTransaction>(new ReturnBuyTransactionRequest
        {
            CustomerAccountId = vendor.Id, RevenueAccountId = revenue.Id, Amount = Usd(100m), Cost = Usd(60m),
            InventoryAccountId = inventory.Id, Discount = Usd(5m), GivenDiscountAccountId = given.Id, Paid = Usd(50m), CashAccountId = cash.Id
        });

        // Vendor is debited 100, less 5 discount and 50 received, leaving 45 debit; revenue is
        // credited 100 - 60 cost = 40 and inventory gives up the 60.
        Assert.Equal(["45 Debit", "5 Debit", "40 Credit", "60 Credit", "50 Debit"], await Balances(vendor, given, revenue, inventory, cash));
    }

    [Fact]
    public async Task Payment_WithoutAndWithExchange()
    {
        // The vendor is debited Money plus Discount, 90 + 10 = 100, while cash pays 90 and the
        // received discount account takes 10.
        await Post<PaymentRequest, PaymentTransaction>(new PaymentRequest
        {
            CashAccountId = cash.Id, PayeeAccountId = vendor.Id, Money = Usd(90m), Discount = 10m, ReceivedDiscountAccountId = received.Id
        });
        // With a rate, the USD leg passes through the exchange account and cash pays in IQD
        // instead.
        await Post<PaymentRequest, PaymentTransaction>(new PaymentRequest
        {
            CashAccountId = cash.Id, PayeeAccountId = vendor.Id, Money = Usd(100m), ExchangeRate = Rate, ExchangeAccountId = exchange.Id
        });

        // Cash shows only the first payment's 90 in USD; the vendor's two payments make 200.
        Assert.Equal(["90 Credit", "200 Debit", "10 Credit", "100 Credit"], await Balances(cash, vendor, received, exchange));
        // The second payment's 100 × 1300 = 130000 IQD leaves cash and lands on the exchange
        // account's debit side.
        Assert.Equal(("130000 Credit", "130000 Debit"), (await Balance(cash, "IQD"), await Balance(exchange, "IQD")));
    }

    [Fact]
    public async Task Receipt_WithoutAndWithExchange()
    {
        // Mirror of the payment: cash receives 90, the customer is credited 90 + 10 = 100, and the
        // given discount is debited 10.
        await Post<ReceiptRequest, ReceiptTransaction>(new ReceiptRequest
        {
            CashAccountId = cash.Id, PayerAccountId = customer.Id, Money = Usd(90m), Discount = 10m, GivenDiscountAccountId = given.Id
        });
        await Post<ReceiptRequest, ReceiptTransaction>(new ReceiptRequest
        {
            CashAccountId = cash.Id, PayerAccountId = customer.Id, Money = Usd(100m), ExchangeRate = Rate, ExchangeAccountId = exchange.Id
        });

        // Customer's two receipts make 200 credit, while cash holds only the first receipt's 90 in
        // USD.
        Assert.Equal(["90 Debit", "200 Credit", "10 Debit", "100 Debit"], await Balances(cash, customer, given, exchange));
        // The second receipt brings 130000 IQD into cash, credited to the exchange account.
        Assert.Equal(("130000 Debit", "130000 Credit"), (await Balance(cash, "IQD"), await Balance(exchange, "IQD")));
    }

    [Fact]
    public async Task Expense_FromACashAccountUnder1811()
    {
        // 1811 is added first as a non-transactional parent, because the chart accepts an expense
        // paid from an account under 1811 but not from one directly under 181.
        await caller.Chart.AddAsync(new AddAccountRequest
        {
            BusinessId = caller.Business, ParentId = caller.Find("181").Id, Number = "1811", Name = "Cash boxes", IsTransactional = false
        });
        var expenseCash = await caller.AddAsync("1811");

        await Post<ExpenseRequest, ExpenseTransaction>(new ExpenseRequest
        {
            CashAccountId = expenseCash.Id, ExpenseAccountId = cogs.Id, Money = Usd(25m)
        });

        // The generated number shows the new cash account is the first child of 1811.
        Assert.Equal("1811/1", expenseCash.Number);
        Assert.Equal(["25 Credit", "25 Debit"], await Balances(expenseCash, cogs));
    }

    [Fact]
    public async Task CashTransfer()
    {
        await Post<CashTransferRequest, CashTransferTransaction>(new CashTransferRequest
        {
            FromAccountId = cash.Id, ToAccountId = cash2.Id, Money = Usd(40m)
        });

        // The same 40 is credited to the From account and debited to the To account.
        Assert.Equal(["40 Credit", "40 Debit"], await Balances(cash, cash2));
    }

    [Fact]
    public async Task CurrencyExchange()
    {
        // Cash is opened with 100 USD first, so exchanging all of it brings the USD balance to
        // zero.
        await OpenCash(100m);
        await Post<CurrencyExchangeRequest, CurrencyExchangeTransaction>(new CurrencyExchangeRequest
        {
            SourceAccountId = cash.Id, CurrencyExchangeAccountId = exchange.Id, Money = Usd(100m), ExchangeRate = Rate
        });

        // Cash's opening 100 debit meets the 100 credit, leaving 0, which shows as Credit.
        Assert.Equal(["0 Credit", "100 Debit"], await Balances(cash, exchange));
        // Cash gains 130000 IQD on the debit side and the exchange account takes the opposite.
        Assert.Equal(("130000 Debit", "130000 Credit"), (await Balance(cash, "IQD"), await Balance(exchange, "IQD")));
    }

    /// <summary>
    /// Opens cash against capital with the balance on the debit side; timestamp and note are
    /// optional so the query test can set them.
    /// </summary>
    private Task<OpeningBalanceTransaction> OpenCash(decimal amount, DateTimeOffset? timestamp = null, string? note = null)
        => Post<OpeningBalanceRequest, OpeningBalanceTransaction>(new OpeningBalanceRequest
        {
            CaptialAccountId = capital.Id, NewAccountId = cash.Id, Money = Usd(amount), BalanceState = D, Timestamp = timestamp, Note = note!
        });

    [Fact]
    public async Task OpeningBalance_ThenBalanceEdit_MovesTheBalanceToTheRequestedSide()
    {
        await OpenCash(500m);
        // The opening credits capital and debits cash with the same 500.
        Assert.Equal(["500 Credit", "500 Debit"], await Balances(capital, cash));

        // The edit gets the stored account, so its 500 debit balance is known when the difference
        // is worked out.
        await Post<BalanceEditRequest, BalanceEditTransaction>(new BalanceEditRequest
        {
            CaptialAccount = capital, Account = (await caller.Chart.FindAsync(cash.Id))!, Money = Usd(30m), BalanceState = C
        });

        // Going from 500 debit to 30 credit needs 530 credited to cash; capital takes 530 debit
        // against its 500 credit, leaving 30 debit.
        Assert.Equal(["30 Debit", "30 Credit"], await Balances(capital, cash));
    }

    /// <summary>
    /// A balanced pair of 10 USD: debit on the first account, credit on the second.
    /// </summary>
    private static JournalEntryRequest[] Entries(Account debit, Account credit) =>
    [
        new() { AccountId = debit.Id, Type = D, Money = Usd(10m) },
        new() { AccountId = credit.Id, Type = C, Money = Usd(10m) }
    ];

    [Fact]
    public async Task ManualAndPlainTransactions()
    {
        await Post<ManualTransactionRequest, ManualTransaction>(new ManualTransactionRequest { Entries = Entries(cash, revenue) });
        await Post<TransactionRequest, Transaction>(new TransactionRequest { Entries = Entries(cash, revenue) });

        // Both the manual and the plain Transaction type post the same pair, so each account moves
        // by 10 + 10 = 20.
        Assert.Equal(["20 Debit", "20 Credit"], await Balances(cash, revenue));
    }

    [Fact]
    public async Task TryAppend_RefusesWithAReasonAndStoresNothing()
    {
        var business = caller.Business;
        // The chart refuses the customer account as the source of a cash transfer.
        var transfer = BaseTransaction.From<CashTransferRequest, CashTransferTransaction>(new CashTransferRequest
        {
            BusinessId = business, FromAccountId = customer.Id, ToAccountId = cash.Id, Money = Usd(40m)
        });
        // These accounts pass the chart's rules, but the transaction names a new business, so the
        // ownership check fails instead.
        var otherBusiness = BaseTransaction.From<CashTransferRequest, CashTransferTransaction>(new CashTransferRequest
        {
            BusinessId = Guid.NewGuid(), FromAccountId = cash2.Id, ToAccountId = cash.Id, Money = Usd(40m)
        });

        // The reason names the account and its generated number.
        Assert.Equal((false, $"Account {customer.Name} (1631/1) is not valid for transaction CashTransferTransaction."),
            await caller.Journal.TryAppendAsync(transfer));
        Assert.Equal((false, $"Account {cash.Name} doesn't belong to the same business as the transaction"),
            await caller.Journal.TryAppendAsync(otherBusiness));
        // A bare SaleTransaction with no entries fails validation and its reason is just
        // InvalidTransaction.
        Assert.Equal((false, "InvalidTransaction"), await caller.Journal.TryAppendAsync(new SaleTransaction { BusinessId = business }));
        // None of the three refusals left a transaction, an entry or a balance behind.
        Assert.Empty(await journal.GetTransactionsAsync(new GetTransactionsQuery<CashTransferTransaction>()));
        Assert.Empty(await journal.GetEntriesAsync(new GetEntriesQuery<JournalEntry>()));
        Assert.Equal(["0 Credit", "0 Credit"], await Balances(customer, cash));
    }

    [Fact]
    public async Task AppendAndTryAppend_GenerateABlankNumberAndKeepAGivenOne()
    {
        // OpenCash leaves Number blank, so appending generates one; the first in this business is
        // 1.
        var generated = await OpenCash(10m);
        var given = BaseTransaction.From<ManualTransactionRequest, ManualTransaction>(new ManualTransactionRequest
        {
            BusinessId = caller.Business, Number = "INV-7", Entries = Entries(cash, revenue)
        });

        // On success TryAppend returns true with an empty reason, and a number given in the
        // request is kept.
        Assert.Equal((true, string.Empty), await caller.Journal.TryAppendAsync(given));
        Assert.Equal(("1", "INV-7"), (generated.Number, given.Number));
        // Cash has 10 from the opening plus 10 from the manual pair, 20 debit; revenue has 10
        // credit.
        Assert.Equal(["20 Debit", "10 Credit"], await Balances(cash, revenue));
    }

    /// <summary>
    /// A 300 sale with 100 paid and no discount or cost, so customer ends at 200 debit, revenue 300
    /// credit and cash 100 debit.
    /// </summary>
    private Task<SaleTransaction> PostSale() => Post<SaleTransactionRequest, SaleTransaction>(new SaleTransactionRequest
    {
        CustomerAccountId = customer.Id, RevenueAccountId = revenue.Id, Amount = Usd(300m), Paid = Usd(100m), CashAccountId = cash.Id
    });

    [Fact]
    public async Task RevertRestoresTheBalancesAndDeleteKeepsThem_BothDelete()
    {
        var reverted = await PostSale();
        // RevertAsync takes the balances back to zero and removes the transaction.
        await journal.RevertAsync<SaleTransaction, Account>(reverted);
        Assert.Equal(["0 Credit", "0 Credit", "0 Credit"], await Balances(customer, revenue, cash));
        Assert.Null(await journal.GetTransactionAsync<SaleTransaction>(reverted.Id));

        var deleted = await PostSale();
        // DeleteAsync removes the transaction from reads, but the balances checked next still hold
        // the second sale's figures.
        await journal.DeleteAsync(deleted);
        Assert.Equal(["200 Debit", "300 Credit", "100 Debit"], await Balances(customer, revenue, cash));
        Assert.Null(await journal.GetTransactionAsync<SaleTransaction>(deleted.Id));

        // Entries naming an account that was never added to the chart.
        var unknownAccount = BaseTransaction.From<ManualTransactionRequest, ManualTransaction>(new ManualTransactionRequest
        {
            BusinessId = caller.Business, Entries = Entries(cash, new Account { Id = AccountId.New() })
        });
        // Reverting a sale that was never appended throws, and so does reverting one that refers
        // to an account the chart doesn't have.
        await Assert.ThrowsAsync<InvalidOperationException>(() => journal.RevertAsync<SaleTransaction, Account>(new SaleTransaction()));
        await Assert.ThrowsAsync<InvalidOperationException>(() => journal.RevertAsync<ManualTransaction, Account>(unknownAccount));
    }

    [Fact]
    public async Task Update_ChangesNoteAndTimestampButNotBalances()
    {
        var opening = await OpenCash(500m);
        var timestamp = new DateTimeOffset(2026, 1, 2, 0, 0, 0, TimeSpan.Zero);

        // Apply copies the new note and timestamp into the transaction before UpdateAsync stores
        // it; the balances checked below stay at the opening 500.
        opening.Apply(new UpdateTransactionRequest { Note = "Corrected", Timestamp = timestamp });
        await journal.UpdateAsync(opening);

        var stored = await journal.GetTransactionAsync<OpeningBalanceTransaction>(opening.Id);
        Assert.Equal(("Corrected", timestamp), (stored.Note, stored.Timestamp));
        Assert.Equal(["500 Credit", "500 Debit"], await Balances(capital, cash));
    }

    [Fact]
    public async Task GetTransactionsAndEntries_Filter()
    {
        var january = new DateTimeOffset(2026, 1, 1, 0, 0, 0, TimeSpan.Zero);
        var first = await OpenCash(10m, january, "Opening stock");
        // The delay puts the second transaction's Ulid time after the first's, which the CreatedAt
        // bounds below rely on.
        await Task.Delay(5);
        var second = await OpenCash(20m, january.AddMonths(1), "Rent");
        Task<OpeningBalanceTransaction[]> Get(GetTransactionsQuery<OpeningBalanceTransaction> query)
            => journal.GetTransactionsAsync(query);

        // Results come back newest first: second, then first.
        Assert.Equal([second, first], await Get(new() { BusinessId = caller.Business }));
        Assert.Empty(await Get(new() { BusinessId = Guid.NewGuid() }));
        // The text query matches the note regardless of case and surrounding spaces.
        Assert.Equal([second], await Get(new() { Query = " RENT " }));
        // The text query also matches a transaction number.
        Assert.Equal([first], await Get(new() { Query = first.Number }));
        // IdGt and IdLt are exclusive, so each bound drops the transaction it names.
        Assert.Equal([second], await Get(new() { IdGt = first.Id }));
        Assert.Equal([first], await Get(new() { IdLt = second.Id }));
        // CreatedAt bounds compare the time held inside the Ulid id and include the bound itself.
        Assert.Equal([second], await Get(new() { CreatedAtGTE = second.Id.Value.Time }));
        Assert.Equal([first], await Get(new() { CreatedAtLTE = first.Id.Value.Time }));
        // Timestamp bounds compare the business timestamp; the first's own timestamp still matches
        // TimestampLTE.
        Assert.Equal([second], await Get(new() { TimestampGTE = january.AddDays(1) }));
        Assert.Equal([first], await Get(new() { TimestampLTE = january }));

        Assert.Equal(first.JournalEntries, await journal.GetEntriesAsync(first.Id));
        // The account filter returns only entries on cash, which is entry 1 of each opening, after
        // the capital entry 0.
        Assert.Equal([first.JournalEntries[1], second.JournalEntries[1]],
            await journal.GetEntriesAsync(new GetEntriesQuery<JournalEntry> { AccountIds = [cash.Id] }));

        var center = ProfitCenterId.New();
        // This one is built by hand so a profit center can be set on its cash2 entry before it is
        // appended.
        var third = BaseTransaction.From<OpeningBalanceRequest, OpeningBalanceTransaction>(new OpeningBalanceRequest
        {
            BusinessId = caller.Business, CaptialAccountId = capital.Id, NewAccountId = cash2.Id, Money = Usd(5m), BalanceState = D
        });
        third.JournalEntries[1].ProfitCenterId = center;
        await journal.AppendAsync(third);
        // The third opening moves cash2, not cash, so the account filter still returns only the
        // first two.
        Assert.Equal([second, first], await Get(new() { AccountIds = [cash.Id] }));
        Assert.Equal([third], await Get(new() { ProfitCenterIds = [center] }));
        await journal.DeleteAsync(first);
        // The deleted transaction drops out of the default query and returns with IncludeDeleted.
        Assert.Equal([third, second], await Get(new()));
        Assert.Equal([third, second, first], await Get(new() { IncludeDeleted = true }));
    }

    [Fact]
    public async Task GenericJournal_AppendsAndRevertsOneType()
    {
        // The generic journal handles one transaction type and entry type, built from the
        // container's services.
        var saleJournal = ActivatorUtilities.CreateInstance<Journal<SaleTransaction, JournalEntry>>(caller.Provider);
        var sale = BaseTransaction.From<SaleTransactionRequest, SaleTransaction>(new SaleTransactionRequest
        {
            BusinessId = caller.Business, CustomerAccountId = customer.Id, RevenueAccountId = revenue.Id, Amount = Usd(300m)
        });

        await saleJournal.AppendAsync(sale);
        Assert.Equal(["300 Debit", "300 Credit"], await Balances(customer, revenue));

        // RevertAndDeleteAsync brings both balances back to zero and removes the sale.
        await saleJournal.RevertAndDeleteAsync<Account>(sale);
        Assert.Equal(["0 Credit", "0 Credit"], await Balances(customer, revenue));
        Assert.Null(await saleJournal.GetTransactionAsync(sale.Id));
    }
}
