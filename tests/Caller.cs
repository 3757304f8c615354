/*
 * Builds a service container with in-memory storage, the standard account number generator, the
 * Iraqi chart of accounts and the journal, and pairs it with a new business id. Find and AddAsync
 * look accounts up by number inside that business, so the parent must already exist. SeededAsync
 * seeds the chart before handing the caller back.
 */
using InMemoryStorage;
using Microsoft.Extensions.DependencyInjection;
using ProjectLegolas.Accounts.Data;
using ProjectLegolas.Accounts.Dtos;
using ProjectLegolas.Accounts.Entities;
using ProjectLegolas.Journal.Data;

namespace ProjectLegolas.Tests;

/// <summary>
/// The library wired as the example wires it, with the in-memory storage stand-in and one business.
/// </summary>
public class Caller
{
    public readonly ServiceProvider Provider = new ServiceCollection()
        .AddInMemoryStorage()
        .AddSingleton<IAccountNumberGenerator<Account>, StandardAccountNumberGenerator<Account>>()
        .AddSingleton<IChartOfAccounts<Account>, IraqiChartOfAccounts<Account>>()
        .AddSingleton<Journal.Data.Journal>()
        .AddSingleton<IJournal>(services => services.GetRequiredService<Journal.Data.Journal>())
        .BuildServiceProvider();

    public readonly Guid Business = Guid.NewGuid();

    public IChartOfAccounts<Account> Chart => Provider.GetRequiredService<IChartOfAccounts<Account>>();

    public Journal.Data.Journal Journal => Provider.GetRequiredService<Journal.Data.Journal>();

    /// <summary>
    /// Single throws unless exactly one account of this business has the number.
    /// </summary>
    public Account Find(string number) => Chart.GetQueryable().Single(x => x.BusinessId == Business && x.Number == number);

    public Task<Account> AddAsync(string parentNumber, string? number = null) => Chart.AddAsync(new AddAccountRequest
    {
        BusinessId = Business, ParentId = Find(parentNumber).Id, Number = number, Name = $"Under {parentNumber}"
    });

    public static async Task<Caller> SeededAsync()
    {
        var caller = new Caller();
        await caller.Chart.SeedAsync(caller.Business);
        return caller;
    }
}
