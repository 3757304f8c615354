/*
 * Unit tests for Account's running balances. Each test builds a bare Account, feeds it entries
 * from the Entry helper, and checks either the per-currency Balances record or GetBalanceAndState.
 * They cover undoing an applied entry with Revert, how the reported side follows the net balance
 * for both account natures, and that entries for another account id make Apply throw and TryApply
 * return false.
 */
using ProjectLegolas.Accounts.Entities;
using ProjectLegolas.Journal.Entities;
using ProjectLegolas.Monetary;

namespace ProjectLegolas.Tests;

public class AccountTests
{
    /// <summary>
    /// Every entry gets a fresh transaction id and the current time; only the account, side and USD
    /// amount vary.
    /// </summary>
    private static JournalEntry Entry(AccountId accountId, JournalEntryType type, decimal amount) => new()
    {
        AccountId = accountId,
        TransactionId = TransactionId.From(Ulid.NewUlid()),
        TransactionType = "Test",
        Money = new Money("USD", amount),
        Type = type,
        Timestamp = DateTimeOffset.UtcNow
    };

    [Fact]
    public void ApplyThenRevert_RestoresTheBalance()
    {
        var account = new Account { Id = AccountId.New(), Nature = AccountNature.DebitNormal };
        account.Apply(Entry(account.Id, JournalEntryType.Debit, 100m));
        var credit = Entry(account.Id, JournalEntryType.Credit, 30m);

        account.Apply(credit);
        var applied = account.Balances.Single();
        // A 100 debit and a 30 credit give Net 70.
        Assert.Equal((100m, 30m, 70m), (applied.Debits, applied.Credits, applied.Net));

        account.Revert(credit);
        var reverted = account.Balances.Single();
        // Reverting the credit removes it completely, leaving Credits at 0 and Net back at 100.
        Assert.Equal((100m, 0m, 100m), (reverted.Debits, reverted.Credits, reverted.Net));
        // Also checks that 300,000 calls to BalanceId.New give no duplicate.
        Assert.Equal(300_000, Enumerable.Range(0, 300_000).Select(_ => BalanceId.New()).Distinct().Count());
    }

    [Theory]
    [InlineData(AccountNature.DebitNormal, JournalEntryType.Debit)]
    [InlineData(AccountNature.CreditNormal, JournalEntryType.Credit)]
    public void GetBalanceAndState_ReportsAbsoluteBalanceAndSide(AccountNature nature, JournalEntryType normalSide)
    {
        var opposite = normalSide == JournalEntryType.Debit ? JournalEntryType.Credit : JournalEntryType.Debit;
        var account = new Account { Id = AccountId.New(), Nature = nature };
        account.Apply(Entry(account.Id, normalSide, 40m));
        // 40 on the normal side and 90 on the opposite side leave 50, reported on the opposite
        // side.
        account.Apply(Entry(account.Id, opposite, 90m));

        var (balance, state) = account.GetBalanceAndState(Currency.From("USD"));

        Assert.Equal(50m, balance.Value);
        Assert.Equal(opposite, state);
        // EUR has no entries, so it reports the account's normal side.
        Assert.Equal(normalSide, account.GetBalanceAndState(Currency.From("EUR")).BalanceState);
    }

    [Fact]
    public void ApplyingAnotherAccountsEntry_Throws()
    {
        var account = new Account { Id = AccountId.New() };

        Assert.Throws<InvalidOperationException>(() => account.Apply(Entry(AccountId.New(), JournalEntryType.Debit, 1m)));
        Assert.False(account.TryApply(Entry(AccountId.New(), JournalEntryType.Debit, 1m)));
    }
}
