// Stand-in for the caller's database: accounts of one type, soft-deleted, read newest first.
using System.Linq.Expressions;
using ProjectLegolas.Accounts.Data;
using ProjectLegolas.Accounts.Dtos;
using ProjectLegolas.Accounts.Entities;
using ProjectLegolas.Journal.Entities;

namespace InMemoryStorage;

public class InMemoryAccountRepository<TAccount>(InMemoryDatabase database) : IAccountRepository<TAccount>
    where TAccount : Account
{
    public Task AddAsync(TAccount account, CancellationToken cancellationToken = default)
    {
        database.Accounts.Add(account);
        database.Changed();
        return Task.CompletedTask;
    }

    /// <returns>null when no account has the id.</returns>
    public Task<TAccount> FindAsync(AccountId id, CancellationToken cancellationToken = default)
        => FindAsync(x => x.Id == id, cancellationToken);

    /// <returns>null when no account matches.</returns>
    public Task<TAccount> FindAsync(Expression<Func<TAccount, bool>> predicate, CancellationToken cancellationToken = default)
        => Task.FromResult(GetQueryable().FirstOrDefault(predicate)!);

    public Task<TAccount[]> GetAsync(IEnumerable<AccountId> ids, CancellationToken cancellationToken = default)
        => Task.FromResult(GetQueryable().Where(x => ids.Contains(x.Id)).ToArray());

    public Task<TAccount[]> GetAsync<TQuery>(TQuery query, CancellationToken cancellationToken = default)
        where TQuery : GetAccountsQuery<TAccount>
        => Task.FromResult(GetQueryable(query).ToArray());

    public IQueryable<TAccount> GetQueryable<TQuery>(TQuery query) where TQuery : GetAccountsQuery<TAccount>
        => InMemoryDatabase.Apply(GetQueryable(), query);

    public IQueryable<TAccount> GetQueryable()
        => database.Accounts.OfType<TAccount>().Where(x => x.DeletedAt == null).AsQueryable();

    public Task<bool> AnyAsync<TQuery>(TQuery query, CancellationToken cancellationToken = default)
        where TQuery : GetAccountsQuery<TAccount>
        => Task.FromResult(query.GetFiltered(GetQueryable()).Any());

    public Task<int> CountAsync<TQuery>(TQuery query, CancellationToken cancellationToken = default)
        where TQuery : GetAccountsQuery<TAccount>
        => Task.FromResult(query.GetFiltered(GetQueryable()).Count());

    /// <summary>
    /// Replaces the stored account that has the same id.
    /// </summary>
    public Task UpdateAsync(TAccount account, CancellationToken cancellationToken = default)
    {
        database.Accounts[database.Accounts.FindIndex(x => x.Id == account.Id)] = account;
        database.Changed();
        return Task.CompletedTask;
    }

    public async Task UpdateRangeAsync(IEnumerable<TAccount> account, CancellationToken cancellationToken = default)
    {
        foreach (var item in account)
            await UpdateAsync(item, cancellationToken);
    }

    public Task DeleteAsync(TAccount account, CancellationToken cancellationToken = default)
        => DeleteAsync(account.Id, cancellationToken);

    public async Task DeleteRangeAsync(IEnumerable<TAccount> account, CancellationToken cancellationToken = default)
    {
        foreach (var item in account)
            await DeleteAsync(item.Id, cancellationToken);
    }

    public Task DeleteAsync(AccountId accountId, CancellationToken cancellationToken = default)
    {
        database.Accounts.First(x => x.Id == accountId).Delete();
        database.Changed();
        return Task.CompletedTask;
    }

    public Task<int> SaveChangesAsync(CancellationToken cancellationToken = default) => database.SaveChangesAsync();

    /// <summary>
    /// The account's stored journal entries with an id above idGt, in id order, at most limit.
    /// </summary>
    public Task<JournalEntry[]> GetEntriesAsync(AccountId accountId, JournalEntryId? idGt = null, int limit = 25,
        CancellationToken cancellationToken = default)
        => Task.FromResult(database.Entries
            .Where(x => x.AccountId == accountId && (idGt == null || x.Id > idGt.Value))
            .OrderBy(x => x.Id.Value)
            .Take(limit)
            .ToArray());
}
