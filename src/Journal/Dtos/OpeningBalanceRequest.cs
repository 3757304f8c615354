/*
 * Requests an opening-balance transaction by naming a capital account, the new account, the amount
 * and the entry type of the balance, all of them required.
 */
using ProjectLegolas.Accounts.Entities;
using ProjectLegolas.Journal.Entities;
using ProjectLegolas.Monetary;

namespace ProjectLegolas.Journal.Dtos;



public class OpeningBalanceRequest : TransactionRequest<OpeningBalanceTransaction>, IOpeningBalanceRequest
{
    public required AccountId CaptialAccountId { get; set; }
    public required AccountId NewAccountId { get; set; }
    public required MoneyDto Money { get; set; }
    public required JournalEntryType BalanceState { get; set; }
}
