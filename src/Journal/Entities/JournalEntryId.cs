/*
 * Wraps a long as a strongly typed journal entry id through the Vogen generator. The assembly
 * defaults make long the underlying type and ValueObjectValidationException the error thrown on a
 * failed check, and the hand-written operators order ids by their wrapped value.
 */
using System.Diagnostics.CodeAnalysis;
using Vogen;
[assembly: VogenDefaults(staticAbstractsGeneration: StaticAbstractsGeneration.Omit,
            underlyingType: typeof(long),
            throws: typeof(ValueObjectValidationException),
            debuggerAttributes: DebuggerAttributeGeneration.Full)]
namespace ProjectLegolas.Journal.Entities;

[ValueObject]
[Instance("Empty", 0)]
public readonly partial struct JournalEntryId
{
    public static bool operator >(JournalEntryId left, JournalEntryId right) => left.Value > right.Value;

    public static bool operator <(JournalEntryId left, JournalEntryId right) => left.Value < right.Value;

    public static bool operator >=(JournalEntryId left, JournalEntryId right) => left.Value >= right.Value;

    public static bool operator <=(JournalEntryId left, JournalEntryId right) => left.Value <= right.Value;

    /// <summary>
    /// Vogen runs this inside From, so JournalEntryId.From(0) or From(-3) throws; Empty is a named
    /// instance holding 0.
    /// </summary>
    private static Validation Validate(long input)
    {
        if (input <= 0)
        {
            return Validation.Invalid($"{nameof(input)}'s value ({input}) cannot be less than or equal 0");
        }
        return Validation.Ok;
    }
}
