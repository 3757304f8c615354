/*
 * Plain currency-code and amount pair, converted on demand into Money.
 */
namespace ProjectLegolas.Monetary;

public record MoneyDto(string Currency, decimal Amount)
{
    public Money ToMoney() => new Money(Currency, Amount);
};
