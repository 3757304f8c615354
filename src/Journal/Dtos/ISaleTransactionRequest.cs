/*
 * Carries a sale to a customer with a revenue account, optional cash, inventory, discount and
 * COGSAccountId accounts, and amount, discount, paid and cost sums.
 */
using ProjectLegolas.Accounts.Entities;
using ProjectLegolas.Journal.Entities;
using ProjectLegolas.Monetary;

namespace ProjectLegolas.Journal.Dtos;
public interface ISaleTransactionRequest : ITransactionRequest<SaleTransaction>
{
    AccountId CustomerAccountId { get; set; }
    AccountId RevenueAccountId { get; set; }
    AccountId? GivenDiscountAccountId { get; set; }
    AccountId? CashAccountId { get; set; }
    AccountId? InventoryAccountId { get; set; }
    /// <summary>
    /// COGSAccountId appears only on this request, not on IReturnSaleTransactionRequest.
    /// </summary>
    AccountId? COGSAccountId { get; set; }
    MoneyDto Amount { get; set; }
    MoneyDto Discount { get; set; }
    MoneyDto Paid { get; set; }
    MoneyDto Cost { get; set; }
}
