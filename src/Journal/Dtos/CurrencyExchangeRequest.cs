/*
 * ExchangeRate is itself a MoneyDto, so it carries a currency along with its figure. Money
 * defaults to zero USD.
 */
using ProjectLegolas.Accounts.Entities;
using ProjectLegolas.Journal.Entities;
using ProjectLegolas.Monetary;

namespace ProjectLegolas.Journal.Dtos;

public class CurrencyExchangeRequest : TransactionRequest<CurrencyExchangeTransaction>, ICurrencyExchangeRequest
{
    public AccountId SourceAccountId { get; set; }
    public AccountId CurrencyExchangeAccountId { get; set; }
    public MoneyDto ExchangeRate { get; set; }
    public MoneyDto Money { get; set; } = new("USD", decimal.Zero);
}
