/*
 * Carries a sale return with the same field set as IReturnBuyTransactionRequest, but typed to
 * ReturnSaleTransaction.
 */
using ProjectLegolas.Accounts.Entities;
using ProjectLegolas.Journal.Entities;
using ProjectLegolas.Monetary;

namespace ProjectLegolas.Journal.Dtos;
public interface IReturnSaleTransactionRequest : ITransactionRequest<ReturnSaleTransaction>
{
    AccountId CustomerAccountId { get; set; }
    AccountId RevenueAccountId { get; set; }
    /// <summary>
    /// The discount account here is ReceivedDiscountAccountId, while ISaleTransactionRequest uses
    /// GivenDiscountAccountId.
    /// </summary>
    AccountId? ReceivedDiscountAccountId { get; set; }
    AccountId? CashAccountId { get; set; }
    AccountId? InventoryAccountId { get; set; }
    MoneyDto Amount { get; set; }
    MoneyDto Discount { get; set; }
    MoneyDto Paid { get; set; }
    MoneyDto Cost { get; set; }
}
