/*
 * Wraps a currency code string that must be non-blank and accepted by
 * CurrencyUtility.IsValidCurrency.
 */
using Vogen;

namespace ProjectLegolas.Monetary;

[ValueObject<string>]
public readonly partial struct Currency
{
    private static Validation Validate(string input)
    {
        // Checked first so null or blank input never reaches the utility check.
        if (string.IsNullOrWhiteSpace(input))
        {
            return Validation.Invalid("Currency cannot be null or empty");
        }


        if (!CurrencyUtility.IsValidCurrency(input))
        {
            return Validation.Invalid($"input's value ({input}) is not a valid currency");
        }


        return Validation.Ok;
    }
}
