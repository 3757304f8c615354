/*
 * Opens a new account's balance against a capital account for one amount, with the entry side
 * chosen by BalanceState.
 */
using ProjectLegolas.Accounts.Entities;
using ProjectLegolas.Journal.Entities;
using ProjectLegolas.Monetary;

namespace ProjectLegolas.Journal.Dtos;
public interface IOpeningBalanceRequest : ITransactionRequest<OpeningBalanceTransaction>
{
    AccountId CaptialAccountId { get; set; }
    AccountId NewAccountId { get; set; }
    MoneyDto Money { get; set; }
    /// <summary>
    /// The default JournalEntryType value 0 matches neither Debit nor Credit.
    /// </summary>
    JournalEntryType BalanceState { get; set; }
}
