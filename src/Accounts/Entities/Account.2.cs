/*
 * AccountId wraps a Ulid as a Vogen value object that can be created new or parsed from text,
 * ordered, and validated. Balance holds one account's credit, debit and net totals in one
 * currency.
 */
using ProjectLegolas.Monetary;
using Vogen;

namespace ProjectLegolas.Accounts.Entities;

[ValueObject<Ulid>]
public readonly partial struct AccountId 
{
    public static AccountId New() => From(Ulid.NewUlid());

    /// <summary>
    /// Ulid.Parse rejects malformed text before validation runs.
    /// </summary>
    public static AccountId From(string x) => From(Ulid.Parse(x));

    /// <summary>
    /// Ordering compares the text form of each Ulid with string.CompareTo. All four operators use
    /// this same comparison, so they agree with each other.
    /// </summary>
    public static bool operator >(AccountId left, AccountId right)
        => left.Value.ToString().CompareTo(right.Value.ToString()) > 0;

    public static bool operator <(AccountId left, AccountId right)
        => left.Value.ToString().CompareTo(right.Value.ToString()) < 0;

    public static bool operator >=(AccountId left, AccountId right)
        => left.Value.ToString().CompareTo(right.Value.ToString()) >= 0;

    public static bool operator <=(AccountId left, AccountId right)
        => left.Value.ToString().CompareTo(right.Value.ToString()) <= 0;

    /// <summary>
    /// Vogen calls this on each From, so the default, minimum and maximum Ulid are all rejected
    /// with the same message.
    /// </summary>
    private static Validation Validate(Ulid input) => input switch
    {
        { } when input == default => Validation.Invalid("Account id cannot be empty"),
        { } when input == Ulid.MinValue => Validation.Invalid("Account id cannot be empty"),
        { } when input == Ulid.MaxValue => Validation.Invalid("Account id cannot be empty"),
        _ => Validation.Ok
    };
}
public class Balance
{
    public required BalanceId Id { get; set; }
    public required AccountId AccountId { get; set; }
    public Account? Account { get; set; }
    public required Currency Currency { get; set; }
    public required decimal Credits { get; set; }
    public required decimal Debits { get; set; }
    /// <summary>
    /// Net is a stored value that is set alongside Credits and Debits; it is not computed here.
    /// </summary>
    public required decimal Net { get; set; }
}
