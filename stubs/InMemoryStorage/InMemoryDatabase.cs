// Stand-in for the caller's database: the rows every in-memory repository reads and writes, kept
// in the order they were added.
using Microsoft.Extensions.DependencyInjection;
using Morabaa.X.Common.Core.DTOs.Queries;
using ProjectLegolas.Accounts.Data;
using ProjectLegolas.Accounts.Entities;
using ProjectLegolas.Journal.Data;
using ProjectLegolas.Journal.Entities;
using ProjectLegolas.ProfitCenters.Data;
using ProjectLegolas.ProfitCenters.Entities;

namespace InMemoryStorage;

public class InMemoryDatabase
{
    public List<Account> Accounts { get; } = [];
    public List<Transaction> Transactions { get; } = [];
    public List<JournalEntry> Entries { get; } = [];
    public List<ProfitCenter> ProfitCenters { get; } = [];

    private int _pendingChanges;

    public void Changed(int count = 1) => _pendingChanges += count;

    /// <summary>
    /// Writes take effect at once; saving reports how many were made since the last save.
    /// </summary>
    public Task<int> SaveChangesAsync()
    {
        var count = _pendingChanges;
        _pendingChanges = 0;
        return Task.FromResult(count);
    }

    /// <summary>
    /// Filters with the query's own GetFiltered, then sorts newest first (the reverse of the order
    /// the rows were added in) unless Sort is "id", then takes Limit.
    /// </summary>
    public static IQueryable<T> Apply<T>(IQueryable<T> rows, IGetQuery<T> query)
    {
        var filtered = query.GetFiltered(rows);
        var sorted = query.Sort == "id" ? filtered : filtered.Reverse();
        return query.Limit is { } limit ? sorted.Take(limit) : sorted;
    }
}

public static class InMemoryStorageRegistration
{
    /// <summary>
    /// Registers the in-memory repositories and the transaction number generator over one shared
    /// database.
    /// </summary>
    public static IServiceCollection AddInMemoryStorage(this IServiceCollection services) => services
        .AddSingleton<InMemoryDatabase>()
        .AddSingleton(typeof(IAccountRepository<>), typeof(InMemoryAccountRepository<>))
        .AddSingleton(typeof(ITransactionRepository<>), typeof(InMemoryTransactionRepository<>))
        .AddSingleton<IJournalEntryRepository<JournalEntry>, InMemoryJournalEntryRepository>()
        .AddSingleton<ITransactionNumberGenerator, InMemoryTransactionNumberGenerator>()
        .AddSingleton<IProfitCenterRepository, InMemoryProfitCenterRepository>();
}
