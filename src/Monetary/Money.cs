namespace ProjectLegolas.Monetary;

/// <summary>
/// An amount in one currency. Both parts go through Currency.From and Amount.From, so an unknown
/// currency code is refused on construction.
/// </summary>
public class Money(string currency, decimal amount)
{
    public Currency Currency { get; } = Currency.From(currency);
    public Amount Amount { get; } = Amount.From(amount);

    public static implicit operator Money(MoneyDto money) => money.ToMoney();

    /// <summary>
    /// Adding or subtracting two currencies throws.
    /// </summary>
    public static Money operator +(Money left, Money right) => new(SameCurrency(left, right), (left.Amount + right.Amount).Value);
    public static Money operator -(Money left, Money right) => new(SameCurrency(left, right), (left.Amount - right.Amount).Value);

    public static bool operator >(Money left, decimal right) => left.Amount > right;
    public static bool operator <(Money left, decimal right) => left.Amount < right;

    /// <summary>
    /// Converts into the rate's currency: the amount times the rate's amount.
    /// </summary>
    public Money Exchange(Money rate) => new(rate.Currency.Value, (Amount * rate.Amount).Value);

    private static string SameCurrency(Money left, Money right) => left.Currency == right.Currency
        ? left.Currency.Value
        : throw new InvalidOperationException($"Cannot combine {left.Currency} with {right.Currency}");
}
