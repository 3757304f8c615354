/*
 * Builds the filter for listing transactions. GetFiltered first applies the free-text search from
 * FilterByQuery, then chains one guarded criterion for each property that is set, so the criteria
 * supplied combine with AND. A subclass can override FilterByQuery to change the text search
 * without touching the other filters.
 */
using Morabaa.X.Common.Core.DTOs.Queries;
using Morabaa.X.Common.Core.Extensions;
using ProjectLegolas.Accounts.Entities;
using ProjectLegolas.Journal.Entities;
using ProjectLegolas.ProfitCenters.Entities;

namespace ProjectLegolas.Journal.Dtos;

public class GetTransactionsQuery<TTransaction> : GetQuery<TTransaction, TransactionId>, IGetTransactionsQuery<TTransaction> where TTransaction : Transaction
{

    public TransactionId[]? Ids { get; set; }
    public Guid? BusinessId { get; set; }

    /// <summary>
    /// Id bounds are exclusive, unlike the inclusive timestamp and creation-time bounds below.
    /// </summary>
    public TransactionId? IdGt { get; set; }
    public TransactionId? IdLt { get; set; }
    
    public DateTimeOffset? TimestampGTE {get;set;}

    public DateTimeOffset? TimestampLTE {get;set;}
    /// <summary>
    /// Creation-time bounds are checked against Id, converted through TransactionId.MinAt and
    /// MaxAt, and not against a date column.
    /// </summary>
    public DateTimeOffset? CreatedAtGTE { get; set; }
    public DateTimeOffset? CreatedAtLTE { get; set; }
    public ProfitCenterId[]? ProfitCenterIds { get; set; }
    public AccountId[]? AccountIds {get;set;}
    /// <summary>
    /// Deleted transactions are left out unless this is explicitly true, and null counts as false.
    /// </summary>
    public bool? IncludeDeleted {get;set;}
    
    public override IQueryable<TTransaction> GetFiltered(IQueryable<TTransaction> queryable)
    {
        return FilterByQuery(queryable)
            .ConditionalWhere(Ids != null, x => Ids!.Contains(x.Id))
            .ConditionalWhere(BusinessId is not null, x => x.BusinessId == BusinessId)
            .ConditionalWhere(IdGt.HasValue, x => x.Id > IdGt!.Value)
            .ConditionalWhere(IdLt.HasValue, x => x.Id < IdLt!.Value)
            .ConditionalWhere(TimestampGTE.HasValue, x => x.Timestamp >= TimestampGTE!.Value)
            .ConditionalWhere(TimestampLTE.HasValue, x => x.Timestamp <= TimestampLTE!.Value)
            .ConditionalWhere(CreatedAtGTE.HasValue, x => x.Id >= TransactionId.MinAt(CreatedAtGTE!.Value))
            .ConditionalWhere(CreatedAtLTE.HasValue, x => x.Id <= TransactionId.MaxAt(CreatedAtLTE!.Value))
            .ConditionalWhere(AccountIds != null, x => x.JournalEntries.Any(e => AccountIds!.Contains(e.AccountId)))
            .ConditionalWhere(ProfitCenterIds != null, x => x.JournalEntries.Any(e => e.ProfitCenterId != null && ProfitCenterIds!.Contains(e.ProfitCenterId.Value)))
            .ConditionalWhere(IncludeDeleted != true, x => x.DeletedAt == null);
    }

    protected virtual IQueryable<TTransaction> FilterByQuery(IQueryable<TTransaction> queryable)
    {
        // The search text is trimmed and lowercased. Notes are lowercased before the substring
        // test, but Number must equal the lowered text exactly, so " INV-7 " matches a Number only
        // if it is stored as "inv-7".
        var query = Query?.Trim().ToLowerInvariant();
        return queryable
            .ConditionalWhere(!string.IsNullOrWhiteSpace(query),
            x => (x.Note != null && x.Note.ToLower().Contains(query!))
            || x.Number == query
            );
    }
}
