/*
 * Carries a purchase return with a customer account, a revenue account and optional cash,
 * inventory and discount accounts, plus amount, discount, paid and cost sums.
 */
using ProjectLegolas.Accounts.Entities;
using ProjectLegolas.Journal.Entities;
using ProjectLegolas.Monetary;

namespace ProjectLegolas.Journal.Dtos;
public interface IReturnBuyTransactionRequest : ITransactionRequest<ReturnBuyTransaction>
{
    AccountId CustomerAccountId { get; set; }
    AccountId RevenueAccountId { get; set; }
    /// <summary>
    /// The discount account here is GivenDiscountAccountId, while IBuyTransactionRequest uses
    /// ReceivedDiscountAccountId.
    /// </summary>
    AccountId? GivenDiscountAccountId { get; set; }
    AccountId? CashAccountId { get; set; }
    AccountId? InventoryAccountId { get; set; }
    MoneyDto Amount { get; set; }
    MoneyDto Discount { get; set; }
    MoneyDto Paid { get; set; }
    MoneyDto Cost { get; set; }
}
