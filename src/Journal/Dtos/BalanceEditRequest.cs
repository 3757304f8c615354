/*
 * Unlike the other requests here, it holds whole Account objects rather than ids. Money defaults
 * to zero USD.
 */
using ProjectLegolas.Accounts.Entities;
using ProjectLegolas.Journal.Entities;
using ProjectLegolas.Monetary;

namespace ProjectLegolas.Journal.Dtos;

public class BalanceEditRequest : TransactionRequest<BalanceEditTransaction>, IBalanceEditRequest
{
    public Account CaptialAccount { get; set; }
    public Account Account { get; set; }
    public JournalEntryType BalanceState { get; set; }
    public MoneyDto Money { get; set; } = new("USD", decimal.Zero);
}
