/*
 * Records transactions by resolving the chart of accounts and the transaction repositories for
 * each type from the service provider on each call that needs them, and throws when one is not
 * registered. Appending checks the transaction is valid and requires at least one non-null entry.
 * It then loads each referenced account once, checks that the account is allowed for the
 * transaction type and shares the transaction's BusinessId, and fills a blank number. Last, it
 * stores the transaction, stores the entries and applies them to balances, in that order.
 * TryAppendAsync follows the same path but reports validation failures as a reason. Reverting
 * undoes balances in memory, saves the accounts, then deletes the transaction record.
 */
using ProjectLegolas.Accounts.Data;
using ProjectLegolas.Accounts.Entities;
using ProjectLegolas.Journal.Dtos;
using ProjectLegolas.Journal.Entities;

namespace ProjectLegolas.Journal.Data;

public class Journal : IJournal
{
    /// <summary>
    /// Entry appends and entry reads all use this one repository, which is injected once rather
    /// than resolved per call like the transaction repositories.
    /// </summary>
    protected readonly IJournalEntryRepository<JournalEntry> JournalEntryRepository;
    protected readonly ITransactionNumberGenerator TransactionNumberGenerator;
    protected readonly IServiceProvider ServiceProvider;

    public Journal(IJournalEntryRepository<JournalEntry> journalEntryRepository, IServiceProvider serviceProvider, ITransactionNumberGenerator transactionNumberGenerator)
    {
        JournalEntryRepository = journalEntryRepository;
        ServiceProvider = serviceProvider;
        TransactionNumberGenerator = transactionNumberGenerator;
    }
    public virtual async Task AppendAsync<TAccount, TTransaction>(TTransaction transaction, CancellationToken cancellationToken = default(CancellationToken))
      where TAccount : Account
      where TTransaction : Transaction, new()
    {
        // Rejected before any service or repository is touched, so an invalid transaction has no
        // side effects.
        if (!transaction.IsValid())
        {
            throw new InvalidOperationException("Cannot append an invalid transaction.");
        }

        // Cast throws if an entry is not a JournalEntry; this one array is then both stored and
        // applied.
        var entries = transaction.JournalEntries.Cast<JournalEntry>().ToArray();

        // An empty list and a list holding a null both fail here with the same message.
        if (entries.Length < 1 || entries.Any(x => x == null))
        {
            throw new InvalidOperationException("Cannot append a transaction with no journal entries.");
        }

        var chartOfAccounts = (ServiceProvider.GetService(typeof(IChartOfAccounts<TAccount>)) as IChartOfAccounts<TAccount>
            ?? throw new InvalidOperationException($"No service found for {typeof(IChartOfAccounts<TAccount>)}"));

        // Distinct loads each account once even when several entries post to it, such as a debit
        // and a credit on the same account.
        var accountIds = entries.Select(x => x.AccountId).Distinct().ToArray();


        var _accounts = await chartOfAccounts.GetAsync(accountIds, cancellationToken);


        var accounts = _accounts.Values.ToArray();

        // Validate the accounts for the transaction
        foreach (var account in accounts)
        {
            // Whether an account may be used is decided by the chart of accounts for the generic
            // TTransaction, while the error message names the transaction's runtime type.
            if (!await chartOfAccounts.IsValidAccountForTransactionAsync<TTransaction>(account, cancellationToken))
            {
                throw new InvalidOperationException($"Account {account.Name} ({account.Number}) is not valid for transaction {transaction.GetType().Name}.");
            }

            if (account.BusinessId != transaction.BusinessId)
            {
                throw new InvalidOperationException("Account " + account.Name + " doesn't belong to the same business id");
            }
        }

        // Set transaction number
        if (string.IsNullOrWhiteSpace(transaction.Number))
        {
            // Only a null, empty or whitespace number is replaced; a number set by the caller is
            // kept, and the generator receives the transaction before it is stored.
            transaction.Number = await TransactionNumberGenerator.GenerateAsync(transaction, cancellationToken);
        }

        // Add transaction to repository
        await (ServiceProvider.GetService(typeof(ITransactionRepository<TTransaction>)) as ITransactionRepository<TTransaction>
            ?? throw new InvalidOperationException($"No service found for {typeof(ITransactionRepository<TTransaction>)}")
            ).AddAsync(transaction, cancellationToken);

        // Entries are stored after their transaction and before any balance changes; the balances
        // are updated through the chart of accounts, not by calling Account.Apply here.
        await this.JournalEntryRepository.AddAsync(entries, cancellationToken);

        await chartOfAccounts.ApplyEntriesAsync(entries, cancellationToken);
    }

