/*
 * Carries one journal line in a request: the account, the entry type, required money and an
 * optional note.
 */
using ProjectLegolas.Accounts.Entities;
using ProjectLegolas.Journal.Entities;
using ProjectLegolas.Monetary;

namespace ProjectLegolas.Journal.Dtos;

public class JournalEntryRequest
{
    public AccountId AccountId { get; set; }
    public JournalEntryType Type { get; set; }
    public required MoneyDto Money { get; set; }
    public string? Note { get; set; }
}
