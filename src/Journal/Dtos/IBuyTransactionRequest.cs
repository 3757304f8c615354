/*
 * Carries a purchase from a vendor into an inventory account, with separate amount, discount and
 * paid sums.
 */
using ProjectLegolas.Accounts.Entities;
using ProjectLegolas.Journal.Entities;
using ProjectLegolas.Monetary;

namespace ProjectLegolas.Journal.Dtos;
public interface IBuyTransactionRequest : ITransactionRequest<BuyTransaction>
{
    AccountId VendorAccountId { get; set; }
    AccountId InventoryAccountId { get; set; }
    /// <summary>
    /// Cash and received-discount are the only accounts marked nullable here, while all three money
    /// fields are declared without it.
    /// </summary>
    AccountId? CashAccountId { get; set; }
    AccountId? ReceivedDiscountAccountId { get; set; }
    MoneyDto Amount { get; set; }
    MoneyDto Discount { get; set; }
    MoneyDto Paid { get; set; }
}
