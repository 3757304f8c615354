/*
 * Plain settable input for a return-buy transaction: customer and revenue accounts, optional
 * discount, cash and inventory accounts, and discount, paid, cost and total amounts, plus the
 * shared request fields.
 */
using ProjectLegolas.Accounts.Entities;
using ProjectLegolas.Journal.Entities;
using ProjectLegolas.Monetary;

namespace ProjectLegolas.Journal.Dtos;

public class ReturnBuyTransactionRequest : TransactionRequest<ReturnBuyTransaction>, IReturnBuyTransactionRequest
{
    public AccountId CustomerAccountId { get; set; }
    public AccountId RevenueAccountId { get; set; }
    public AccountId? GivenDiscountAccountId { get; set; }
    public AccountId? CashAccountId { get; set; }
    public AccountId? InventoryAccountId { get; set; }
    public MoneyDto Discount { get; set; }
    public MoneyDto Paid { get; set; }
    public MoneyDto Cost { get; set; }
    /// <summary>
    /// Starts as zero USD rather than null, while Discount, Paid and Cost have no default.
    /// </summary>
    public MoneyDto Amount { get; set; } = new("USD", decimal.Zero);
}
