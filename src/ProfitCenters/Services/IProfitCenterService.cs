/*
 * Exposes profit center add, query, update and delete, plus descendant id lookup, as the
 * service-level counterpart of IProfitCenterRepository.
 */
using ProjectLegolas.ProfitCenters.Dtos;
using ProjectLegolas.ProfitCenters.Entities;

namespace ProjectLegolas.ProfitCenters.Services;
public interface IProfitCenterService
{
    Task<ProfitCenter> AddAsync(AddProfitCenterRequest request, CancellationToken cancellationToken = default);
    Task<ProfitCenterId[]> GetWithDecendantsAsync(ProfitCenterId id, CancellationToken cancellationToken = default);
    /// <summary>
    /// The constraint accepts GetProfitCentersQuery or any type derived from it.
    /// </summary>
    Task<ProfitCenter[]> GetAsync<TQuery>(TQuery query, CancellationToken cancellationToken = default) where TQuery : GetProfitCentersQuery;
    Task<ProfitCenter> UpdateAsync(UpdateProfitCenterRequest request, CancellationToken cancellationToken = default);
    /// <summary>
    /// Delete takes an id here, whereas ITransactionRepository.DeleteAsync takes the entity itself.
    /// </summary>
    Task DeleteAsync(ProfitCenterId id, CancellationToken cancellationToken = default);
}
