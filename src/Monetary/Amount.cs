/*
 * Wraps a decimal as a value object. Every operator unwraps Value, does plain decimal arithmetic
 * or comparison, and wraps any arithmetic result again through From. Mixed operators accept a bare
 * decimal on the right, and for multiplication on either side.
 */
using Vogen;

using Decimal = decimal;

namespace ProjectLegolas.Monetary;

[ValueObject<decimal>]
public readonly partial struct Amount
{
    /// <summary>
    /// Always valid, so zero and negative amounts are accepted and From never rejects a value.
    /// </summary>
    private static Validation Validate(decimal input) => Validation.Ok;

    public static Amount Zero => From(0M);

    #region operators
    public static Amount operator +(Amount left, Amount right) => From(left.Value + right.Value);
    public static Amount operator -(Amount left, Amount right) => From(left.Value - right.Value);
    public static Amount operator +(Amount left, Decimal right) => From(left.Value + right);
    public static Amount operator -(Amount left, Decimal right) => From(left.Value - right);
    public static Amount operator *(Amount left, Decimal right) => From(left.Value * right);
    public static Amount operator *(Decimal left, Amount right) => From(left * right.Value);
    public static Amount operator *(Amount left, Amount right) => From(left.Value * right.Value);
    /// <summary>
    /// Division by zero throws DivideByZeroException, and results outside decimal range throw
    /// OverflowException, before From is reached.
    /// </summary>
    public static Amount operator /(Amount left, Decimal right) => From(left.Value / right);
    public static Amount operator /(Amount left, Amount right) => From(left.Value / right.Value);
    /// <summary>
    /// Comparisons return a plain Boolean rather than an Amount.
    /// </summary>
    public static Boolean operator >(Amount left, Amount right) => left.Value > right.Value;
    public static Boolean operator <(Amount left, Amount right) => left.Value < right.Value;
    public static Boolean operator >=(Amount left, Amount right) => left.Value >= right.Value;
    public static Boolean operator <=(Amount left, Amount right) => left.Value <= right.Value;
    public static Boolean operator >(Amount left, Decimal right) => left.Value > right;
    public static Boolean operator <(Amount left, Decimal right) => left.Value < right;
    public static Boolean operator >=(Amount left, Decimal right) => left.Value >= right;
    public static Boolean operator <=(Amount left, Decimal right) => left.Value <= right;

    #endregion
}
