/*
 * Request and query shapes for profit centers. The add and update requests hold the fields the
 * service copies onto a ProfitCenter, and the query filters by business and by parent. The parent
 * filter matches only direct children, not deeper descendants, and leaving it null applies no
 * filter, so it cannot select top-level centers.
 */
using Morabaa.X.Common.Core.DTOs.Queries;
using Morabaa.X.Common.Core.Extensions;
using ProjectLegolas.ProfitCenters.Entities;

namespace ProjectLegolas.ProfitCenters.Dtos;

public class AddProfitCenterRequest
{
    public Guid BusinessId { get; set; }
    public string Name { get; set; } = string.Empty;
    /// <summary>
    /// Null makes the new center a top-level one.
    /// </summary>
    public ProfitCenterId? ParentId { get; set; }
}

public class UpdateProfitCenterRequest
{
    public ProfitCenterId Id { get; set; }
    public string Name { get; set; } = string.Empty;
    /// <summary>
    /// The service writes both fields as given, so a null ParentId moves the center to the top
    /// level, and an omitted Name stores the empty default.
    /// </summary>
    public ProfitCenterId? ParentId { get; set; }
}

/// <summary>
/// Each filter applies only when it is set.
/// </summary>
public class GetProfitCentersQuery : GetQuery<ProfitCenter, ProfitCenterId>
{
    public Guid? BusinessId { get; set; }
    public ProfitCenterId? ParentId { get; set; }

    public override IQueryable<ProfitCenter> GetFiltered(IQueryable<ProfitCenter> queryable)
    {
        return queryable
            .ConditionalWhere(BusinessId.HasValue, x => x.BusinessId == BusinessId)
            .ConditionalWhere(ParentId.HasValue, x => x.ParentId == ParentId);
    }
}
