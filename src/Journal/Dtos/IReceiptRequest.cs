/*
 * Receives money from a payer into a cash account, mirroring IPaymentRequest with a given-discount
 * account in place of a received-discount account.
 */
using ProjectLegolas.Accounts.Entities;
using ProjectLegolas.Journal.Entities;
using ProjectLegolas.Monetary;

namespace ProjectLegolas.Journal.Dtos;
public interface IReceiptRequest : ITransactionRequest<ReceiptTransaction>
{
    AccountId CashAccountId { get; set; }
    AccountId PayerAccountId { get; set; }
    AccountId? GivenDiscountAccountId { get; set; }
    decimal? Discount { get; set; }
    MoneyDto Money { get; set; }
    AccountId? ExchangeAccountId { get; set; }
    MoneyDto ExchangeRate { get; set; }
}
