/*
 * Lists the filters a caller can set when fetching transactions of one type: id sets and id
 * bounds, business, two separate date windows, profit centers and accounts.
 */
using Morabaa.X.Common.Core.DTOs.Queries;
using ProjectLegolas.Accounts.Entities;
using ProjectLegolas.Journal.Entities;
using ProjectLegolas.ProfitCenters.Entities;

namespace ProjectLegolas.Journal.Dtos;
public interface IGetTransactionsQuery<TTransaction> : IGetQuery<TTransaction, TransactionId>,IGetQuery<TTransaction> where TTransaction: Transaction
{
    TransactionId[] Ids { get; set; }
    Guid? BusinessId { get; set; }
    TransactionId? IdGt { get; set; }
    TransactionId? IdLt { get; set; }
    /// <summary>
    /// Timestamp and CreatedAt form two independent bound pairs, each side nullable, so one bound
    /// can be given without the other.
    /// </summary>
    DateTimeOffset? TimestampGTE { get; set; }
    DateTimeOffset? TimestampLTE { get; set; }
    DateTimeOffset? CreatedAtGTE { get; set; }
    DateTimeOffset? CreatedAtLTE { get; set; }
    ProfitCenterId[] ProfitCenterIds { get; set; }
    AccountId[] AccountIds { get; set; }
}
