// Stand-in for the caller's database: profit centers and their hierarchy.
using System.Linq.Expressions;
using Morabaa.X.Common.Core.DTOs.Queries;
using ProjectLegolas.ProfitCenters.Data;
using ProjectLegolas.ProfitCenters.Entities;

namespace InMemoryStorage;

public class InMemoryProfitCenterRepository(InMemoryDatabase database) : IProfitCenterRepository
{
    public Task AddAsync(ProfitCenter entity, CancellationToken cancellationToken = default)
    {
        database.ProfitCenters.Add(entity);
        database.Changed();
        return Task.CompletedTask;
    }

    public Task<ProfitCenter?> FindAsync(Expression<Func<ProfitCenter, bool>> predicate, CancellationToken cancellationToken = default)
        => Task.FromResult(database.ProfitCenters.AsQueryable().FirstOrDefault(predicate));

    public Task<ProfitCenter[]> GetAsync<TQuery>(TQuery query, CancellationToken cancellationToken = default)
        where TQuery : IGetQuery<ProfitCenter>
        => Task.FromResult(InMemoryDatabase.Apply(database.ProfitCenters.AsQueryable(), query).ToArray());

    /// <summary>
    /// Replaces the stored center that has the same id.
    /// </summary>
    public Task UpdateAsync(ProfitCenter entity, CancellationToken cancellationToken = default)
    {
        database.ProfitCenters[database.ProfitCenters.FindIndex(x => x.Id == entity.Id)] = entity;
        database.Changed();
        return Task.CompletedTask;
    }

    public Task DeleteAsync(ProfitCenter entity, CancellationToken cancellationToken = default)
    {
        database.ProfitCenters.RemoveAll(x => x.Id == entity.Id);
        database.Changed();
        return Task.CompletedTask;
    }

    public Task<int> SaveChangesAsync(CancellationToken cancellationToken = default) => database.SaveChangesAsync();

    public Task<ProfitCenterId[]> GetWithDecendantsAsync(ProfitCenterId id, CancellationToken cancellationToken = default)
        => Task.FromResult(GetWithDecendantsQueryable(id).ToArray());

    /// <summary>
    /// The center's id, then the ids beneath it level by level.
    /// </summary>
    public IQueryable<ProfitCenterId> GetWithDecendantsQueryable(ProfitCenterId id)
    {
        List<ProfitCenterId> ids = [id];
        for (var i = 0; i < ids.Count; i++)
            ids.AddRange(database.ProfitCenters.Where(x => x.ParentId == ids[i]).Select(x => x.Id));
        return ids.AsQueryable();
    }
}