    /// <summary>
    /// Returns (false, "InvalidTransaction") or (false, "NoJournalEntries") for the first two
    /// checks and a readable message for the account checks. A missing service, a failed cast or a
    /// repository error still throws, and success returns (true, string.Empty).
    /// </summary>
    public virtual async Task<(bool Succeeded, string Reason)> TryAppendAsync<TAccount, TTransaction>(TTransaction transaction, CancellationToken cancellationToken = default(CancellationToken))
        where TAccount : Account
        where TTransaction : Transaction, new()
    {
        if (!transaction.IsValid())
        {
            return (false, "InvalidTransaction");
        }

        var entries = transaction.JournalEntries.Cast<JournalEntry>().ToArray();

        if (entries.Length < 1 || entries.Any(x => x == null))
        {
            return (false, "NoJournalEntries");
        }

        var chartOfAccounts = (ServiceProvider.GetService(typeof(IChartOfAccounts<TAccount>)) as IChartOfAccounts<TAccount>
            ?? throw new InvalidOperationException($"No service found for {typeof(IChartOfAccounts<TAccount>)}"));

        var accountIds = entries.Select(x => x.AccountId).Distinct().ToArray();


        var _accounts = await chartOfAccounts.GetAsync(accountIds, cancellationToken);


        var accounts = _accounts.Values.ToArray();

        // Validate the accounts for the transaction
        foreach (var account in accounts)
        {
            if (!await chartOfAccounts.IsValidAccountForTransactionAsync<TTransaction>(account, cancellationToken))
            {
                return (false, $"Account {account.Name} ({account.Number}) is not valid for transaction {transaction.GetType().Name}.");
            }
            if (account.BusinessId != transaction.BusinessId)
            {
                return (false, $"Account {account.Name} doesn't belong to the same business as the transaction");
            }
        }

        // Set transaction number
        if (string.IsNullOrWhiteSpace(transaction.Number))
        {
            transaction.Number = await TransactionNumberGenerator.GenerateAsync(transaction, cancellationToken);
        }

        // Add transaction to repository
        await (ServiceProvider.GetService(typeof(ITransactionRepository<TTransaction>)) as ITransactionRepository<TTransaction>
            ?? throw new InvalidOperationException($"No service found for {typeof(ITransactionRepository<TTransaction>)}")
            ).AddAsync(transaction, cancellationToken);

        await this.JournalEntryRepository.AddAsync(entries, cancellationToken);

        await chartOfAccounts.ApplyEntriesAsync(entries, cancellationToken);

        return (true, string.Empty);
    }


    /// <summary>
    /// Binds TAccount to the base Account, so the chart resolved is
    /// IChartOfAccounts&lt;Account&gt;; a chart for a derived account type needs the two-type
    /// overload.
    /// </summary>
    public virtual Task AppendAsync<TTransaction>(TTransaction transaction, CancellationToken cancellationToken = default(CancellationToken))
     where TTransaction : Transaction, new()
        => this.AppendAsync<Account, TTransaction>(transaction, cancellationToken);

    public virtual Task<(bool Succeeded, string Reason)> TryAppendAsync<TTransaction>(TTransaction transaction, CancellationToken cancellationToken = default(CancellationToken))
        where TTransaction : Transaction, new()
        => this.TryAppendAsync<Account, TTransaction>(transaction, cancellationToken);

    /// <summary>
    /// Reads pass straight to the journal entry repository, with no account or business checks.
    /// </summary>
    public virtual Task<JournalEntry[]> GetEntriesAsync(TransactionId transactionId, CancellationToken cancellationToken = default(CancellationToken))
        => this.JournalEntryRepository.GetAsync(transactionId, cancellationToken);

    public virtual Task<JournalEntry[]> GetEntriesAsync(GetEntriesQuery<JournalEntry> getEntriesQuery, CancellationToken cancellationToken = default(CancellationToken))
        => this.JournalEntryRepository.GetAsync(getEntriesQuery, cancellationToken);

    public virtual Task<TTransaction[]> GetTransactionsAsync<TTransaction>(GetTransactionsQuery<TTransaction> query, CancellationToken cancellationToken = default(CancellationToken)) where TTransaction : Transaction, new()
        => (ServiceProvider.GetService(typeof(ITransactionRepository<TTransaction>)) as ITransactionRepository<TTransaction>
            ?? throw new InvalidOperationException($"No service found for {typeof(ITransactionRepository<TTransaction>)}"))
            .GetAsync<GetTransactionsQuery<TTransaction>>(query, cancellationToken);

    public virtual IQueryable<TTransaction> GetTransactionsQueryable<TTransaction>(GetTransactionsQuery<TTransaction> query) where TTransaction : Transaction, new()
        => (ServiceProvider.GetService(typeof(ITransactionRepository<TTransaction>)) as ITransactionRepository<TTransaction>
        ?? throw new InvalidOperationException($"No service found for {typeof(ITransactionRepository<TTransaction>)}"))
        .GetQueryable<GetTransactionsQuery<TTransaction>>(query);

