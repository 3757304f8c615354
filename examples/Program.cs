// The library's caller: wires it with the in-memory storage stand-in, seeds a chart, posts two
// transactions, prints the balances, then shows a refusal.
using InMemoryStorage;
using Microsoft.Extensions.DependencyInjection;
using ProjectLegolas.Accounts.Data;
using ProjectLegolas.Accounts.Dtos;
using ProjectLegolas.Accounts.Entities;
using ProjectLegolas.Journal.Data;
using ProjectLegolas.Journal.Dtos;
using ProjectLegolas.Journal.Entities;
using ProjectLegolas.Monetary;

// Journal is registered once as itself, and IJournal resolves to that same singleton, so the
// appends below and the later TryAppendAsync call on Journal go through one instance.
var provider = new ServiceCollection()
    .AddInMemoryStorage()
    .AddSingleton<IAccountNumberGenerator<Account>, StandardAccountNumberGenerator<Account>>()
    .AddSingleton<IChartOfAccounts<Account>, IraqiChartOfAccounts<Account>>()
    .AddSingleton<Journal>()
    .AddSingleton<IJournal>(services => services.GetRequiredService<Journal>())
    .BuildServiceProvider();
var chart = provider.GetRequiredService<IChartOfAccounts<Account>>();
var journal = provider.GetRequiredService<IJournal>();

var business = Guid.NewGuid();
// SeedAsync returns the accounts it created, and only their count is printed; later lookups read
// them back through the chart's queryable.
Console.WriteLine($"Seeded {(await chart.SeedAsync(business)).Length} accounts.");

// Finds a seeded group account by number within this business. Single throws if the number is
// missing or appears twice, so the three adds below need groups 181, 1631 and 3511 to exist after
// seeding.
Account Group(string number) => chart.GetQueryable().Single(x => x.BusinessId == business && x.Number == number);
// Each new account goes under a seeded group, and the returned entity is kept so its id can be
// used in the transactions and the balance loop.
var cash = await chart.AddAsync(new AddAccountRequest { BusinessId = business, ParentId = Group("181").Id, Name = "Main cash box" });
var customer = await chart.AddAsync(new AddAccountRequest { BusinessId = business, ParentId = Group("1631").Id, Name = "A customer" });
var cogs = await chart.AddAsync(new AddAccountRequest { BusinessId = business, ParentId = Group("3511").Id, Name = "Cost of goods sold" });
// These three are looked up by a frequently-used name rather than by number.
var inventory = await chart.FindFrequentlyUsedAccountAsync(business, "Inventory");
var revenue = await chart.FindFrequentlyUsedAccountAsync(business, "Revenue");
var capital = await chart.FindFrequentlyUsedAccountAsync(business, "Capital");

await journal.AppendAsync(BaseTransaction.From<OpeningBalanceRequest, OpeningBalanceTransaction>(new OpeningBalanceRequest
{
    BusinessId = business, Note = "Opening stock", CaptialAccountId = capital.Id, NewAccountId = inventory.Id,
    Money = new MoneyDto("USD", 500m), BalanceState = JournalEntryType.Debit
}));
// The sale names every account it touches by id and gives Amount, Cost and Paid as separate
// figures: 300, 200 and 100 USD.
await journal.AppendAsync(BaseTransaction.From<SaleTransactionRequest, SaleTransaction>(new SaleTransactionRequest
{
    BusinessId = business, Note = "First sale", CustomerAccountId = customer.Id, RevenueAccountId = revenue.Id,
    Amount = new MoneyDto("USD", 300m), Cost = new MoneyDto("USD", 200m), InventoryAccountId = inventory.Id, COGSAccountId = cogs.Id,
    Paid = new MoneyDto("USD", 100m), CashAccountId = cash.Id
}));

// Each account is loaded again with FindAsync, so the printed balances are the stored ones after
// both appends.
foreach (var id in new[] { capital.Id, inventory.Id, customer.Id, cash.Id, revenue.Id, cogs.Id })
{
    var account = (await chart.FindAsync(id))!;
    // Balances are kept per currency. The tests show that a currency with no entries reports the
    // account's normal side.
    var (balance, side) = account.GetBalanceAndState(Currency.From("USD"));
    // The number is left-aligned in 8 columns, the name in 28, and the balance is right-aligned in
    // 8.
    Console.WriteLine($"{account.Number,-8} {account.Name,-28} {balance.Value,8} USD {side}");
}

// Cash transfers may only move money between cash accounts (numbers under 181).
var refused = await provider.GetRequiredService<Journal>().TryAppendAsync(
    BaseTransaction.From<CashTransferRequest, CashTransferTransaction>(new CashTransferRequest
    {
        BusinessId = business, FromAccountId = customer.Id, ToAccountId = cash.Id, Money = new MoneyDto("USD", 50m)
    }));
// The outcome is read from Succeeded and Reason rather than caught as an exception.
Console.WriteLine($"Cash transfer from the customer: {(refused.Succeeded ? "posted" : "refused")}: {refused.Reason}");
