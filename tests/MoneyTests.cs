/*
 * Checks Money's currency validation, arithmetic that keeps to one currency, and exchange, where
 * the rate's amount multiplies and the result takes the rate's currency.
 */
using ProjectLegolas.Monetary;

namespace ProjectLegolas.Tests;

public class MoneyTests
{
    [Fact]
    public void Currency_AcceptsIsoCodesAndRefusesOthers()
    {
        Assert.Equal("IQD", new Money("IQD", 1m).Currency.Value);
        // An unknown code or a blank one throws; any exception type passes.
        Assert.ThrowsAny<Exception>(() => new Money("XYZ", 1m));
        Assert.ThrowsAny<Exception>(() => new Money(" ", 1m));
    }

    [Fact]
    public void AddAndSubtract_KeepOneCurrency()
    {
        Assert.Equal(15m, (new Money("USD", 10m) + new Money("USD", 5m)).Amount.Value);
        Assert.Equal(5m, (new Money("USD", 10m) - new Money("USD", 5m)).Amount.Value);
        Assert.Throws<InvalidOperationException>(() => new Money("USD", 10m) + new Money("EUR", 5m));
    }

    [Fact]
    public void Exchange_ConvertsIntoTheRatesCurrency()
    {
        var exchanged = new Money("USD", 10m).Exchange(new Money("IQD", 1300m));

        Assert.Equal("IQD", exchanged.Currency.Value);
        // 10 USD at 1300 IQD per unit gives 10 × 1300 = 13000 IQD.
        Assert.Equal(13000m, exchanged.Amount.Value);
    }
}
