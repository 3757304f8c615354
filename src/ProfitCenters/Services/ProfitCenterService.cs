/*
 * Turns profit center requests into repository calls. Adding builds a new entity with a fresh Ulid
 * id, updating and deleting first load the entity by id, and reads pass the caller's query or id
 * straight through. Each write calls the repository operation and then SaveChangesAsync, in that
 * order, and returns the same entity object it handed to the repository. The service keeps no
 * state besides the repository reference.
 */
using ProjectLegolas.ProfitCenters.Data;
using ProjectLegolas.ProfitCenters.Dtos;
using ProjectLegolas.ProfitCenters.Entities;

namespace ProjectLegolas.ProfitCenters.Services;

/// <summary>
/// Manages profit centers through the caller's repository, saving after each change.
/// </summary>
public class ProfitCenterService(IProfitCenterRepository repository) : IProfitCenterService
{
    /// <summary>
    /// Protected, and every method is virtual, so a subclass can replace any step and still reach
    /// the repository.
    /// </summary>
    protected readonly IProfitCenterRepository Repository = repository;

    public virtual async Task<ProfitCenter> AddAsync(AddProfitCenterRequest request, CancellationToken cancellationToken = default)
    {
        // ParentId is stored as given; the service does not look it up.
        var profitCenter = new ProfitCenter
        {
            Id = ProfitCenterId.New(),
            BusinessId = request.BusinessId,
            Name = request.Name,
            ParentId = request.ParentId
        };
        await Repository.AddAsync(profitCenter, cancellationToken);
        await Repository.SaveChangesAsync(cancellationToken);
        return profitCenter;
    }

    /// <summary>
    /// Passes straight to the repository, so the repository decides what is included and in what
    /// order.
    /// </summary>
    public virtual Task<ProfitCenterId[]> GetWithDecendantsAsync(ProfitCenterId id, CancellationToken cancellationToken = default)
        => Repository.GetWithDecendantsAsync(id, cancellationToken);

    /// <summary>
    /// The constraint accepts subclasses of GetProfitCentersQuery, which can override GetFiltered
    /// to add their own filters.
    /// </summary>
    public virtual Task<ProfitCenter[]> GetAsync<TQuery>(TQuery query, CancellationToken cancellationToken = default)
        where TQuery : GetProfitCentersQuery
        => Repository.GetAsync(query, cancellationToken);

    public virtual async Task<ProfitCenter> UpdateAsync(UpdateProfitCenterRequest request, CancellationToken cancellationToken = default)
    {
        // The caller must pass an existing id, because the loaded center is used directly with no
        // null check.
        var profitCenter = (await Repository.FindAsync(x => x.Id == request.Id, cancellationToken))!;
        profitCenter.Name = request.Name;
        // Both fields are overwritten from the request, even when the request leaves them at their
        // defaults.
        profitCenter.ParentId = request.ParentId;
        await Repository.UpdateAsync(profitCenter, cancellationToken);
        await Repository.SaveChangesAsync(cancellationToken);
        return profitCenter;
    }

    public virtual async Task DeleteAsync(ProfitCenterId id, CancellationToken cancellationToken = default)
    {
        // The same precondition applies: the id must exist. The service itself does nothing to the
        // center's children.
        var profitCenter = (await Repository.FindAsync(x => x.Id == id, cancellationToken))!;
        await Repository.DeleteAsync(profitCenter, cancellationToken);
        await Repository.SaveChangesAsync(cancellationToken);
    }
}
