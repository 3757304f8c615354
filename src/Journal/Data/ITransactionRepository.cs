/*
 * Defines persistence for journal transactions, one repository per Transaction subtype. Reads come
 * back either as materialized arrays or as IQueryable sources that a caller can keep composing
 * before the query runs.
 */
using ProjectLegolas.Journal.Dtos;
using ProjectLegolas.Journal.Entities;

namespace ProjectLegolas.Journal.Data;
public interface ITransactionRepository<TTransaction> where TTransaction : Transaction
{
    Task AddAsync(TTransaction transaction, CancellationToken cancellationToken = default);
    Task<TTransaction> FindAsync(TransactionId id, CancellationToken cancellationToken = default);
    /// <summary>
    /// The TQuery constraint ties the query to the same TTransaction, so a query built for one
    /// transaction type cannot be passed to another type's repository.
    /// </summary>
    Task<TTransaction[]> GetAsync<TQuery>(TQuery query, CancellationToken cancellationToken = default) where TQuery : IGetTransactionsQuery<TTransaction>;
    IQueryable<TTransaction> GetQueryable();
    IQueryable<TTransaction> GetQueryable<TQuery>(TQuery query) where TQuery : IGetTransactionsQuery<TTransaction>;
    Task UpdateAsync(TTransaction transaction, CancellationToken cancellationToken = default);
    Task DeleteAsync(TTransaction transaction, CancellationToken cancellationToken = default);
    Task<int> SaveChangesAsync(CancellationToken cancellationToken = default);
}
