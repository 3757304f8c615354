/*
 * Records an expense as one sum moved between a cash account and an expense account, both required
 * ids.
 */
using ProjectLegolas.Accounts.Entities;
using ProjectLegolas.Journal.Entities;
using ProjectLegolas.Monetary;

namespace ProjectLegolas.Journal.Dtos;
public interface IExpenseRequest : ITransactionRequest<ExpenseTransaction>
{
    AccountId CashAccountId { get; set; }
    AccountId ExpenseAccountId { get; set; }
    MoneyDto Money { get; set; }
}
