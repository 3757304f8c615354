/*
 * Plain settable input for a sale transaction: customer and revenue accounts, optional discount,
 * cash, inventory and COGSAccountId accounts, and discount, paid, cost and total amounts, plus the
 * shared request fields.
 */
using ProjectLegolas.Accounts.Entities;
using ProjectLegolas.Journal.Entities;
using ProjectLegolas.Monetary;

namespace ProjectLegolas.Journal.Dtos;

public class SaleTransactionRequest : TransactionRequest<SaleTransaction>, ISaleTransactionRequest
{
    public AccountId CustomerAccountId { get; set; }
    public AccountId RevenueAccountId { get; set; }
    public AccountId? GivenDiscountAccountId { get; set; }
    public AccountId? CashAccountId { get; set; }
    public AccountId? InventoryAccountId { get; set; }
    public AccountId? COGSAccountId { get; set; }
    public MoneyDto Discount { get; set; }
    public MoneyDto Paid { get; set; }
    public MoneyDto Cost { get; set; }
    /// <summary>
    /// Starts as zero USD rather than null, while Discount, Paid and Cost have no default.
    /// </summary>
    public MoneyDto Amount { get; set; } = new("USD", decimal.Zero);
}
