/*
 * Sets an account's balance to a requested amount and side by posting the difference against a
 * second, capital account. SetProps copies the request's account ids, target money and side onto
 * the transaction. IsValid checks the request and those copied ids, and Validate turns a failed
 * check into an exception. AppendJournalEntries then replaces any pending entries with one
 * balancing pair.
 */
using ProjectLegolas.Accounts.Entities;
using ProjectLegolas.Journal.Dtos;
using ProjectLegolas.Monetary;

namespace ProjectLegolas.Journal.Entities;

public class BalanceEditTransaction : Transaction
{
    public AccountId CaptialAccountId { get; set; }
    public Account CaptialAccount { get; set; }
    public AccountId AccountId { get; set; }
    public Account Account { get; set; }
    /// <summary>
    /// Starts as zero USD; SetProps overwrites it with the request's money.
    /// </summary>
    public Money NewBalance { get; set; } = new Money("USD", 0);
    public JournalEntryType NewBalanceState { get; set; }

    protected override void AppendJournalEntries<TTransaction, TRequest>(TRequest request)
    {
        if (request is not IBalanceEditRequest balanceEditRequest)
        {
            throw new ArgumentException("Request must be an BalanceEditRequest", nameof(request));
        }

        // Clearing first means a repeated call leaves only the new pair, not duplicates.
        _journalEntries.Clear();
        // Current balance and side of the account being edited, read in the request's currency;
        // the cases below compare this side with the requested one.
        var (capitalAmount, capitalBalanceState) =
           balanceEditRequest.Account.GetBalanceAndState(Currency.From(balanceEditRequest.Money.Currency));
        decimal amount = default;
        JournalEntryType type = JournalEntryType.Debit;

        // Same side: the difference decides direction. Example: credit 100 asked to become credit
        // 40 gives 40 - 100 = -60, so the account is debited 60.
        if (capitalBalanceState == JournalEntryType.Credit && balanceEditRequest.BalanceState == JournalEntryType.Credit)
        {
            amount = (balanceEditRequest.Money.Amount - capitalAmount.Value);
            type = amount < 0 ? JournalEntryType.Debit : JournalEntryType.Credit;

        }
        else if (capitalBalanceState == JournalEntryType.Credit && balanceEditRequest.BalanceState == JournalEntryType.Debit)
        {
            // Opposite sides: the old balance is removed and the new one built, so the two add.
            // Example: credit 100 asked to become debit 30 gives 130, posted as a debit.
            amount = (capitalAmount.Value + balanceEditRequest.Money.Amount);
            type = amount < 0 ? JournalEntryType.Credit : JournalEntryType.Debit;

        }
        else if (capitalBalanceState == JournalEntryType.Debit && balanceEditRequest.BalanceState == JournalEntryType.Credit)
        {
            amount =
           (balanceEditRequest.Money.Amount + capitalAmount.Value);
            type = amount < 0 ? JournalEntryType.Debit : JournalEntryType.Credit;

        }
        else if (capitalBalanceState == JournalEntryType.Debit && balanceEditRequest.BalanceState == JournalEntryType.Debit)
        {
            amount = (balanceEditRequest.Money.Amount - capitalAmount.Value);
            type = amount < 0 ? JournalEntryType.Credit : JournalEntryType.Debit;

        }
        else
        {
            // Reached when either side is neither Debit nor Credit.
            throw new Exception("InvalidBalanceState");
        }
        // Direction is already carried by type, so both entries take the magnitude.
        amount = Math.Abs(amount);

        // The capital account takes the opposite side for the same amount, so the pair balances.
        Apply(new()
        {
            AccountId = CaptialAccountId,
            Money = new Money(balanceEditRequest.Money.Currency, amount),
            Type = type == JournalEntryType.Credit ? JournalEntryType.Debit : JournalEntryType.Credit,
            TransactionId = Id,
            TransactionType = nameof(BalanceEditTransaction),
            Timestamp = this.Timestamp,
        });
        Apply(new()
        {
            AccountId = AccountId,
            Money = new Money(balanceEditRequest.Money.Currency, amount),
            Type = type,
            TransactionId = Id,
            TransactionType = nameof(BalanceEditTransaction),
            Timestamp = this.Timestamp,
        });
    }

    protected override void Validate<TTransaction, TRequest>(TRequest request)
    {
        var (isValid, message) = this.IsValid<TTransaction, TRequest>(request);
        if (!isValid)
        {
            throw new Exception(message);
        }
    }

    /// <summary>
    /// The last two checks read this instance's ids, not the request's, so they only reflect the
    /// request after SetProps has copied them.
    /// </summary>
    protected override (bool IsValid, string Reason) IsValid<TTransaction, TRequest>(TRequest request)
    {
        if (request is not IBalanceEditRequest balanceEditRequest)
        {
            return (false, "NotBalanceEditRequest");
        }

        if (balanceEditRequest.CaptialAccount.Id == balanceEditRequest.Account.Id)
        {
            return (false, "SameCapitalAndNewAccount");
        }

        // Only the sign is checked here; the side comes from BalanceState.
        if (balanceEditRequest.Money.Amount < 0)
        {
            return (false, "NegativeMoney");
        }

        if (AccountId.Value == Ulid.Empty)
        {
            return (false, "EmptyNewAccountId");
        }

        if (CaptialAccountId.Value == Ulid.Empty)
        {
            return (false, "EmptyCapitalAccountId");
        }

        return (true, string.Empty);
    }

    protected override void SetProps<TTransaction, TRequest>(TRequest request)
    {
        // Base properties are set before the request type is checked, so a wrong request type
        // throws after the base has already been updated.
        base.SetProps<TTransaction, TRequest>(request);

        if (request is not IBalanceEditRequest balanceEditRequest)
        {
            throw new ArgumentException("Request must be an BalanceEditRequest", nameof(request));
        }

        CaptialAccountId = balanceEditRequest.CaptialAccount.Id;
        AccountId = balanceEditRequest.Account.Id;
        NewBalance = (Money)balanceEditRequest.Money;
        NewBalanceState = balanceEditRequest.BalanceState;
    }
}
