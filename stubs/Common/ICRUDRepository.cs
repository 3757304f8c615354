// Stand-in for the external common library's repository contract: the members its callers use.
using System.Linq.Expressions;
using Morabaa.X.Common.Core.DTOs.Queries;

namespace Morabaa.X.Common.Core.Repositories;

public interface ICRUDRepository<T>
{
    Task AddAsync(T entity, CancellationToken cancellationToken = default);

    /// <returns>null if nothing matches.</returns>
    Task<T?> FindAsync(Expression<Func<T, bool>> predicate, CancellationToken cancellationToken = default);

    Task<T[]> GetAsync<TQuery>(TQuery query, CancellationToken cancellationToken = default) where TQuery : IGetQuery<T>;

    Task UpdateAsync(T entity, CancellationToken cancellationToken = default);

    Task DeleteAsync(T entity, CancellationToken cancellationToken = default);

    Task<int> SaveChangesAsync(CancellationToken cancellationToken = default);
}
