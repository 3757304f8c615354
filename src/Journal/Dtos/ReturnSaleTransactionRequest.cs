/*
 * Plain settable input for a return-sale transaction, with the same fields as the return-buy
 * request except that its discount account is the received-discount one.
 */
using ProjectLegolas.Accounts.Entities;
using ProjectLegolas.Journal.Entities;
using ProjectLegolas.Monetary;

namespace ProjectLegolas.Journal.Dtos;

public class ReturnSaleTransactionRequest : TransactionRequest<ReturnSaleTransaction>, IReturnSaleTransactionRequest
{
    public AccountId CustomerAccountId { get; set; }
    public AccountId RevenueAccountId { get; set; }
    public AccountId? ReceivedDiscountAccountId { get; set; }
    public AccountId? CashAccountId { get; set; }
    public AccountId? InventoryAccountId { get; set; }
    public MoneyDto Discount { get; set; }
    public MoneyDto Paid { get; set; }
    public MoneyDto Cost { get; set; }
    /// <summary>
    /// Starts as zero USD rather than null, unlike Discount, Paid and Cost, which have no default.
    /// </summary>
    public MoneyDto Amount { get; set; } = new("USD", decimal.Zero);
}
