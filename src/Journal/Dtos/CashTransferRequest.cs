/*
 * Moves Money from FromAccountId to ToAccountId. Both ids are non-nullable, and the amount is zero
 * USD until it is set.
 */
using ProjectLegolas.Accounts.Entities;
using ProjectLegolas.Journal.Entities;
using ProjectLegolas.Monetary;

namespace ProjectLegolas.Journal.Dtos;

public class CashTransferRequest : TransactionRequest<CashTransferTransaction>, ICashTransferRequest
{
    public AccountId FromAccountId { get; set; }
    public AccountId ToAccountId { get; set; }
    public MoneyDto Money { get; set; } = new("USD", decimal.Zero);
}
