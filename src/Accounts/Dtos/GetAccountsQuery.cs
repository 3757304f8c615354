/*
 * Narrows accounts by direct parent and by business, and needs both matches when both are set.
 * ParentId matches only immediate children, and because null means no filter, it cannot select
 * top-level accounts.
 */
using Morabaa.X.Common.Core.DTOs.Queries;
using Morabaa.X.Common.Core.Extensions;
using ProjectLegolas.Accounts.Entities;

namespace ProjectLegolas.Accounts.Dtos;

/// <summary>
/// Each filter applies only when it is set.
/// </summary>
public class GetAccountsQuery<TAccount> : GetQuery<TAccount, AccountId> where TAccount : Account
{
    public AccountId? ParentId { get; set; }
    public Guid? BusinessId { get; set; }

    public override IQueryable<TAccount> GetFiltered(IQueryable<TAccount> queryable)
    {
        return queryable
            .ConditionalWhere(ParentId.HasValue, x => x.ParentId == ParentId)
            .ConditionalWhere(BusinessId.HasValue, x => x.BusinessId == BusinessId);
    }
}
