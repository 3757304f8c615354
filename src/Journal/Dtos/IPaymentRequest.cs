/*
 * Pays a payee from a cash account, with an optional discount account and an optional exchange
 * account paired with a rate.
 */
using ProjectLegolas.Accounts.Entities;
using ProjectLegolas.Journal.Entities;
using ProjectLegolas.Monetary;

namespace ProjectLegolas.Journal.Dtos;
public interface IPaymentRequest : ITransactionRequest<PaymentTransaction>
{
    AccountId CashAccountId { get; set; }
    AccountId PayeeAccountId { get; set; }
    AccountId? ReceivedDiscountAccountId { get; set; }
    /// <summary>
    /// Discount is a bare decimal?, not a MoneyDto like Money and ExchangeRate.
    /// </summary>
    decimal? Discount { get; set; }
    MoneyDto Money { get; set; }
    AccountId? ExchangeAccountId { get; set; }
    MoneyDto ExchangeRate { get; set; }
}
