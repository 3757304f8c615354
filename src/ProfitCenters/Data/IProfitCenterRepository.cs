/*
 * Adds descendant lookups for profit centers on top of the CRUD repository, either as a
 * materialized array or as a composable query of ids.
 */
using Morabaa.X.Common.Core.Repositories;
using ProjectLegolas.ProfitCenters.Entities;

namespace ProjectLegolas.ProfitCenters.Data;
public interface IProfitCenterRepository : ICRUDRepository<ProfitCenter>
{
    Task<ProfitCenterId[]> GetWithDecendantsAsync(ProfitCenterId id, CancellationToken cancellationToken = default);
    IQueryable<ProfitCenterId> GetWithDecendantsQueryable(ProfitCenterId id);
}
