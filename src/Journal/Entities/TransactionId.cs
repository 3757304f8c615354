using Vogen;

namespace ProjectLegolas.Journal.Entities;

[ValueObject<Ulid>]
public readonly partial struct TransactionId
{
    /// <summary>
    /// The smallest and largest ids that can be made at the given instant, used as inclusive
    /// creation-time bounds.
    /// </summary>
    public static TransactionId MinAt(DateTimeOffset time) => From(Ulid.NewUlid(time, new byte[10]));

    public static TransactionId MaxAt(DateTimeOffset time) => From(Ulid.NewUlid(time, Enumerable.Repeat((byte)0xFF, 10).ToArray()));

    /// <summary>
    /// Compares the Ulid text, whose order is the Ulid's time-then-random order.
    /// </summary>
    public static bool operator >(TransactionId left, TransactionId right)
        => left.Value.ToString().CompareTo(right.Value.ToString()) > 0;

    public static bool operator <(TransactionId left, TransactionId right)
        => left.Value.ToString().CompareTo(right.Value.ToString()) < 0;

    public static bool operator >=(TransactionId left, TransactionId right)
        => left.Value.ToString().CompareTo(right.Value.ToString()) >= 0;

    public static bool operator <=(TransactionId left, TransactionId right)
        => left.Value.ToString().CompareTo(right.Value.ToString()) <= 0;
}
