/*
 * Exercises the chart of accounts: seeding a business's tree, adding single accounts and whole
 * trees, generating numbers, finding or creating frequently used accounts, deciding which accounts
 * a transaction type may use, and posting entries to balances. Each test builds its own Caller, so
 * every test runs on a fresh container and business id.
 */
using ProjectLegolas.Accounts.Data;
using ProjectLegolas.Accounts.Dtos;
using ProjectLegolas.Accounts.Entities;
using ProjectLegolas.Journal.Data;
using ProjectLegolas.Journal.Entities;
using ProjectLegolas.Monetary;
using Microsoft.Extensions.DependencyInjection;

namespace ProjectLegolas.Tests;

public class ChartOfAccountsTests
{
    [Fact]
    public async Task Seed_AddsTheTreeOnce()
    {
        var caller = new Caller();

        var seeded = await caller.Chart.SeedAsync(caller.Business);

        // Seeding returns the 28 accounts it added, in the same order the chart's queryable lists
        // them.
        Assert.Equal(28, seeded.Length);
        Assert.Equal(seeded.Select(x => x.Number), caller.Chart.GetQueryable().Select(x => x.Number));
        // Parent links are set while seeding: account 181 points at account 18.
        Assert.Equal(caller.Find("18").Id, caller.Find("181").ParentId);
        Assert.Equal(seeded.Length, seeded.Select(x => x.Number).Distinct().Count());
        // A second seed for the same business adds nothing and the count stays at 28.
        Assert.Empty(await caller.Chart.SeedAsync(caller.Business));
        Assert.Equal(28, caller.Chart.GetQueryable().Count());
        // Tuple parts are awaited left to right, so the first generated child of 18 is 18/1 and
        // the next counts on to 18/2.
        Assert.Equal(("18/1", "18/2"), ((await caller.AddAsync("18")).Number, (await caller.AddAsync("18")).Number));
    }

    [Fact]
    public async Task AddAsync_UnderAParent_InheritsNatureAndNumbersTheChildren()
    {
        var caller = new Caller();
        // A root has no parent to inherit from, so its nature is given here.
        var root = await caller.Chart.AddAsync(new AddAccountRequest
        {
            BusinessId = caller.Business, Nature = AccountNature.DebitNormal, Number = "9", Name = "Root"
        });

        // The Caller helper leaves Number null, so numbers are generated: children of 9 get 9/n,
        // and children of 9/1 extend that to 9/1/n.
        var first = await caller.AddAsync("9");
        var second = await caller.AddAsync("9");

        Assert.Equal(("9/1", "9/2"), (first.Number, second.Number));
        Assert.Equal(("9/1/1", "9/1/2"), ((await caller.AddAsync("9/1")).Number, (await caller.AddAsync("9/1")).Number));
        // The child's nature comes from its parent, since its request gave none.
        Assert.Equal(AccountNature.DebitNormal, second.Nature);
        Assert.Equal(root.Id, second.ParentId);
        // A request with neither a parent nor a nature is refused, and so is one giving both; each
        // throws InvalidDataException.
        await Assert.ThrowsAsync<InvalidDataException>(() => caller.Chart.AddAsync(new AddAccountRequest { BusinessId = caller.Business, Name = "Neither" }));
        await Assert.ThrowsAsync<InvalidDataException>(() => caller.Chart.AddAsync(new AddAccountRequest
        {
            BusinessId = caller.Business, Name = "Both", ParentId = root.Id, Nature = AccountNature.CreditNormal
        }));
    }

    [Fact]
    public async Task AddAsync_Tree_AddsPreOrderOnlyToAnEmptyBusiness()
    {
        var caller = new Caller();
        var request = new AccountTreeRequest
        {
            BusinessId = caller.Business,
            Accounts =
            [
                new() { Name = "A", Number = "A", Children = [new() { Name = "C", Number = "C" }] },
                new() { Name = "B", Number = "B" }
            ]
        };

        var added = await caller.Chart.AddAsync(request);

        // Accounts come back in pre-order, a parent then its subtree then the next sibling, so C
        // comes before B.
        Assert.Equal(["A", "C", "B"], added.Select(x => x.Number));
        // The nested child is linked to the account added just before it.
        Assert.Equal(added[0].Id, added[1].ParentId);
        // Sending the same tree again throws because the business already has accounts.
        await Assert.ThrowsAsync<InvalidOperationException>(() => caller.Chart.AddAsync(request));
    }

    [Fact]
    public async Task SerializedNumbers_CountUpFromTheLastSibling()
    {
        var caller = new Caller();
        var repository = caller.Provider.GetRequiredService<IAccountRepository<Account>>();
        // The serialized generator gives top-level accounts plain counts; with no sibling stored
        // yet, the first is 1.
        var generator = new SerializedAccountNumberGenerator<Account>(repository);
        var account = new Account { Id = AccountId.New(), BusinessId = caller.Business, Name = "First" };

        Assert.Equal("1", await generator.GenerateAsync(account));
        // The number must be set and the account stored before the next call, because the next
        // numbers count on from the last stored sibling.
        account.Number = "1";
        await repository.AddAsync(account);

        // Three numbers asked for at once, with no parent, continue from 1 to give 2, 3 and 4.
        Assert.Equal(["2", "3", "4"], await generator.GenerateAsync(null, caller.Business, 3));
    }

