/*
 * Keeps an account's running balances per currency and derives which side the balance sits on from
 * the account's nature. Apply and TryApply add a journal entry's amount to the balance for the
 * entry's currency, and Revert undoes exactly what Apply added. Both rebuild Balances so that the
 * touched currency is held once and sits last. Net is signed toward the account's normal side, so
 * GetBalanceAndState only takes its absolute value and picks Debit or Credit from its sign. Delete
 * marks the account as deleted without removing it.
 */
using ProjectLegolas.Journal.Entities;
using ProjectLegolas.Monetary;
using Morabaa.X.Common.Core.Entities;

namespace ProjectLegolas.Accounts.Entities;

[GenerateEntityId]
public class Account : IDeletableEntity<AccountId>
{
    public AccountId Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Number { get; set; } = string.Empty;
    public AccountId? ParentId { get; set; }
    public Account? Parent { get; set; }
    public AccountNature Nature { get; set; }
    public Guid BusinessId { get; set; }
    public string? Note { get; set; }
    /// <summary>
    /// After any apply or revert this holds at most one record per currency, because both drop
    /// every record with the entry's currency before appending the updated one; the collection
    /// instance is replaced, not edited.
    /// </summary>
    public IReadOnlyCollection<Balance> Balances { get; set; } = [];
    public DateTimeOffset? DeletedAt { get; set; }
    public bool IsTransactional { get; set; } = false;
    public string? PhoneNumber { get; set; }
    public string? Address { get; set; }


    /// <summary>
    /// Get the balance of the account for the specified currency.
    /// </summary>
    /// <remarks>
    /// === Debit Normal (asset or expense)
    /// --------------------
    /// DebitEntry (+)   ->  Balance increased ( + )
    /// DebitEntry (-)   ->  Balance decreased ( - )
    /// CreditEntry (+)  ->  Balance decreased ( - )
    /// CreditEntry (-)  ->  Balance increased ( + )
    /// 
    /// === Credit Normal (liability, owner's equity or income)
    /// ---------------------
    /// DebitEntry (+)   ->  Balance decreased  ( - )
    /// DebitEntry (-)   ->  Balance increased  ( + )
    /// CreditEntry (+)  ->  Balance increased  ( + )
    /// CreditEntry (-)  ->  Balance decreased  ( - )
    /// </remarks>
    /// <param name="currency"></param>
    /// <returns>
    ///     Amount: is absolute value
    ///     JournalEntryType: indicate Credit or Debit
    /// </returns>
    public (Amount Balance, JournalEntryType BalanceState) GetBalanceAndState(Currency currency)
    {
        // A currency with no record yields a zero balance that is returned but never added to
        // Balances, so reading creates no state.
        var balance = Balances.FirstOrDefault(x => x.Currency == currency) ?? new Balance
        {
            Currency = currency,
            AccountId = this.Id,
            Credits = decimal.Zero,
            Debits = decimal.Zero,
            Net = decimal.Zero,
            Id = BalanceId.New()
        };

        // Net is positive on the normal side. For example, a debit-normal account with debits 100
        // and credits 30 has Net 70 and returns (70, Debit); a further credit of 150 gives Net -80
        // and returns (80, Credit). A zero Net reports the normal side.
        if (this.Nature == AccountNature.DebitNormal)
        {
            return (Amount.From(Math.Abs(balance.Net)), balance.Net >= decimal.Zero ? JournalEntryType.Debit : JournalEntryType.Credit);
        }
        // Every nature other than DebitNormal reaches this line and is read as credit-normal, so a
        // positive Net means Credit.
        return (Amount.From(Math.Abs(balance.Net)), balance.Net >= decimal.Zero ? JournalEntryType.Credit : JournalEntryType.Debit);
    }

    public virtual void Apply(JournalEntry journalEntry)
    {
        if (journalEntry.AccountId != this.Id)
        {
            throw new InvalidOperationException("Cannot apply journal entry to account with different id");
        }

        ApplyJournalEntry(journalEntry);
    }

