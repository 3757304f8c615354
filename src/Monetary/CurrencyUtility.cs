using System.Globalization;

namespace ProjectLegolas.Monetary;

public static class CurrencyUtility
{
    /// <summary>
    /// The ISO 4217 codes of the regions .NET knows.
    /// </summary>
    private static readonly HashSet<string> Codes = CultureInfo.GetCultures(CultureTypes.SpecificCultures)
        .Select(culture => new RegionInfo(culture.Name).ISOCurrencySymbol)
        .ToHashSet(StringComparer.Ordinal);

    public static bool IsValidCurrency(string currency) => Codes.Contains(currency);
}
