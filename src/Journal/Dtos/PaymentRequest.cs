/*
 * Payment request naming cash and payee accounts, with optional received-discount and exchange
 * accounts and an exchange rate. Money starts as zero USD when it is not set, while ExchangeRate
 * has no default.
 */
using ProjectLegolas.Accounts.Entities;
using ProjectLegolas.Journal.Entities;
using ProjectLegolas.Monetary;

namespace ProjectLegolas.Journal.Dtos;



public class PaymentRequest : TransactionRequest<PaymentTransaction>, IPaymentRequest
{
    public AccountId CashAccountId { get; set; }
    public AccountId PayeeAccountId { get; set; }
    public AccountId? ReceivedDiscountAccountId {get;set;}
    public decimal? Discount {get;set;}

    public AccountId? ExchangeAccountId {get;set;}
    public MoneyDto ExchangeRate {get;set;}

    public MoneyDto Money { get; set; } =new("USD",decimal.Zero);
}