    /// <summary>
    /// Unlike Apply, a mismatched account id leaves the balances untouched and returns false
    /// instead of throwing.
    /// </summary>
    public virtual bool TryApply(JournalEntry journalEntry)
    {
        if (journalEntry.AccountId != this.Id)
        {
            return false;
        }

        ApplyJournalEntry(journalEntry);

        return true;
    }

    public virtual void Revert(JournalEntry journalEntry)
    {
        if (journalEntry.AccountId != this.Id)
        {
            throw new InvalidOperationException("Cannot revert journal entry from account with different id");
        }

        RevertJournalEntry(journalEntry);
    }

    /// <summary>
    /// Debits and Credits are gross running totals, and Net moves by the signed amount. For
    /// example, on a debit-normal account with Net 100, a credit of 40 adds 40 to Credits and gives
    /// Net 100 + (-1)(40) = 60; a credit-normal account would reach 140.
    /// </summary>
    protected virtual void ApplyJournalEntry(JournalEntry journalEntry)
    {
        var balance = this.Balances.FirstOrDefault(x => x.Currency == journalEntry.Money.Currency) ?? new Balance
        {
            Currency = journalEntry.Money.Currency,
            AccountId = this.Id,
            Credits = decimal.Zero,
            Debits = decimal.Zero,
            Net = decimal.Zero,
            Id = BalanceId.New()
        };

        if (journalEntry.Type == JournalEntryType.Credit)
        {
            balance.Credits += journalEntry.Money.Amount.Value;
            balance.Net = balance.Net + (Nature == AccountNature.DebitNormal ? -1 : 1) * journalEntry.Money.Amount.Value;
        }
        else
        {
            balance.Debits += journalEntry.Money.Amount.Value;
            balance.Net = balance.Net + (Nature == AccountNature.DebitNormal ? 1 : -1) * journalEntry.Money.Amount.Value;
        }

        // Rebuilding the collection is what adds a newly created balance; it also moves the
        // touched currency to the end of the list.
        Balances = new System.Collections.ObjectModel.ReadOnlyCollection<Balance>(Balances.Where(x => x.Currency != journalEntry.Money.Currency).Append(balance).ToList());
    }

    /// <summary>
    /// This mirrors ApplyJournalEntry with every sign flipped, so applying and then reverting the
    /// same entry returns Credits, Debits and Net to their prior values. Reverting when there is no
    /// record for the currency starts from zero and leaves negative totals.
    /// </summary>
    protected virtual void RevertJournalEntry(JournalEntry journalEntry)
    {
        var balance = this.Balances.FirstOrDefault(x => x.Currency == journalEntry.Money.Currency) ?? new Balance
        {
            Currency = journalEntry.Money.Currency,
            AccountId = this.Id,
            Credits = decimal.Zero,
            Debits = decimal.Zero,
            Net = decimal.Zero,
            Id = BalanceId.New()
        };

        if (journalEntry.Type == JournalEntryType.Credit)
        {
            balance.Credits -= journalEntry.Money.Amount.Value;
            balance.Net = balance.Net - (Nature == AccountNature.DebitNormal ? -1 : 1) * journalEntry.Money.Amount.Value;
        }
        else
        {
            balance.Debits -= journalEntry.Money.Amount.Value;
            balance.Net = balance.Net - (Nature == AccountNature.DebitNormal ? 1 : -1) * journalEntry.Money.Amount.Value;
        }

        Balances = new System.Collections.ObjectModel.ReadOnlyCollection<Balance>(Balances.Where(x => x.Currency != journalEntry.Money.Currency).Append(balance).ToList());
    }

    /// <summary>
    /// This only stamps the account: it stays in place with its balances, and a second call moves
    /// the timestamp.
    /// </summary>
    public void Delete() => DeletedAt = DateTimeOffset.UtcNow;
}
