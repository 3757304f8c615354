/*
 * Carries a currency exchange from a source account through an exchange account, with an amount
 * and a rate.
 */
using ProjectLegolas.Accounts.Entities;
using ProjectLegolas.Journal.Entities;
using ProjectLegolas.Monetary;

namespace ProjectLegolas.Journal.Dtos;
public interface ICurrencyExchangeRequest : ITransactionRequest<CurrencyExchangeTransaction>
{
    AccountId SourceAccountId { get; set; }
    AccountId CurrencyExchangeAccountId { get; set; }
    MoneyDto Money { get; set; }
    /// <summary>
    /// ExchangeRate is declared as a MoneyDto, the same type as Money, not as a bare decimal.
    /// </summary>
    MoneyDto ExchangeRate { get; set; }
}
