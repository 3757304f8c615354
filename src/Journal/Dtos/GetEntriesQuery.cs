/*
 * Narrows a queryable of journal entries by optional ID lists. Each non-empty list adds one
 * chained criterion, so an entry must match every list supplied, while a null or empty list adds
 * none.
 */
using Morabaa.X.Common.Core.Extensions;
using ProjectLegolas.Accounts.Entities;
using ProjectLegolas.Journal.Entities;
using ProjectLegolas.ProfitCenters.Entities;

namespace ProjectLegolas.Journal.Dtos;

public class GetEntriesQuery<TEntry> where TEntry : JournalEntry
{
    public JournalEntryId[]? Ids { get; set; }
    public AccountId[]? AccountIds { get; set; }
    public TransactionId[]? TransactionIds { get;set; }
    public ProfitCenterId[]? ProfitCenterIds { get; set; }
    public virtual IQueryable<TEntry> Filter(IQueryable<TEntry> queryable)
    {
        return queryable
            .ConditionalWhere(Ids?.Length > 0, x => Ids!.Contains(x.Id))
            .ConditionalWhere(AccountIds?.Length > 0, x => AccountIds!.Contains(x.AccountId))
            .ConditionalWhere(TransactionIds?.Length > 0, x => TransactionIds!.Contains(x.TransactionId))
            .ConditionalWhere(ProfitCenterIds?.Length > 0, x => x.ProfitCenterId != default && ProfitCenterIds!.Contains(x.ProfitCenterId.Value));
    }
}
