/*
 * Moves a single sum of money from one account to another, typed to CashTransferTransaction
 * through ITransactionRequest.
 */
using ProjectLegolas.Accounts.Entities;
using ProjectLegolas.Journal.Entities;
using ProjectLegolas.Monetary;

namespace ProjectLegolas.Journal.Dtos;
public interface ICashTransferRequest : ITransactionRequest<CashTransferTransaction>
{
    AccountId FromAccountId { get; set; }
    AccountId ToAccountId { get; set; }
    MoneyDto Money { get; set; }
}
