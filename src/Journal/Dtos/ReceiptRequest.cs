/*
 * Plain settable input for a receipt: cash and payer accounts, optional discount and exchange
 * accounts, a discount value, an exchange rate and the money received, plus the shared request
 * fields.
 */
using ProjectLegolas.Accounts.Entities;
using ProjectLegolas.Journal.Entities;
using ProjectLegolas.Monetary;

namespace ProjectLegolas.Journal.Dtos;

public class ReceiptRequest : TransactionRequest<ReceiptTransaction>, IReceiptRequest
{
    public AccountId CashAccountId { get; set; }
    public AccountId PayerAccountId { get; set; }
    public AccountId? GivenDiscountAccountId { get; set; }
    public decimal? Discount { get; set; }
    public AccountId? ExchangeAccountId { get; set; }
    public MoneyDto ExchangeRate { get; set; }
    /// <summary>
    /// Starts as zero USD rather than null until a caller sets it.
    /// </summary>
    public MoneyDto Money { get; set; } = new("USD", decimal.Zero);
}
