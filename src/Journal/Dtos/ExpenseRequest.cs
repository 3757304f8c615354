/*
 * Pays an expense out of a cash account. Both account ids are non-nullable, unlike the optional
 * ones in the buy request.
 */
using ProjectLegolas.Accounts.Entities;
using ProjectLegolas.Journal.Entities;
using ProjectLegolas.Monetary;

namespace ProjectLegolas.Journal.Dtos;

public class ExpenseRequest : TransactionRequest<ExpenseTransaction>, IExpenseRequest
{
    public AccountId CashAccountId { get; set; }
    public AccountId ExpenseAccountId { get; set; }
    public MoneyDto Money { get; set; } = new("USD", decimal.Zero);
}
