// Stand-in for the caller's database: transactions of one type, soft-deleted, read newest first.
using ProjectLegolas.Journal.Data;
using ProjectLegolas.Journal.Dtos;
using ProjectLegolas.Journal.Entities;

namespace InMemoryStorage;

public class InMemoryTransactionRepository<TTransaction>(InMemoryDatabase database) : ITransactionRepository<TTransaction>
    where TTransaction : Transaction
{
    public Task AddAsync(TTransaction transaction, CancellationToken cancellationToken = default)
    {
        database.Transactions.Add(transaction);
        database.Changed();
        return Task.CompletedTask;
    }

    /// <returns>null when no transaction has the id.</returns>
    public Task<TTransaction> FindAsync(TransactionId id, CancellationToken cancellationToken = default)
        => Task.FromResult(GetQueryable().FirstOrDefault(x => x.Id == id)!);

    public Task<TTransaction[]> GetAsync<TQuery>(TQuery query, CancellationToken cancellationToken = default)
        where TQuery : IGetTransactionsQuery<TTransaction>
        => Task.FromResult(GetQueryable(query).ToArray());

    public IQueryable<TTransaction> GetQueryable()
        => database.Transactions.OfType<TTransaction>().Where(x => x.DeletedAt == null).AsQueryable();

    /// <summary>
    /// Hands the query every stored row of the type, deleted ones too; its GetFiltered decides.
    /// </summary>
    public IQueryable<TTransaction> GetQueryable<TQuery>(TQuery query) where TQuery : IGetTransactionsQuery<TTransaction>
        => InMemoryDatabase.Apply(database.Transactions.OfType<TTransaction>().AsQueryable(), query);

    /// <summary>
    /// Replaces the stored transaction that has the same id.
    /// </summary>
    public Task UpdateAsync(TTransaction transaction, CancellationToken cancellationToken = default)
    {
        database.Transactions[database.Transactions.FindIndex(x => x.Id == transaction.Id)] = transaction;
        database.Changed();
        return Task.CompletedTask;
    }

    public Task DeleteAsync(TTransaction transaction, CancellationToken cancellationToken = default)
    {
        database.Transactions.First(x => x.Id == transaction.Id).Delete();
        database.Changed();
        return Task.CompletedTask;
    }

    public Task<int> SaveChangesAsync(CancellationToken cancellationToken = default) => database.SaveChangesAsync();
}