    [Fact]
    public async Task FrequentlyUsedAccounts_AreFoundOrCreatedOnce()
    {
        var caller = await Caller.SeededAsync();

        Assert.Contains("Revenue", caller.Chart.GetFrequentlyUsedAccountOptions());
        // The first Inventory lookup creates the account; the second must return it again without
        // adding another, which the count check below shows.
        var inventory = await caller.Chart.FindFrequentlyUsedAccountAsync(caller.Business, "Inventory");
        var count = caller.Chart.GetQueryable().Count();
        var again = await caller.Chart.FindFrequentlyUsedAccountAsync(caller.Business, "Inventory");
        var revenue = await caller.Chart.FindFrequentlyUsedAccountAsync(caller.Business, "Revenue");

        // The created Inventory account is numbered as the first child of 1371.
        Assert.Equal(("1371/1", inventory.Id), (inventory.Number, again.Id));
        Assert.Equal(count + 1, caller.Chart.GetQueryable().Count());
        // Revenue is created as the first child of 4211.
        Assert.Equal(("4211/1", caller.Find("4211").Id), (revenue.Number, revenue.ParentId!.Value));
        // An option name the chart doesn't know throws NotImplementedException.
        await Assert.ThrowsAsync<NotImplementedException>(() => caller.Chart.FindFrequentlyUsedAccountAsync(caller.Business, "Nope"));
        // The same Revenue lookup through a plain ChartOfAccounts, built directly over the same
        // repository and generator, throws InvalidOperationException instead.
        var plainChart = new ChartOfAccounts(caller.Provider.GetRequiredService<IAccountRepository<Account>>(),
            caller.Provider.GetRequiredService<IAccountNumberGenerator<Account>>());
        await Assert.ThrowsAsync<InvalidOperationException>(() => plainChart.FindFrequentlyUsedAccountAsync(caller.Business, "Revenue"));
    }

    /// <summary>
    /// Builds an unsaved account carrying only a number and a transactional flag and asks a fresh
    /// chart whether the transaction type may post to it.
    /// </summary>
    private static Task<bool> Allowed<TTransaction>(string number, bool isTransactional = true) where TTransaction : Transaction
        => new Caller().Chart.IsValidAccountForTransactionAsync<TTransaction>(new Account { Number = number, IsTransactional = isTransactional });

    [Fact]
    public async Task IraqiRules_PerTransactionType()
    {
        // A non-transactional account is refused even when its number passes elsewhere, and a
        // blank number is refused.
        Assert.False(await Allowed<SaleTransaction>("4211/1", isTransactional: false));
        Assert.False(await Allowed<SaleTransaction>(" "));
        Assert.True(await Allowed<SaleTransaction>("4211/1"));
        Assert.True(await Allowed<PaymentTransaction>("4211/1"));
        Assert.False(await Allowed<PaymentTransaction>("3511/1"));
        Assert.True(await Allowed<ReceiptTransaction>("3511/1"));
        Assert.False(await Allowed<ReceiptTransaction>("4211/1"));
        // Expense accepts an account under 1811 but not one directly under 181, while a cash
        // transfer accepts the account under 181.
        Assert.True(await Allowed<ExpenseTransaction>("1811/1"));
        Assert.False(await Allowed<ExpenseTransaction>("181/1"));
        Assert.True(await Allowed<OpeningBalanceTransaction>("211/1"));
        Assert.False(await Allowed<OpeningBalanceTransaction>("4211/1"));
        Assert.True(await Allowed<CashTransferTransaction>("181/1"));
        Assert.False(await Allowed<CashTransferTransaction>("1631/1"));
        Assert.True(await Allowed<BalanceEditTransaction>("16651/1"));
        Assert.False(await Allowed<BalanceEditTransaction>("4211/1"));
    }

    [Fact]
    public async Task ApplyEntries_PostsBalancesAndPagesTheLedger()
    {
        var caller = await Caller.SeededAsync();
        var cash = await caller.AddAsync("181");
        // Three credit entries of 10, 20 and 30 USD with ids 1 to 3 are stored in the entry
        // repository before being applied, and the ledger reads below expect them back.
        var entries = Enumerable.Range(1, 3).Select(i => new JournalEntry
        {
            Id = JournalEntryId.From(i), AccountId = cash.Id, TransactionId = TransactionId.From(Ulid.NewUlid()),
            TransactionType = "Test", Money = new Money("USD", 10m * i), Type = JournalEntryType.Credit, Timestamp = DateTimeOffset.UtcNow
        }).ToArray();
        await caller.Provider.GetRequiredService<IJournalEntryRepository<JournalEntry>>().AddAsync(entries);

        await caller.Chart.ApplyEntriesAsync(entries);

        var (balance, side) = (await caller.Chart.FindAsync(cash.Id))!.GetBalanceAndState(Currency.From("USD"));
        // The credits add up to 10 + 20 + 30 = 60 on the credit side.
        Assert.Equal((60m, JournalEntryType.Credit), (balance.Value, side));
        // Paging after entry id 1 with a limit of 1 returns only the second entry.
        Assert.Equal([entries[1]], await caller.Chart.GetEntriesAsync(cash.Id, JournalEntryId.From(1), limit: 1));
        // With no cursor or limit all three entries come back in id order.
        Assert.Equal(entries, await caller.Chart.GetEntriesAsync(cash.Id));
    }
}
