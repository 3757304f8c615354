/*
 * Marks the ledger side of an entry, with Debit and Credit given opposite signs.
 */
namespace ProjectLegolas.Journal.Entities;
public enum JournalEntryType
{
    Debit = -1,
    Credit = 1,
}