    public virtual IQueryable<TTransaction> GetTransactionsQueryable<TTransaction>() where TTransaction : Transaction, new()
        => (ServiceProvider.GetService(typeof(ITransactionRepository<TTransaction>)) as ITransactionRepository<TTransaction>
        ?? throw new InvalidOperationException($"No service found for {typeof(ITransactionRepository<TTransaction>)}"))
        .GetQueryable();

    public virtual Task<TTransaction> GetTransactionAsync<TTransaction>(TransactionId id, CancellationToken cancellationToken = default) where TTransaction : Transaction, new()
        => (ServiceProvider.GetService(typeof(ITransactionRepository<TTransaction>)) as ITransactionRepository<TTransaction>
        ?? throw new InvalidOperationException($"No service found for {typeof(ITransactionRepository<TTransaction>)}"))
        .FindAsync(id, cancellationToken);

    /// <summary>
    /// Forwards only the transaction to its repository; this method neither reapplies nor reverts
    /// entries on any account.
    /// </summary>
    public virtual Task UpdateAsync<TTransaction>(TTransaction transaction, CancellationToken cancellationToken = default) where TTransaction : Transaction, new()
        => (ServiceProvider.GetService(typeof(ITransactionRepository<TTransaction>)) as ITransactionRepository<TTransaction>
        ?? throw new InvalidOperationException($"No service found for {typeof(ITransactionRepository<TTransaction>)}"))
        .UpdateAsync(transaction, cancellationToken);

    /// <summary>
    /// Deletes the transaction record only. The overload with an account type reverts the balances
    /// first, and if the revert throws, the record stays.
    /// </summary>
    public virtual async Task DeleteAsync<TTransaction>(TTransaction transaction, CancellationToken cancellationToken = default) where TTransaction : Transaction, new()
    {
        await (ServiceProvider.GetService(typeof(ITransactionRepository<TTransaction>)) as ITransactionRepository<TTransaction>
        ?? throw new InvalidOperationException($"No service found for {typeof(ITransactionRepository<TTransaction>)}"))
        .DeleteAsync(transaction, cancellationToken);
    }
    /// <summary>
    /// Forwards with the type arguments swapped, because RevertAsync takes TTransaction first and
    /// TAccount second.
    /// </summary>
    public virtual async Task DeleteAsync<TAccount, TTransaction>(TTransaction transaction, CancellationToken cancellationToken = default) where TAccount : Account where TTransaction : Transaction, new()
    {
        // RevertAsync deletes the record once the balances are reverted.
        await RevertAsync<TTransaction, TAccount>(transaction, cancellationToken);
    }

    /// <summary>
    /// Undoes the balance effect of each journal entry, saves every touched account once, then
    /// deletes the transaction. The entries themselves are left in the journal repository.
    /// </summary>
    public virtual async Task RevertAsync<TTransaction, TAccount>(TTransaction transaction, CancellationToken cancellationToken = default) where TTransaction : Transaction, new() where TAccount : Account
    {
        // A transaction with fewer than two entries, one or none, is rejected before any account
        // is loaded.
        if (transaction.JournalEntries.Count < 2)
        {
            throw new InvalidOperationException("Cannot revert a transaction with no journal entries.");
        }

        var chartOfAccounts = (ServiceProvider.GetService(typeof(IChartOfAccounts<TAccount>)) as IChartOfAccounts<TAccount>
            ?? throw new InvalidOperationException($"No service found for {typeof(IChartOfAccounts<TAccount>)}"));

        var accountIds = transaction.JournalEntries.Select(x => x.AccountId).Distinct().ToArray();

        var _accounts = await chartOfAccounts.GetAsync(accountIds, cancellationToken);

        // Because the ids are distinct, a smaller result means some account was not found;
        // checking before the loop means no balance is changed when one is missing.
        if (_accounts.Count != accountIds.Length)
        {
            throw new InvalidOperationException("Not all accounts were found.");
        }

        // Reverts happen in memory, entry by entry, and an account hit by several entries is
        // reverted once per entry. If a later entry fails the business check, the earlier
        // in-memory reverts are never saved, because saving only starts after this loop.
        foreach (var journalEntry in transaction.JournalEntries)
        {
            // The count check above means every id in the transaction has an entry in the result.
            var account = _accounts[journalEntry.AccountId];

            if (account.BusinessId != transaction.BusinessId)
            {
                throw new InvalidOperationException("Account " + account.Name + " doesn't belong to the same business as the transaction");
            }

            // Account.Revert subtracts what Apply added. For example, on a debit-normal account,
            // reverting a debit of 25 from Net 60 leaves Net 35 and lowers Debits by 25.
            account.Revert(journalEntry);
        }


        // Each loaded account is saved once, however many entries touched it.
        foreach (var (accountId, account) in _accounts)
        {
            await chartOfAccounts.UpdateAsync(account, cancellationToken);
        }

        // Calls the single-type overload, which only deletes the record, so the revert does not
        // run a second time.
        await DeleteAsync(transaction, cancellationToken);
    }


}
