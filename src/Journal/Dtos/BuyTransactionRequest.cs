/*
 * Records a purchase from a vendor into inventory. The cash and received-discount account ids are
 * nullable, and Discount and Paid get no default, unlike Amount's zero USD.
 */
using ProjectLegolas.Accounts.Entities;
using ProjectLegolas.Journal.Entities;
using ProjectLegolas.Monetary;

namespace ProjectLegolas.Journal.Dtos;

public class BuyTransactionRequest : TransactionRequest<BuyTransaction>, IBuyTransactionRequest
{
    public AccountId VendorAccountId { get; set; }
    public AccountId InventoryAccountId { get; set; }
    public AccountId? CashAccountId { get; set; }
    public AccountId? ReceivedDiscountAccountId { get; set; }
    public MoneyDto Discount { get; set; }
    public MoneyDto Paid { get; set; }
    public MoneyDto Amount { get; set; } = new("USD", decimal.Zero);
}
