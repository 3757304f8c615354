using System;
using System.Globalization;
using Vogen;

namespace ProjectLegolas.Accounts.Entities;
[ValueObject<long>]
public readonly partial struct BalanceId
{
    /// <summary>
    /// Takes the first 15 hex digits of a new Guid, so the value always lies in 0 through
    /// 0xFFFFFFFFFFFFFFF. It is never negative, and it is random rather than increasing.
    /// </summary>
    public static BalanceId New()
        => From(long.Parse(Guid.NewGuid().ToString("N").Substring(0, 15),
            System.Globalization.NumberStyles.HexNumber));
    public static bool operator >(BalanceId left, BalanceId right)
        => left.Value > right.Value;

    public static bool operator <(BalanceId left, BalanceId right)
        => left.Value < right.Value;

    public static bool operator >=(BalanceId left, BalanceId right)
        => left.Value >= right.Value;

    public static bool operator <=(BalanceId left, BalanceId right)
        => left.Value <= right.Value;
}
