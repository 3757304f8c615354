/*
 * Describes a balance edit between a capital account and another account, for one amount on a
 * chosen entry side.
 */
using ProjectLegolas.Accounts.Entities;
using ProjectLegolas.Journal.Entities;
using ProjectLegolas.Monetary;

namespace ProjectLegolas.Journal.Dtos;
public interface IBalanceEditRequest : ITransactionRequest<BalanceEditTransaction>
{
    /// <summary>
    /// Unlike IOpeningBalanceRequest, both accounts are carried as Account entities rather than
    /// AccountId values.
    /// </summary>
    Account CaptialAccount { get; set; }
    Account Account { get; set; }
    MoneyDto Money { get; set; }
    JournalEntryType BalanceState { get; set; }
}
